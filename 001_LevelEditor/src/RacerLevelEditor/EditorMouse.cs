/*
 * Turns raw XNA mouse polling into editor events and per-frame flags. Update samples the mouse,
 * compares it with the state saved by the last CompleteUpdate, sets the flags, advances the
 * left-button timer and raises the events synchronously. Left and right buttons report only the
 * frame a press starts, and the middle button reports every frame it is held. CompleteUpdate must
 * run once per frame after Update. If it is skipped, the saved state never advances and a held
 * left or right button counts as a new press every frame.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace RacerLevelEditor
{
    public class EditorMouse
    {
        public event EventHandler LeftButtonDown;
        public event EventHandler RightButtonDown;
        public event EventHandler MiddleButtonDown;
        public event EventHandler MiddleButtonUp;
        public event EventHandler<ScrollWheelEventArgs> ScrollWheelChanged;

        /// <summary>
        /// Changed only by CompleteUpdate or the PreviousState setter, so every edge test in Update
        /// compares against the last completed frame.
        /// </summary>
        private MouseState m_currentState;
        private MouseState m_previousState;
        private bool m_mouseLeftButtonDown;
        private bool m_mouseRightButtonDown;
        private bool m_mouseMiddleButtonDown;
        private bool m_mouseMiddleButtonUp;
        private bool m_mouseScrollWheelChanged;

        /// <summary>
        /// Milliseconds since the left button last went from released to pressed, counted whether
        /// or not the button is still held.
        /// </summary>
        private int m_leftButtonStateChangeDeltaTime;


        public EditorMouse()
        {
            m_mouseLeftButtonDown = false;
            m_mouseRightButtonDown = false;
            m_mouseMiddleButtonDown = false;
            m_mouseMiddleButtonUp = false;

            m_leftButtonStateChangeDeltaTime = 0;
        }

        public void Update(GameTime gameTime)
        {
            m_currentState = Mouse.GetState();

            if (m_currentState.LeftButton == ButtonState.Pressed && m_previousState.LeftButton != ButtonState.Pressed)
            {
                m_mouseLeftButtonDown = true;
            }
            else
            {
                m_mouseLeftButtonDown = false;
            }

            if (m_currentState.RightButton == ButtonState.Pressed && m_previousState.RightButton != ButtonState.Pressed)
            {
                m_mouseRightButtonDown = true;
            }
            else
            {
                m_mouseRightButtonDown = false;
            }

            // Level-triggered, unlike the left and right flags. It is true on every frame the
            // middle button is held, so MiddleButtonDown fires each frame, which suits continuous
            // dragging.
            if (m_currentState.MiddleButton == ButtonState.Pressed)
            {
                m_mouseMiddleButtonDown = true;
            }
            else
            {
                m_mouseMiddleButtonDown = false;
            }

            // Release edge: true only on the single frame where the button was pressed last frame
            // and is released now.
            if (m_currentState.MiddleButton == ButtonState.Released && m_previousState.MiddleButton == ButtonState.Pressed)
            {
                m_mouseMiddleButtonUp = true;
            }
            else
            {
                m_mouseMiddleButtonUp = false;
            }

            // Any change in the cumulative wheel value counts, in either direction.
            if (m_currentState.ScrollWheelValue != m_previousState.ScrollWheelValue)
            {
                m_mouseScrollWheelChanged = true;
            }
            else
            {
                m_mouseScrollWheelChanged = false;
            }

            // A fresh press resets the count to 0. Any other frame adds the milliseconds component
            // of that frame's elapsed time, so at about 16 ms a frame, 30 frames after a press it
            // reads about 480.
            if (m_currentState.LeftButton == ButtonState.Pressed && m_previousState.LeftButton == ButtonState.Released)
            {
                m_leftButtonStateChangeDeltaTime = 0;
            }
            else
            {
                m_leftButtonStateChangeDeltaTime += gameTime.ElapsedGameTime.Milliseconds;
            }

            // Handlers run inside Update, after all flags and the timer for this frame are set,
            // and before CompleteUpdate.
            SendEvents();
        }

        /// <summary>
        /// Call once at the end of each frame, after every consumer has read the current and
        /// previous positions. PreviousX and PreviousY depend on it for movement deltas.
        /// </summary>
        public void CompleteUpdate()
        {
            m_previousState = m_currentState;
        }

        public int LeftMousePressedDeltaTime
        {
            get { return m_leftButtonStateChangeDeltaTime; }
        }

        /// <summary>
        /// Reads the raw current button state rather than an edge, so it is true on every frame the
        /// button is up.
        /// </summary>
        public bool isLeftButtonReleased
        {
            get { return m_currentState.LeftButton == ButtonState.Released; }
        }

        /// <summary>
        /// The setter lets a consumer clear the press flag for the rest of the frame. Events for
        /// this frame have already been sent by then.
        /// </summary>
        public bool isLeftButtonDown
        {
            get { return m_mouseLeftButtonDown; }
            set { m_mouseLeftButtonDown = value; }
        }

        public bool isRightButtonDown
        {
            get { return m_mouseRightButtonDown; }
        }

        public bool isMiddleButtonDown
        {
            get { return m_mouseMiddleButtonDown; }
        }

        public int CurrentX
        {
            get { return m_currentState.X; }
        }

        public int CurrentY
        {
            get { return m_currentState.Y; }
        }

        public int PreviousX
        {
            get { return m_previousState.X; }
        }

        public int PreviousY
        {
            get { return m_previousState.Y; }
        }

        /// <summary>
        /// Both setters overwrite the sampled states. Update replaces the current state on its next
        /// call.
        /// </summary>
        public MouseState CurrentState
        {
            get { return m_currentState; }
            set { m_currentState = value; }
        }

        public MouseState PreviousState
        {
            get { return m_previousState; }
            set { m_previousState = value; }
        }

        /// <summary>
        /// Events fire in a fixed order: left, right, middle down, middle up, scroll. Each event is
        /// raised only if it has subscribers.
        /// </summary>
        private void SendEvents()
        {
            if (m_mouseLeftButtonDown == true)
            {
                if (LeftButtonDown != null)
                {
                    LeftButtonDown(this, EventArgs.Empty);
                }
            }

            if (m_mouseRightButtonDown == true)
            {
                if (RightButtonDown != null)
                {
                    RightButtonDown(this, EventArgs.Empty);
                }
            }

            if (m_mouseMiddleButtonDown == true)
            {
                if (MiddleButtonDown != null)
                {
                    MiddleButtonDown(this, EventArgs.Empty);
                }
            }

            if (m_mouseMiddleButtonUp == true)
            {
                if (MiddleButtonUp != null)
                {
                    MiddleButtonUp(this, EventArgs.Empty);
                }
            }

            if (m_mouseScrollWheelChanged == true)
            {
                if (ScrollWheelChanged != null)
                {
                    // The argument carries the absolute wheel value, not the change since last
                    // frame.
                    ScrollWheelChanged(this, new ScrollWheelEventArgs(m_currentState.ScrollWheelValue));
                }
            }
        }
    }
}
