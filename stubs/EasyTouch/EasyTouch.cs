// Stands in for EasyTouch (HedgehogTeam.EasyTouch): gesture events raised from the player's taps and swipes.
using System;
using UnityEngine;

namespace HedgehogTeam.EasyTouch
{
    /// <summary>
    /// Raises the gesture events in the order a finger makes them: a tap is touch start, touch up,
    /// simple tap; a swipe is touch start, swipe start, swipe, touch up.
    /// </summary>
    public static class EasyTouch
    {
        public static event Action<Gesture> On_TouchStart;
        public static event Action<Gesture> On_TouchUp;
        public static event Action<Gesture> On_SimpleTap;
        public static event Action<Gesture> On_SwipeStart;
        public static event Action<Gesture> On_Swipe;

        internal static void Tap(Vector2 position)
        {
            Gesture gesture = new Gesture(position, Vector2.zero);
            Raise(On_TouchStart, gesture);
            Raise(On_TouchUp, gesture);
            Raise(On_SimpleTap, gesture);
        }

        internal static void Swipe(Vector2 start, Vector2 move)
        {
            Gesture down = new Gesture(start, Vector2.zero);
            Gesture moved = new Gesture(start + move, move);
            Raise(On_TouchStart, down);
            Raise(On_SwipeStart, down);
            Raise(On_Swipe, moved);
            Raise(On_TouchUp, new Gesture(start + move, Vector2.zero));
        }

        private static void Raise(Action<Gesture> handlers, Gesture gesture)
        {
            if (handlers != null)
            {
                handlers(gesture);
            }
        }
    }

    /// <summary>Where the finger is on the screen, and how far it moved since the last event.</summary>
    public class Gesture
    {
        internal Gesture(Vector2 position, Vector2 deltaPosition)
        {
            this.position = position;
            this.deltaPosition = deltaPosition;
        }

        public Vector2 position { get; private set; }

        public Vector2 deltaPosition { get; private set; }
    }
}
