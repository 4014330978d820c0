/*
 * Tests drive a custom animation controller and the skinned mesh combiner on new scene objects.
 * The player loop is reset before each test and its fixed step set to 0.1. Two tests set states on
 * the controller and read back the animator integers and speed it writes, including a temporary
 * state that holds off a later one until frames pass. The third builds a moved, turned root with
 * one bone and one skinned part and combines them. It then checks that each combined vertex,
 * skinned through the bone and its bind pose, lands where the part's vertex was.
 */
using System.Linq;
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
        PlayerLoop.fixedStep = 0.1f;
    }

    [Fact]
    public void SetStateWritesTheParametersTheControllerAttaches()
    {
        GameObject model = new GameObject("Model");
        Animator animator = model.AddComponent<Animator>();
        DebugOnlyAnimController controller = model.AddComponent<DebugOnlyAnimController>();
        controller.attachEntityState = true;
        controller.attachCastSkillID = true;

        // Of these arguments the test checks the state, the 2 as CastSkillId and the 1.5 as the
        // animator speed.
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
        // Set while the temporary state runs, Run is held back, so the animator still shows
        // Teleport right after.
        controller.SetState((int)EntityState.Run, 1f);
        Assert.Equal((int)EntityState.Teleport, animator.GetInteger("EntityState"));

        // If each frame takes one fixed step, six frames cover 0.6, past the 0.5 given to the
        // temporary state, so it ends and the held Run state is written.
        for (int i = 0; i < 6; i++)
            PlayerLoop.RunFrame();

        Assert.False(controller.IsTemporaryState);
        Assert.Equal((int)EntityState.Run, animator.GetInteger("EntityState"));
    }

    // A model's skinned parts combined into one renderer on a root that is moved and turned: at
    // the bind pose each combined vertex is skinned to where it was before.
    [Fact]
    public void CombinedSkinnedMeshIsSkinnedWhereItsPartsWere()
    {
        GameObject root = new GameObject("Model");
        root.transform.position = new Vector3(10, 0, 5);
        root.transform.rotation = Quaternion.Euler(0, 90, 0);
        Transform bone = new GameObject("Bone").transform;
        bone.parent = root.transform;
        bone.localPosition = new Vector3(0, 2, 0);
        GameObject part = new GameObject("Body");
        part.transform.parent = root.transform;
        part.transform.localPosition = new Vector3(1, 0, 0);
        SkinnedMeshRenderer partRenderer = part.AddComponent<SkinnedMeshRenderer>();
        partRenderer.sharedMaterial = new Material(Shader.Find("Diffuse"));
        partRenderer.bones = new[] { bone };
        partRenderer.sharedMesh = new Mesh { vertices = new[] { Vector3.zero, Vector3.up, Vector3.forward }, triangles = new[] { 0, 1, 2 } };
        partRenderer.sharedMesh.boneWeights = new BoneWeight[3];
        // World positions of the part's three vertices, offset 1 on x under the moved, turned
        // root, taken before combining.
        Vector3[] before = new[] { Vector3.zero, Vector3.up, Vector3.forward }.Select(part.transform.TransformPoint).ToArray();

        var combined = (SkinnedMeshRenderer)SkinnedMeshCombiner.CombineMesh(root, new[] { new Material(Shader.Find("Diffuse")) }, new string[0], 64);

        // The default bone weights tie every vertex to bone 0, so this one matrix skins all three.
        Matrix4x4 skin = bone.localToWorldMatrix * combined.sharedMesh.bindposes[0];
        Vector3[] skinned = combined.sharedMesh.vertices.Select(skin.MultiplyPoint3x4).ToArray();
        for (int i = 0; i < before.Length; i++)
            Assert.True(Vector3.Distance(before[i], skinned[i]) < 0.001f, before[i] + " skinned to " + skinned[i]);
    }
}
