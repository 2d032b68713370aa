// Stands in for Spine (spine-csharp): AnimationState plays animations on tracks and raises their events.
using System.Collections.Generic;

namespace Spine
{
    /// <summary>
    /// Each track plays one animation. Update moves it on: keyed events fire as play passes them;
    /// at the end of a pass Complete fires, then a looping animation starts its next pass and any
    /// other one ends (End fires and the track is empty). Replacing or clearing a track's animation
    /// also raises End.
    /// </summary>
    public class AnimationState
    {
        public delegate void StartEndDelegate(AnimationState state, int trackIndex);
        public delegate void EventDelegate(AnimationState state, int trackIndex, Event e);
        public delegate void CompleteDelegate(AnimationState state, int trackIndex, int loopCount);

        public event StartEndDelegate End;
        public event EventDelegate Event;
        public event CompleteDelegate Complete;

        private readonly SkeletonData m_data;
        private readonly List<TrackEntry> m_tracks = new List<TrackEntry>();

        internal AnimationState(SkeletonData data)
        {
            m_data = data;
        }

        public TrackEntry GetCurrent(int trackIndex)
        {
            return trackIndex < m_tracks.Count ? m_tracks[trackIndex] : null;
        }

        public TrackEntry SetAnimation(int trackIndex, string animationName, bool loop)
        {
            ClearTrack(trackIndex);
            while (m_tracks.Count <= trackIndex)
            {
                m_tracks.Add(null);
            }
            TrackEntry entry = new TrackEntry(m_data.FindAnimation(animationName), loop);
            m_tracks[trackIndex] = entry;
            return entry;
        }

        public void ClearTrack(int trackIndex)
        {
            if (GetCurrent(trackIndex) == null)
            {
                return;
            }
            m_tracks[trackIndex] = null;
            if (End != null)
            {
                End(this, trackIndex);
            }
        }

        internal void Update(float delta)
        {
            for (int i = 0; i < m_tracks.Count; i++)
            {
                if (m_tracks[i] != null)
                {
                    Advance(i, m_tracks[i], delta);
                }
            }
        }

        private void Advance(int trackIndex, TrackEntry entry, float delta)
        {
            float from = entry.Time;
            float to = from + delta;
            while (true)
            {
                float duration = entry.Animation.Duration;
                bool passEnds = to >= duration;
                foreach (Event e in entry.Animation.Events)
                {
                    if (e.Time >= from && (passEnds ? e.Time <= duration : e.Time < to))
                    {
                        if (Event != null)
                        {
                            Event(this, trackIndex, e);
                        }
                        // A handler that replaced or cleared the track stops this entry.
                        if (GetCurrent(trackIndex) != entry)
                        {
                            return;
                        }
                    }
                }
                if (!passEnds)
                {
                    entry.Time = to;
                    return;
                }
                entry.LoopCount++;
                if (Complete != null)
                {
                    Complete(this, trackIndex, entry.LoopCount);
                }
                if (GetCurrent(trackIndex) != entry)
                {
                    return;
                }
                if (!entry.Loop)
                {
                    ClearTrack(trackIndex);
                    return;
                }
                from = 0f;
                to -= duration;
            }
        }
    }

    /// <summary>The animation playing on a track, with how far it has played.</summary>
    public class TrackEntry
    {
        internal TrackEntry(Animation animation, bool loop)
        {
            Animation = animation;
            Loop = loop;
        }

        public Animation Animation { get; private set; }

        internal bool Loop { get; private set; }

        internal float Time { get; set; }

        internal int LoopCount { get; set; }
    }
}
