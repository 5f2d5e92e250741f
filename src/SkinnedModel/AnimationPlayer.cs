using System;
using Microsoft.Xna.Framework;

namespace SkinnedModel
{
    /// <summary>
    /// Plays one AnimationClip at a time over a SkinningData skeleton. UpdateTimers moves the clip's time on
    /// and poses the bones; Update(ref root) then works out the world and skin transforms for drawing.
    /// </summary>
    public class AnimationPlayer
    {
        private SkinningData mSkinningData;
        private AnimationClip mCurrentClip;
        private TimeSpan mCurrentTime;
        private int mCurrentKeyframe;
        private Matrix[] mBoneTransforms;
        private Matrix[] mWorldTransforms;
        private Matrix[] mSkinTransforms;

        public AnimationPlayer(SkinningData skinningData)
        {
            if (skinningData == null)
                throw new ArgumentNullException("skinningData");

            mSkinningData = skinningData;
            mBoneTransforms = new Matrix[skinningData.BindPose.Count];
            mWorldTransforms = new Matrix[skinningData.BindPose.Count];
            mSkinTransforms = new Matrix[skinningData.BindPose.Count];
        }

        public AnimationClip CurrentClip
        {
            get { return mCurrentClip; }
        }

        public TimeSpan CurrentTime
        {
            get { return mCurrentTime; }
        }

        public void StartClip(AnimationClip clip)
        {
            if (clip == null)
                throw new ArgumentNullException("clip");

            mCurrentClip = clip;
            mCurrentTime = TimeSpan.Zero;
            mCurrentKeyframe = 0;
            mSkinningData.BindPose.CopyTo(mBoneTransforms, 0);
        }

        /// <summary>
        /// Moves the clip's time on (by time, or to time when relativeToCurrentTime is false) and poses the bones.
        /// A looping clip goes round again at its end; any other stops on its last frame.
        /// </summary>
        public void UpdateTimers(TimeSpan time, bool relativeToCurrentTime)
        {
            if (mCurrentClip == null)
                throw new InvalidOperationException("AnimationPlayer.UpdateTimers was called before StartClip");

            if (relativeToCurrentTime)
            {
                time += mCurrentTime;
            }

            if (time >= mCurrentClip.Duration)
            {
                if (mCurrentClip.mLoops && mCurrentClip.Duration > TimeSpan.Zero)
                    time = new TimeSpan(time.Ticks % mCurrentClip.Duration.Ticks);
                else
                    time = mCurrentClip.Duration;
            }

            if (time < mCurrentTime)
            {
                mCurrentKeyframe = 0;
                mSkinningData.BindPose.CopyTo(mBoneTransforms, 0);
            }

            mCurrentTime = time;

            while (mCurrentKeyframe < mCurrentClip.Keyframes.Count)
            {
                Keyframe keyframe = mCurrentClip.Keyframes[mCurrentKeyframe];

                if (keyframe.Time > mCurrentTime)
                    break;

                mBoneTransforms[keyframe.Bone] = keyframe.Transform;
                mCurrentKeyframe++;
            }
        }

        /// <summary>
        /// Works out each bone's world transform under root, and the skin transforms that the shaders take.
        /// </summary>
        public void Update(ref Matrix rootTransform)
        {
            mWorldTransforms[0] = mBoneTransforms[0] * rootTransform;

            for (int bone = 1; bone < mWorldTransforms.Length; bone++)
            {
                int parentBone = mSkinningData.SkeletonHierarchy[bone];
                mWorldTransforms[bone] = mBoneTransforms[bone] * mWorldTransforms[parentBone];
            }

            for (int bone = 0; bone < mSkinTransforms.Length; bone++)
            {
                mSkinTransforms[bone] = mSkinningData.InverseBindPose[bone] * mWorldTransforms[bone];
            }
        }

        public Matrix[] GetSkinTransforms()
        {
            return mSkinTransforms;
        }

        public Matrix[] GetWorldTransforms()
        {
            return mWorldTransforms;
        }
    }
}
