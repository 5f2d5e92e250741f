using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;

namespace SkinnedModel
{
    /// <summary>
    /// One bone's transform at one time in an animation clip.
    /// </summary>
    public class Keyframe
    {
        public int Bone;
        public TimeSpan Time;
        public Matrix Transform;

        public Keyframe(int bone, TimeSpan time, Matrix transform)
        {
            Bone = bone;
            Time = time;
            Transform = transform;
        }
    }

    /// <summary>
    /// An animation: keyframes sorted by time, its length, and whether it plays round again at its end.
    /// </summary>
    public class AnimationClip
    {
        public TimeSpan Duration;
        public List<Keyframe> Keyframes;
        public bool mLoops = true;

        public AnimationClip(TimeSpan duration, List<Keyframe> keyframes)
        {
            Duration = duration;
            Keyframes = keyframes;
        }
    }

    /// <summary>
    /// The Tag of a skinned model: its clips and the skeleton they animate.
    /// </summary>
    public class SkinningData
    {
        public Dictionary<string, AnimationClip> AnimationClips;
        public List<Matrix> BindPose;
        public List<Matrix> InverseBindPose;
        public List<int> SkeletonHierarchy;

        public SkinningData(Dictionary<string, AnimationClip> animationClips, List<Matrix> bindPose, List<Matrix> inverseBindPose, List<int> skeletonHierarchy)
        {
            AnimationClips = animationClips;
            BindPose = bindPose;
            InverseBindPose = inverseBindPose;
            SkeletonHierarchy = skeletonHierarchy;
        }
    }

    /// <summary>
    /// Reads SkinningData from an XNB: the clips (name, duration ticks, keyframes of bone, ticks and matrix),
    /// then the bind pose, the inverse bind pose and each bone's parent index, each list led by its count.
    /// </summary>
    public class SkinningDataReader : ContentTypeReader<SkinningData>
    {
        protected override SkinningData Read(ContentReader input, SkinningData existingInstance)
        {
            Dictionary<string, AnimationClip> clips = new Dictionary<string, AnimationClip>();
            int clipCount = input.ReadInt32();
            for (int i = 0; i < clipCount; i++)
            {
                string name = input.ReadString();
                TimeSpan duration = new TimeSpan(input.ReadInt64());
                List<Keyframe> keyframes = new List<Keyframe>();
                int keyCount = input.ReadInt32();
                for (int k = 0; k < keyCount; k++)
                {
                    int bone = input.ReadInt32();
                    TimeSpan time = new TimeSpan(input.ReadInt64());
                    keyframes.Add(new Keyframe(bone, time, input.ReadMatrix()));
                }
                clips[name] = new AnimationClip(duration, keyframes);
            }
            List<Matrix> bindPose = ReadMatrices(input);
            List<Matrix> inverseBindPose = ReadMatrices(input);
            List<int> hierarchy = new List<int>();
            int boneCount = input.ReadInt32();
            for (int i = 0; i < boneCount; i++)
            {
                hierarchy.Add(input.ReadInt32());
            }
            return new SkinningData(clips, bindPose, inverseBindPose, hierarchy);
        }

        private static List<Matrix> ReadMatrices(ContentReader input)
        {
            List<Matrix> matrices = new List<Matrix>();
            int count = input.ReadInt32();
            for (int i = 0; i < count; i++)
            {
                matrices.Add(input.ReadMatrix());
            }
            return matrices;
        }
    }
}
