using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Threading;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using RacerLevelEditor;
using Xunit;

namespace RacerTests
{
    /// <summary>
    /// The level editor as its Game1 starts it (one frame run, so that its window, graphics device, content and
    /// EditorGUI exist), on a thread of its own that owns the window. Keys are held through MonoGame's keyboard list.
    /// </summary>
    public sealed class EditorFixture : IDisposable
    {
        /// <summary>
        /// GetConsumingEnumerable blocks the game thread until work is added, and ends its loop
        /// once CompleteAdding is called.
        /// </summary>
        readonly BlockingCollection<Action> m_work = new BlockingCollection<Action>();
        readonly Thread m_gameThread;
        List<Keys> m_heldKeys;

        public Game1 Game;
        public EditorGUI Gui;
        public MapEditorState MapEditor;

        public EditorFixture()
        {
            // every call into the game goes through this one thread, so the window is only ever
            // touched by the thread that created it.
            m_gameThread = new Thread(() => { foreach (Action action in m_work.GetConsumingEnumerable()) action(); });
            m_gameThread.Start();

            Do(() =>
            {
                // files left by an earlier run are removed before the editor starts, so every
                // level, the "empty" one included, is written fresh.
                if (Directory.Exists("data"))
                    Directory.Delete("data", true);

                Game = new Game1();
                // one frame runs Initialize and LoadContent, after which the fields read below
                // exist.
                Game.RunOneFrame();
                Gui = (EditorGUI)Field(Game, "m_editorGUI");
                MapEditor = (MapEditorState)Field(Gui, "m_mapEditorState");
                // MonoGame's Keyboard reports the keys in this static list as held; Frame fills it
                // in place of a real keyboard.
                m_heldKeys = (List<Keys>)typeof(Keyboard).GetField("_keys", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);

                //an empty level that Reset loads
                Gui.Map.PlayerStartInformation = new Map.PlayerStart(Vector2.Zero, Vector2.Zero);
                // saved as "empty" for Reset to load; the path is then set back to "maps", so
                // saves made by the tests go to data/maps.mtg.
                Gui.Map.Path = "empty";
                Gui.Map.SaveLevel();
                Gui.Map.Path = "maps";
            });
        }

        public static object Field(object owner, string name)
        {
            // GetField returns null for a name it cannot find, so a wrong name fails here with a
            // NullReferenceException.
            return owner.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(owner);
        }

        /// <summary>Runs on the thread that owns the game</summary>
        public void Do(Action action)
        {
            ExceptionDispatchInfo error = null;
            // the caller waits until the action has run on the game thread.
            using (ManualResetEventSlim done = new ManualResetEventSlim())
            {
                m_work.Add(() =>
                {
                    try { action(); }
                    catch (Exception e) { error = ExceptionDispatchInfo.Capture(e); }
                    finally { done.Set(); }
                });
                done.Wait();
            }
            // an exception from the action is caught on the game thread and thrown again here with
            // its stack trace, so a failed assert fails the test and does not end the game thread.
            error?.Throw();
        }

        /// <summary>One update of the editor, as Game1 runs it, with these keys held</summary>
        public void Frame(params Keys[] keys)
        {
            // the list is replaced, not added to: keys from the previous Frame are released, and
            // Frame() with no keys releases all of them.
            m_heldKeys.Clear();
            m_heldKeys.AddRange(keys);
            // EditorGUI.Update is called directly with 16 ms elapsed, without going through
            // Game.Tick.
            Gui.Update(new GameTime(TimeSpan.Zero, TimeSpan.FromMilliseconds(16)));
        }

        public void Press(Keys key)
        {
            // one update with the key down, then one with it up, so a handler firing on the change
            // from up to down sees exactly one press.
            Frame(key);
            Frame();
        }

        /// <summary>A mouse button going down at x, y, as EditorMouse raises it to the states</summary>
        public void Click(int x, int y, string buttonEvent = "LeftButtonDown")
        {
            Raise(buttonEvent, new Point(x, y), new Point(x, y));
        }

        /// <summary>A mouse event as EditorMouse raises it, the mouse having moved from one point to another, the button going down or held</summary>
        public void Raise(string buttonEvent, Point from, Point to, bool held = false)
        {
            ButtonState left = buttonEvent == "LeftButtonDown" ? ButtonState.Pressed : ButtonState.Released;
            ButtonState middle = buttonEvent == "MiddleButtonDown" ? ButtonState.Pressed : ButtonState.Released;
            ButtonState right = buttonEvent == "RightButtonDown" ? ButtonState.Pressed : ButtonState.Released;
            Gui.EditorMouse.CurrentState = new MouseState(to.X, to.Y, 0, left, middle, right, ButtonState.Released, ButtonState.Released);
            // when not held, the previous state has every button up, making this a fresh press;
            // when held, the same button was already down at the from point.
            Gui.EditorMouse.PreviousState = held ? new MouseState(from.X, from.Y, 0, left, middle, right, ButtonState.Released, ButtonState.Released)
                : new MouseState(from.X, from.Y, 0, ButtonState.Released, ButtonState.Released, ButtonState.Released, ButtonState.Released, ButtonState.Released);
            ((EventHandler)typeof(EditorMouse).GetField(buttonEvent, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Gui.EditorMouse))(Gui.EditorMouse, EventArgs.Empty);
        }

        /// <summary>Back to an empty level on layer 0, unzoomed, with the map editor in focus</summary>
        public void Reset()
        {
            Gui.Map.LoadLevel("empty");
            Gui.Map.Path = "maps";
            Gui.CurrentLayer = 0;
            Gui.SelectedSegment = 0;
            Gui.SelectedProp = -1;
            Gui.Palette.CurrentPage = 0;
            Gui.SetSelectedBackground();
            Gui.Map.Scale = 1.0f;
            // m_scroll is a private field of GUIState, the base that MapEditorState takes it from.
            typeof(GUIState).GetField("m_scroll", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(MapEditor, Vector2.Zero);
            // fails if an earlier test left another state in focus.
            Assert.True(MapEditor.HasFocus);
        }

        public int TemplateIndex(string name)
        {
            // null template slots are skipped; -1 when no template has the name.
            return Array.FindIndex(Gui.Map.Templates, template => template != null && template.Name == name);
        }

        public void Dispose()
        {
            // order: the game is disposed on its own thread, then adding is closed so the thread's
            // loop ends, then it is joined.
            Do(() => Game.Dispose());
            m_work.CompleteAdding();
            m_gameThread.Join();
        }
    }

    [CollectionDefinition("Editor")]
    public class EditorCollection : ICollectionFixture<EditorFixture>
    {
    }
}
