using Assets._Animations.CustomAnimationControllers;
using Assets._Controllable.BasicEntity;
using UnityEngine;
using Xunit;

/// <summary>
/// A custom animation controller turns the state the entity asks for into the animator
/// parameters its file names.
/// </summary>
public class AnimationControllerTests
{
    public AnimationControllerTests()
    {
        PlayerLoop.Reset();
        // Each frame advances 0.1 s, so frame counts below map to seconds; Reset keeps an earlier
        // test's state out.
        PlayerLoop.fixedStep = 0.1f;
    }

    [Fact]
    public void SetStateWritesTheParametersTheControllerAttaches()
    {
        GameObject model = new GameObject("Model");
        Animator animator = model.AddComponent<Animator>();
        DebugOnlyAnimController controller = model.AddComponent<DebugOnlyAnimController>();
        // Only the groups flagged here are written to the animator; the rest keep their defaults.
        controller.attachEntityState = true;
        controller.attachCastSkillID = true;

        controller.SetState((int)EntityState.Cast, 1.5f, 2, 3, AnimStateBoosts.SlowMove);

        Assert.Equal((int)EntityState.Cast, animator.GetInteger("EntityState"));
        Assert.Equal(2, animator.GetInteger("CastSkillId"));
        Assert.Equal(1.5f, animator.speed);
        // The stance group is not attached.
        Assert.Equal(0, animator.GetInteger("Stance"));
    }

    [Fact]
    public void TemporaryStateHoldsUntilItsTimeThenTheLastStateReturns()
    {
        GameObject model = new GameObject("Model");
        Animator animator = model.AddComponent<Animator>();
        DebugOnlyAnimController controller = model.AddComponent<DebugOnlyAnimController>();
        controller.attachEntityState = true;

        controller.SetTemporaryState((int)EntityState.Teleport, 1f, 0.5f);
        // Asked for while the temporary state holds, Run is kept as the last state instead of
        // shown.
        controller.SetState((int)EntityState.Run, 1f);
        Assert.Equal((int)EntityState.Teleport, animator.GetInteger("EntityState"));

        // Six frames of 0.1 s make 0.6 s, past the 0.5 given to SetTemporaryState.
        for (int i = 0; i < 6; i++)
            PlayerLoop.RunFrame();

        Assert.False(controller.IsTemporaryState);
        Assert.Equal((int)EntityState.Run, animator.GetInteger("EntityState"));
    }
}
