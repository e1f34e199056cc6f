/*
 * Turns the raw keyboard into editor events by comparing this update's keyboard state with the
 * last one, so most events fire only on the update a key goes down. Each frame, Update reads the
 * keyboard, lets path typing edit the map's Path while in Path mode, then raises the key events.
 * CompleteUpdate must run after the handlers to keep the previous state for the next frame.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace RacerLevelEditor
{
    public class EditorInput
    {
        /// <summary>
        /// In Path mode, letters, digits and Back go to the map's path instead of only raising
        /// events.
        /// </summary>
        public enum EditingMode
        {
            Regular,
            Path
        };

        public event EventHandler DeleteDown;
        public event EventHandler TabDown;
        public event EventHandler PDown;
        public event EventHandler WDown;
        public event EventHandler HDown;
        public event EventHandler SDown;
        public event EventHandler SpaceDown;
        public event EventHandler EnterDown;
        public event EventHandler CtrlDown;
        public event EventHandler LeftAltDown;
        public event EventHandler LeftShiftDown;
        public event EventHandler CapsLockDown;
        public event EventHandler CapsLockUp;
        public event EventHandler UpArrowDown;
        public event EventHandler DownArrowDown;
        public event EventHandler LeftArrowDown;
        public event EventHandler RightArrowDown;
        public event EventHandler<HotkeyEventArgs> HotKeyPressed;

        private KeyboardState m_currentState;
        /// <summary>
        /// Holds the state stored by the last CompleteUpdate; until that is called it stays at its
        /// default, with no keys down.
        /// </summary>
        private KeyboardState m_previousState;
        private Map m_map;

        public EditorInput(Map map)
        {
            m_map = map;
            EditMode = EditingMode.Regular;
        }

        public EditingMode EditMode
        {
            get;
            set;
        }

        public KeyboardState CurrentKeyboardState
        {
            get { return m_currentState; }
        }

        public KeyboardState PreviousKeyboardState
        {
            get { return m_previousState; }
        }

        /// <summary>
        /// Path typing runs before the events, so the Enter that ends typing also raises EnterDown
        /// on the same update, and typed letters such as P or S still raise their events.
        /// </summary>
        public void Update(GameTime gameTime)
        {
            m_currentState = Keyboard.GetState();

            if (EditMode == EditingMode.Path)
            {
                UpdatePath();
            }

            SendEvents();
        }

        /// <summary>
        /// Call this once per frame after every handler has read the states; otherwise IsKeyDown
        /// keeps comparing against an old frame and a held key fires again.
        /// </summary>
        public void CompleteUpdate()
        {
            m_previousState = m_currentState;
        }

        /// <summary>
        /// True only on the first update a key is down, for example pressed now but up at the last
        /// CompleteUpdate.
        /// </summary>
        private bool IsKeyDown(Keys key)
        {
            return m_currentState.IsKeyDown(key) && m_previousState.IsKeyUp(key);
        }

        /// <summary>
        /// Types the level path: letters and digits are added, Back removes the last character, Enter ends typing
        /// </summary>
        private void UpdatePath()
        {
            foreach (Keys key in m_currentState.GetPressedKeys())
            {
                if (!IsKeyDown(key))
                {
                    continue;
                }

                if (key >= Keys.A && key <= Keys.Z)
                {
                    m_map.Path += key.ToString().ToLower();
                }
                else if (key >= Keys.D0 && key <= Keys.D9)
                {
                    // Subtracting the enum values gives the digit as an int: Keys.D7 - Keys.D0 is
                    // 7, and "7" is appended.
                    m_map.Path += (key - Keys.D0);
                }
                else if (key == Keys.Back && m_map.Path.Length > 0)
                {
                    m_map.Path = m_map.Path.Substring(0, m_map.Path.Length - 1);
                }
                else if (key == Keys.Enter)
                {
                    // Typing ends here; the path keeps whatever was typed.
                    EditMode = EditingMode.Regular;
                }
            }
        }

        private void SendEvent(EventHandler keyEvent, bool raise)
        {
            // With no subscribers the event is null and nothing is raised.
            if (raise && keyEvent != null)
            {
                keyEvent(this, EventArgs.Empty);
            }
        }

        private void SendEvents()
        {
            SendEvent(DeleteDown, IsKeyDown(Keys.Delete));
            SendEvent(TabDown, IsKeyDown(Keys.Tab));
            SendEvent(PDown, IsKeyDown(Keys.P));
            SendEvent(WDown, IsKeyDown(Keys.W));
            SendEvent(HDown, IsKeyDown(Keys.H));
            SendEvent(SDown, IsKeyDown(Keys.S));
            SendEvent(SpaceDown, IsKeyDown(Keys.Space));
            SendEvent(EnterDown, IsKeyDown(Keys.Enter));
            SendEvent(LeftAltDown, IsKeyDown(Keys.LeftAlt));
            SendEvent(LeftShiftDown, IsKeyDown(Keys.LeftShift));
            SendEvent(CapsLockDown, IsKeyDown(Keys.CapsLock));
            // Raised on release: up now but down at the last CompleteUpdate.
            SendEvent(CapsLockUp, m_currentState.IsKeyUp(Keys.CapsLock) && m_previousState.IsKeyDown(Keys.CapsLock));
            SendEvent(UpArrowDown, IsKeyDown(Keys.Up));
            SendEvent(DownArrowDown, IsKeyDown(Keys.Down));
            SendEvent(LeftArrowDown, IsKeyDown(Keys.Left));
            SendEvent(RightArrowDown, IsKeyDown(Keys.Right));

            //the jet engine turns a little on every update while ctrl is held
            SendEvent(CtrlDown, m_currentState.IsKeyDown(Keys.LeftControl) || m_currentState.IsKeyDown(Keys.RightControl));

            Keys[] pressedKeys = m_currentState.GetPressedKeys();
            // Fires when at least one key is newly down, and passes every held key, so holding
            // Ctrl and then pressing 1 passes both.
            if (HotKeyPressed != null && Array.Exists(pressedKeys, IsKeyDown))
            {
                HotKeyPressed(this, new HotkeyEventArgs(pressedKeys));
            }
        }
    }
}
