/*
 * Event data carrying the mouse scroll wheel value given at construction.
 */
using System;

namespace RacerLevelEditor
{
    public sealed class ScrollWheelEventArgs : EventArgs
    {
        public int m_scrollWheelValue;

        public ScrollWheelEventArgs(int wheelValue)
        {
            this.m_scrollWheelValue = wheelValue;
        }
    }
}
