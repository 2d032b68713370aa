// Stands in for the engine's player input, EasyTouch part: taps and swipes on a named object.
using HedgehogTeam.EasyTouch;

namespace UnityEngine
{
    public static partial class Player
    {
        /// <summary>Length in pixels of a swipe.</summary>
        private const float SwipeLength = 200f;

        /// <summary>
        /// Taps the active object whose path ends with path: raycasts then hit it, and EasyTouch
        /// raises a tap at the middle of the screen. False if no active object matched.
        /// </summary>
        public static bool Tap(string path)
        {
            GameObject target = FindActive(path);
            if (target == null)
            {
                return false;
            }
            LastTapped = target;
            Deliver(() => EasyTouch.Tap(ScreenMiddle()));
            return true;
        }

        /// <summary>
        /// Swipes up, down, left or right from the middle of the screen over the active object whose
        /// path ends with path. False if no active object matched or the direction is none of these.
        /// </summary>
        public static bool Swipe(string path, string direction)
        {
            Vector2 move;
            switch (direction.ToLowerInvariant())
            {
                case "up":
                    move = new Vector2(0f, SwipeLength);
                    break;
                case "down":
                    move = new Vector2(0f, -SwipeLength);
                    break;
                case "left":
                    move = new Vector2(-SwipeLength, 0f);
                    break;
                case "right":
                    move = new Vector2(SwipeLength, 0f);
                    break;
                default:
                    return false;
            }
            GameObject target = FindActive(path);
            if (target == null)
            {
                return false;
            }
            LastTapped = target;
            Deliver(() => EasyTouch.Swipe(ScreenMiddle(), move));
            return true;
        }

        private static Vector2 ScreenMiddle()
        {
            return new Vector2(Screen.width / 2f, Screen.height / 2f);
        }
    }
}
