/*
 * Holds float medal times per level key and returns them, or an empty list for levels with no
 * entry.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace RacerCustomPipelineRuntime
{
    public class MedalTimes
    {
        public Dictionary<string, List<float>> MedalTimesCollection;

        public MedalTimes()
        {
        }

        public List<float> GetMedalTime(string level)
        {
            // Each miss returns a new list that is not added to the collection.
            if (MedalTimesCollection.Keys.Contains(level))
                return MedalTimesCollection[level];
            else
                return new List<float>();
        }
    }
}
