/*
 * Drives an AnimationPlayer through a two-bone clip built in memory and checks where the child
 * bone ends up. The first test plays a looping clip and reads the bone back in world and skin
 * space. The second checks that a clip that does not loop stops at its end.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using SkinnedModel;
using Xunit;

namespace Fitba.Tests
{
    public class AnimationPlayerTests
    {
        // Two bones, bone 1 the child of bone 0; the clip moves bone 1 along X at 0 s and 1 s and lasts 2 s.
        private static SkinningData TwoBones(out AnimationClip clip)
        {
            List<Keyframe> keys = new List<Keyframe>
            {
                new Keyframe(1, TimeSpan.Zero, Matrix.CreateTranslation(1, 0, 0)),
                new Keyframe(1, TimeSpan.FromSeconds(1), Matrix.CreateTranslation(2, 0, 0)),
            };
            clip = new AnimationClip(TimeSpan.FromSeconds(2), keys);
            List<Matrix> pose = new List<Matrix> { Matrix.Identity, Matrix.Identity };
            return new SkinningData(new Dictionary<string, AnimationClip> { { "Default Take", clip } }, pose, pose, new List<int> { -1, 0 });
        }

        [Fact]
        public void LoopingClipGoesRoundAndPosesBonesUnderTheRoot()
        {
            AnimationClip clip;
            AnimationPlayer player = new AnimationPlayer(TwoBones(out clip));
            player.StartClip(clip);

            // With true the 1.5 s is added to the current time, 0 s. The 1 s keyframe is the
            // latest one at or before 1.5 s, so bone 1 holds (2,0,0). Bone 0 is identity and the
            // root adds (0,0,10), giving (2,0,10).
            player.UpdateTimers(TimeSpan.FromSeconds(1.5), true);
            Matrix root = Matrix.CreateTranslation(0, 0, 10);
            player.Update(ref root);
            Assert.Equal(new Vector3(2, 0, 10), player.GetWorldTransforms()[1].Translation);

            // 1.5 s plus 1 s makes 2.5 s, which wraps past the 2 s duration to 0.5 s. That time
            // falls on the 0 s keyframe, so the skin transform reads (1,0,10).
            player.UpdateTimers(TimeSpan.FromSeconds(1), true);
            Assert.Equal(TimeSpan.FromSeconds(0.5), player.CurrentTime);
            player.Update(ref root);
            Assert.Equal(new Vector3(1, 0, 10), player.GetSkinTransforms()[1].Translation);
        }

        [Fact]
        public void ClipThatDoesNotLoopStopsOnItsLastFrame()
        {
            AnimationClip clip;
            AnimationPlayer player = new AnimationPlayer(TwoBones(out clip));
            clip.mLoops = false;
            player.StartClip(clip);

            // 5 s is well past the 2 s duration, so the time clamps at the duration and the clip
            // stays current.
            player.UpdateTimers(TimeSpan.FromSeconds(5), true);

            Assert.Same(clip, player.CurrentClip);
            Assert.Equal(clip.Duration, player.CurrentTime);
        }
    }
}
