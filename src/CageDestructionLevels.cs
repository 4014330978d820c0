/*
 * Drives a cage's destruction visuals together with a raven's attack animations. OnEnable clears
 * the animator flags and resets the first nine blend shapes of every listed skinned mesh to zero.
 * SetActiveLev then sets the raven attack flag for the given level, raises one of two randomly
 * chosen blend shapes on each mesh and emits smoke and sparks. Explode spawns the end explosion.
 * Both OnEnable and Explode put the level back to -1, the value DestructionLevel reports when no
 * level is active.
 */
using System.Collections.Generic;

using UnityEngine;

public class CageDestructionLevels : HeroAnimationEvents
{
    #region Fields

    public Animator anim;

    public Animator ravenAnim;

    public GameObject ravenMesh;

    public List<SkinnedMeshRenderer> rends = new List<SkinnedMeshRenderer>();

    public ParticleSystem smoke;

    public ParticleSystem spark;

    private int elementsCount;

    private int destructionLevel;

    public Transform endExplosionPrefab;

    #endregion Fields

    #region Methods

    void OnEnable()
    {
        ravenMesh.SetActive(true);
        elementsCount = rends.Count;
        ravenAnim.SetBool("RavenAttack1", false);
        ravenAnim.SetBool("RavenAttack2", false);
        ravenAnim.SetBool("RavenAttack3", false);
        anim.SetBool("cage_hit", false);
        this.destructionLevel = -1;

        for (int i = 0; i < elementsCount; i++)
        {
            // Indices 0 to 8 are cleared, which covers the pairs that SetActiveLev picks from,
            // starting at 0, 3 and 6.
            for (int j = 0; j < 9; j++)
            {
                rends[i].SetBlendShapeWeight(j, 0);
            }
        }
    }

    public void SetActiveLev(int id)
    {
        anim.SetBool("cage_hit", true);
        this.destructionLevel = id;

        // Any id other than 0 or 1, including a negative one, takes the last branch. Weights set
        // on earlier hits are not cleared here, so shapes from several levels can be raised at
        // once.
        if (id == 0)
        {
            ravenMesh.SetActive(false);
            ravenAnim.SetBool("RavenAttack2", false);
            ravenAnim.SetBool("RavenAttack3", false);
            ravenAnim.SetBool("RavenAttack1", true);
            for (int i = 0; i < elementsCount; i++)
            {
                // Random.Range with int bounds excludes the upper bound, so this picks shape 0 or
                // 1; level 1 picks 3 or 4, and later levels pick 6 or 7.
                rends[i].SetBlendShapeWeight(Random.Range(0, 2), 100);
            }

            ravenMesh.SetActive(true);
        }
        else if (id == 1)
        {
            ravenMesh.SetActive(false);
            ravenAnim.SetBool("RavenAttack2", true);
            for (int i = 0; i < elementsCount; i++)
            {
                rends[i].SetBlendShapeWeight(3 + Random.Range(0, 2), 100);
            }

            ravenMesh.SetActive(true);
        }
        else
        {
            ravenMesh.SetActive(false);
            ravenAnim.SetBool("RavenAttack3", true);
            for (int i = 0; i < elementsCount; i++)
            {
                rends[i].SetBlendShapeWeight(6 + Random.Range(0, 2), 100);
            }

            ravenMesh.SetActive(true);
        }

        smoke.Emit(4);
        spark.Emit(5);
    }

    public void Explode()
    {
        EffectManager.CreateFxEffect(endExplosionPrefab, EffectManager.Transform, transform.position, transform.rotation);
        this.destructionLevel = -1;
    }

    public int DestructionLevel
    {
        get
        {
            return destructionLevel;
        }
    }
    #endregion Methods
}
