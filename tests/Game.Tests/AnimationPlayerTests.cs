/*
 * Drives AnimationPlayer over a two-bone skeleton whose clips hold one root keyframe translating
 * along X. The tests check clip end and wrap-around, crossfade progress, and how the world and
 * skin transforms compose.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using SkinnedModel;
using Xunit;

public class AnimationPlayerTests
{
    /// <summary>
    /// SkeletonHierarchy gives the root parent -1 and the Hand parent 0. The Hand binds one unit up
    /// Y, so its inverse bind pose is one unit down.
    /// </summary>
    static SkinningData TwoBones()
    {
        SkinningData data = new SkinningData();
        data.BindPose = new List<Matrix> { Matrix.Identity, Matrix.CreateTranslation(0, 1, 0) };
        data.InverseBindPose = new List<Matrix> { Matrix.Identity, Matrix.CreateTranslation(0, -1, 0) };
        data.SkeletonHierarchy = new List<int> { -1, 0 };
        data.BoneNames = new List<string> { "Root", "Hand" };
        return data;
    }

    static AnimationClip Clip(string name, float duration, float rootX)
    {
        AnimationClip clip = new AnimationClip { Name = name, Duration = duration };
        clip.Keyframes.Add(new Keyframe { Bone = 0, Time = 0, Transform = Matrix.CreateTranslation(rootX, 0, 0) });
        return clip;
    }

    [Fact]
    public void ClipThatDoesNotLoopFinishesAtItsDurationAndALoopingOneWraps()
    {
        AnimationPlayer player = new AnimationPlayer(TwoBones());
        player.StartClip(Clip("die", 1.0f, 0), false);
        player.UpdateBoneTransforms(0.6f, true);
        Assert.False(player.HasClipFinished());
        // The two 0.6 steps add up to 1.2, which goes past the 1.0 duration, so the non-looping
        // clip stops at exactly 1.0. The looping clip's 1.25 wraps to 0.25.
        player.UpdateBoneTransforms(0.6f, true);
        Assert.True(player.HasClipFinished());
        Assert.Equal(1.0f, player.GetCurrentTime());

        player.StartClip(Clip("idle", 1.0f, 0), true);
        player.UpdateBoneTransforms(1.25f, true);
        Assert.False(player.HasClipFinished());
        Assert.Equal(0.25f, player.GetCurrentTime(), 3);
    }

    [Fact]
    public void BlendReachesTheNewClipAfterTheBlendTime()
    {
        AnimationPlayer player = new AnimationPlayer(TwoBones());
        player.StartClip(Clip("idle", 2.0f, 0), true);
        player.BlendIntoClip(Clip("run", 2.0f, 4), true, 0.5f, false);
        // The blend time is 0.5. After 0.25 the player is halfway from root X 0 to X 4, so X is 2.
        // A second 0.25 ends the blend and X is 4.
        player.UpdateBoneTransforms(0.25f, true);
        Assert.True(player.IsBlendingIntoClip());
        Assert.Equal(2.0f, player.GetBoneTransforms()[0].Translation.X, 3);
        player.UpdateBoneTransforms(0.25f, true);
        Assert.False(player.IsBlendingIntoClip());
        Assert.Equal(4.0f, player.GetBoneTransforms()[0].Translation.X, 3);
    }

    [Fact]
    public void ChildWorldTransformComposesItsParent()
    {
        AnimationPlayer player = new AnimationPlayer(TwoBones());
        player.StartClip(Clip("idle", 1.0f, 3), true);
        player.UpdateBoneTransforms(0.1f, true);
        // The root at X 3, placed at Z 10, puts the Hand's (0,1,0) bind offset at (3,1,10).
        // Applying the inverse bind pose removes the Y offset, so the skin transform is (3,0,10).
        player.UpdateWorldTransforms(Matrix.CreateTranslation(0, 0, 10), player.GetBoneTransforms());
        player.UpdateSkinTransforms();
        Vector3 hand = player.GetWorldTransforms()[1].Translation;
        Assert.Equal(new Vector3(3, 1, 10), hand);
        // The skin transform takes the bind-pose hand to where the hand is now.
        Assert.Equal(new Vector3(3, 0, 10), player.GetSkinTransforms()[1].Translation);
    }
}
