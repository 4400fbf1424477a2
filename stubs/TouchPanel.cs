// Stand-in for the phone's touch screen. MonoGame's DesktopGL platform never feeds its own
// TouchPanel, so this class of the same name takes its place (CS0436 is expected): the left
// mouse button is one finger, Pressed on the frame it goes down, Moved while it is held and
// Released on the frame it comes up. A test may give it touches directly instead.
using System.Collections.Generic;

namespace Microsoft.Xna.Framework.Input.Touch
{
    public static class TouchPanel
    {
        static readonly Queue<TouchLocation> given = new Queue<TouchLocation>();
        static bool wasDown;

        /// <summary>
        /// For tests: each given touch is returned by one later GetState, in order.
        /// </summary>
        public static void GiveTouch(TouchLocationState state, Vector2 position)
        {
            lock (given)
            {
                given.Enqueue(new TouchLocation(1, state, position));
            }
        }

        public static TouchCollection GetState()
        {
            lock (given)
            {
                if (given.Count > 0)
                {
                    return new TouchCollection(new TouchLocation[] { given.Dequeue() });
                }
            }
            MouseState mouse = Mouse.GetState();
            bool down = mouse.LeftButton == ButtonState.Pressed;
            TouchLocationState state = TouchLocationState.Invalid;
            if (down)
            {
                state = wasDown ? TouchLocationState.Moved : TouchLocationState.Pressed;
            }
            else if (wasDown)
            {
                state = TouchLocationState.Released;
            }
            wasDown = down;
            if (state == TouchLocationState.Invalid)
            {
                return new TouchCollection(new TouchLocation[0]);
            }
            return new TouchCollection(new TouchLocation[] { new TouchLocation(1, state, new Vector2(mouse.X, mouse.Y)) });
        }
    }
}
