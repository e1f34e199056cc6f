/*
 * Event data carrying the keys pressed for a hotkey; the constructor sets only the key array.
 */
using System;
using Microsoft.Xna.Framework.Input;

namespace RacerLevelEditor
{
    public sealed class HotkeyEventArgs : EventArgs
    {
        public Buttons m_pressedButton;
        public Keys[] m_pressedKeys;

        public HotkeyEventArgs(Keys[] pressedKeys)
        {
            this.m_pressedKeys = pressedKeys;
        }
    }
}
