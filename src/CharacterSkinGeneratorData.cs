/*
 * Holds serializable settings for one character skin: source objects and renderer, animator
 * settings, a set of bone names with default values, material template data, and lists of extra
 * prefabs and animator controllers, each tied to a bone name. The two smaller classes below are
 * the element types of those lists.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class CharacterSkinGeneratorData
{
    public string skinName;
    public GameObject sourceObject;

    public Renderer characterRenderer;
    public GameObject rootObject;
    public UnityEngine.Object animatorControllerScript;
    public RuntimeAnimatorController animatorController;
    public SkinQuality boneBlendCount;

    /// <summary>
    /// These literals are only initial values for new instances; data already saved in assets keeps
    /// its own strings.
    /// </summary>
    public string shootOffsetBoneName = "l_weapon";
    public string headOffsetBoneName = "head";
    public string neckOffsetBoneName = "neck";
    public string leftHandOffsetBoneName = "l_hand";
    public string rightHandOffsetBoneName = "r_hand";
    public string leftFootOffsetBoneName = "l_foot";
    public string rightFootOffsetBoneName = "r_foot";
    public string torsoOffsetBoneName = "torso";
    public string pelvisOffsetBoneName = "pelvis";
    public string specialOffsetBoneName = "pelvis";

    public string hitTargetBoneName = "torso";

    public UnityEngine.Object animationEventHandler;

    public MaterialTemplatePack basicMaterialTemplate;
    public Shader dissolveMaterialShader;

    public List<CharacterSkinAdditional> additionals;
    public List<CharacterSkinAnimatorAdditional> additionalAnimators;
}

[Serializable]
public class CharacterSkinAdditional
{
    public string boneName;
    public Transform prefab;
    public Shader dissolveMaterialShader;
    public bool removeMainParentOfPrefab = true;
}

[Serializable]
public class CharacterSkinAnimatorAdditional
{
    public string boneName;
    public RuntimeAnimatorController animatorController;
}
