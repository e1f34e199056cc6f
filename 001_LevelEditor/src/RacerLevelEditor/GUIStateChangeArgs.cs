/*
 * Carries a state-change request between editor GUI states: the full type name of the target state
 * plus one or two integers, with the second set to -1 when the two-argument constructor is used.
 */
#region Using Statements...
using System;
#endregion

namespace RacerLevelEditor
{
    public class GUIStateChangeArgs : EventArgs
    {
        #region Public Variables
        
        public string m_typeToChangeTo;
        public int m_extraInfo;
        public int m_extraInfo2;

        #endregion

        public GUIStateChangeArgs(string TypeToChangeTo, int extraInfo)
        {
            m_typeToChangeTo = TypeToChangeTo;
            m_extraInfo = extraInfo;
            m_extraInfo2 = -1;
        }

        public GUIStateChangeArgs(string TypeToChangeTo, int extraInfo, int extraInfo2)
        {
            m_typeToChangeTo = TypeToChangeTo;
            m_extraInfo = extraInfo;
            m_extraInfo2 = extraInfo2;
        }
    }
}
