// Stands in for Spine's Unity runtime (spine-unity): SkeletonRenderer and SkeletonAnimation.
using Spine;
using UnityEngine;

namespace Spine.Unity
{
    /// <summary>Holds the skeleton; its data is read on first use, named after the object (see SkeletonData).</summary>
    public class SkeletonRenderer : MonoBehaviour
    {
        private SkeletonData m_data;
        private Skeleton m_skeleton;

        public Skeleton Skeleton
        {
            get
            {
                if (m_skeleton == null)
                {
                    m_skeleton = new Skeleton();
                }
                return m_skeleton;
            }
        }

        internal SkeletonData SkeletonData
        {
            get
            {
                if (m_data == null)
                {
                    m_data = SkeletonData.Load(name);
                }
                return m_data;
            }
        }

        /// <summary>A copy keeps the skeleton data but starts from its own skeleton, as the engine builds it anew.</summary>
        internal override void ResetCopy(GameObject owner)
        {
            base.ResetCopy(owner);
            m_skeleton = null;
        }
    }

    /// <summary>Plays its AnimationState each frame, scaled by timeScale.</summary>
    public class SkeletonAnimation : SkeletonRenderer
    {
        public float timeScale = 1f;

        private AnimationState m_state;

        public AnimationState state
        {
            get
            {
                if (m_state == null)
                {
                    m_state = new AnimationState(SkeletonData);
                }
                return m_state;
            }
        }

        /// <summary>The animation on track 0, or null when the track is empty.</summary>
        public string AnimationName
        {
            get
            {
                TrackEntry entry = state.GetCurrent(0);
                return entry == null ? null : entry.Animation.name;
            }
        }

        /// <summary>Starts the animation the component is set to play, if its data names one.</summary>
        private void Awake()
        {
            if (SkeletonData.StartAnimation != null && state.GetCurrent(0) == null)
            {
                state.SetAnimation(0, SkeletonData.StartAnimation, SkeletonData.StartLoop);
            }
        }

        public void Update()
        {
            state.Update(Time.deltaTime * timeScale);
        }

        /// <summary>A copy plays nothing and has no listeners until its own state is asked for.</summary>
        internal override void ResetCopy(GameObject owner)
        {
            base.ResetCopy(owner);
            m_state = null;
        }
    }
}
