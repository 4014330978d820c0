/*
 * Loads skins and weapon skins from bundles and attaches them to entities or plain game objects.
 * SetSkin and SetSkinToGameObject hand the target and skin name to the data loader, which later
 * calls OnDownloadSkin. That callback picks the entity path, the game-object path, or disposal
 * when the entity has been destroyed. Both attach paths remove the previous skin, parent the new
 * one at zero local position and rotation, and hang each weapon part on its named bone,
 * registering trails, renderers and effects on the main renderer. During game loading, an entity
 * is put on the loading state's waiting list when its skin is requested and taken off once the
 * skin is set. An enabled instance polls each frame until init data is loaded, then marks itself
 * initialised.
 */
using System;
using System.Collections;
using Assets._Animations;
using Assets._Controllable.BasicEntity;
using UnityEngine;

public class SkinManager : Singleton<SkinManager>
{
    /// <summary>
    /// If has the skins from picker.
    /// </summary>
    public bool IsInited { get { return _isInited; } set { _isInited = value; } }
    /// <summary>
    /// Static, so the flag is shared by every instance. Once it is true, OnEnable no longer starts
    /// Initialize.
    /// </summary>
    private static bool _isInited = false;

    protected override void Awake()
    {
        base.Awake();
    }

    #region Picker
    public void OnEnable()
    {
        if (!IsInited)
            StartCoroutine(Initialize());
    }

    /// <summary>
    /// Coroutine started from OnEnable. It waits to the end of each frame until IsInitDataLoaded
    /// holds, then sets the shared flag. There is no time limit, so it keeps waiting for as long as
    /// the data is missing.
    /// </summary>
    private IEnumerator Initialize()
    {
        while (!IsInitDataLoaded()) yield return new WaitForEndOfFrame();
        _isInited = true;
    }
    #endregion

    #region Set Skins
    /// <summary>
    /// Set the skin to the game object.
    /// </summary>
    /// <param name="go">Game Object which contain the skin.</param>
    /// <param name="skinName">Skin's name.</param>
    /// <param name="lobby">If is a model in the lobby.</param>
    /// <param name="alterName">The alternative name for the AssetBundle to search in skin dictonary..</param>
    /// <param name="weapon">The position of the weapon bone.</param>
    /// <param name="del">Other mathod to use after set skin in gameobject.</param>
    public static void SetSkinToGameObject(GameObject go, string skinName, bool lobby = false, string alterName = "", string weaponName = null, ModelLoader.OnModelLoad del = null)
    {
        // Only warns about a dot in the name; the load still goes ahead with that name.
        if (skinName.Contains(".")) Debug.LogWarning("Skin name should not contain '.'");
        // The object array is the callback state handed back to OnDownloadSkin: the target, the
        // skin name and the caller's callback. The game-object path reads that callback at index
        // 2.
        Singleton<DataLoader>.instance.LoadSkinFromBundle(skinName, OnDownloadSkin, lobby, new object[] { go, skinName, del }, alterName, true, weaponName);
    }

    /// <summary>
    /// Set the skin to the entity.
    /// </summary>
    /// <param name="entity">Entity to set the skin.</param>
    /// <param name="skinName">Skin's name</param>
    /// <param name="alterName">The alternative name for the AssetBundle to search in skin dictonary.</param>
    /// <param name="weapon">The position of the weapon bone.</param>
    public static void SetSkin(Entity entity, string skinName, string alterName = "", string weaponName = null)
    {
        if (skinName.Contains(".")) Debug.LogWarning("Skin name should not contain '.'");

        // While the game is loading, the entity joins the loading state's waiting list before the
        // load starts. LoadNewSkinIntoEntity removes it once the skin is attached.
        if (GameStateManager.Current.Type == GameStateType.LoadingGame)
        {
            ((LoadingGameState)GameStateManager.Current.State).AddMeToWaitingList(entity);
        }

        // This state carries no callback. An Entity target never reaches the branch that reads
        // index 2.
        Singleton<DataLoader>.instance.LoadSkinFromBundle(skinName, OnDownloadSkin, false, new object[] { entity, skinName }, alterName, true, weaponName);
    }

    private static void OnDownloadSkin(GameObject skin, GameObject weapon, object objInfo)
    {
        object[] info = (object[])objInfo;
        Transform newSkin = skin.transform;
        // The weapon object may be absent; weaponSkin is then null and both paths skip weapon
        // setup.
        WeaponSkin weaponSkin = weapon ? weapon.GetComponent<WeaponSkin>() : null;

        // An Entity target goes down the entity path, a destroyed one only has the loaded objects
        // destroyed; anything else is cast to GameObject and must have a callback at index 2.
        Entity ietity = info[0] as Entity;
        // Unity's bool test on an Entity is false for a destroyed object even when the reference
        // itself is not null. That difference is what separates the first two branches.
        if (ietity)
        {
            LoadNewSkinIntoEntity(ietity, (string)info[1], newSkin, weaponSkin);
        }
        else if ((object)ietity != null)
        {
            LoadNewSkinToGameObject(null, (string)info[1], null, newSkin, weaponSkin);
        }
        else
        {
            LoadNewSkinToGameObject((GameObject)info[0], (string)info[1], (ModelLoader.OnModelLoad)info[2], newSkin, weaponSkin);
        }
    }

    private static void LoadNewSkinIntoEntity(Entity e, string skinName, Transform newSkin, WeaponSkin weaponSkin)
    {
        // The old skin is removed immediately and before the new one is parented, so the name
        // search in DestroyOldSkin cannot pick up the new skin.
        DestroyOldSkin(e.transform);

        newSkin.parent = e.transform;
        newSkin.localPosition = Vector3.zero;
        newSkin.localRotation = Quaternion.Euler(Vector3.zero);

        // The animation controller must sit on the root of the skin. If it is missing, the entity
        // is left with a null controller and only a warning is logged.
        e.animationController = newSkin.GetComponent<AbstractAnimationController>();

        if (e.animationController == null)
        {
            Debug.LogWarning("Animation of this skin not found: " + skinName);
        }
        else
            e.animationController.SetState((byte)EntityState.Stay, 1, -1, 0, AnimStateBoosts.None);

        e.UpdateRendering();

        // Errors while flagging the hero, setting the material or leaving the waiting list are
        // logged, and weapon setup still runs afterwards.
        try
        {
            if (e.EntityType == EType.Hero)
            {
                ((Hero)e).SkinLoaded = true;
            }
            else
            {
                if (e.EntityVisual)
                    e.MainRendererComponent.SetMainMaterial();
            }

            if (GameStateManager.Current.Type == GameStateType.LoadingGame)
            {

                ((LoadingGameState)GameStateManager.Current.State).RemovedMeFromWaitingList(e);
            }
        }
        catch (Exception ex)
        {
            Debug.LogError("Set skins for " + e.name + " with error:\n" + ex, e);
        }

        if (weaponSkin != null)
        {
            try
            {

                // Bones are searched among all descendants of the new skin, inactive ones
                // included. A weapon part whose bone name matches none of them is logged and
                // skipped.
                var bones = newSkin.GetComponentsInChildren<Transform>(true);

                foreach (WeaponSkinPart wpn in weaponSkin.skinData.weapons)
                {
                    Transform bone = null;
                    foreach (Transform tSearch in bones)
                    {
                        if (tSearch.name == wpn.boneName)
                        {
                            bone = tSearch;
                            break;
                        }
                    }

                    if (bone == null)
                    {
                        Debug.LogError("Unable to find bone " + wpn.boneName + " for entity " + e.EntityName + " skin " + skinName);
                        continue;
                    }

                    e.MainRendererComponent.weaponBones.Add(bone);

                    if (wpn.trailPrefab != null)
                    {
                        Transform go = (Transform)GameObject.Instantiate(wpn.trailPrefab, bone.position, bone.rotation);
                        go.localScale = Vector3.one;
                        go.parent = bone;

                        e.MainRendererComponent.weaponTrail = go.GetComponent<WeaponTrail>();
                    }

                    if (wpn.prefab != null)
                    {
                        Transform go = (Transform)GameObject.Instantiate(wpn.prefab, bone.position, bone.rotation);

                        Renderer[] renderers = go.gameObject.GetComponentsInChildren<Renderer>(true);

                        foreach (Renderer rend in renderers)
                        {
                            e.MainRendererComponent.otherImportant.Add(rend);

                            // Every renderer of the weapon prefab goes into otherImportant. Only
                            // renderers with neither a particle system nor a trail renderer get a
                            // shader config, pairing their current shader with the part's dissolve
                            // shader.
                            if (rend.particleSystem == null && rend.GetComponent<TrailRenderer>() == null)
                            {
                                e.MainRendererComponent.shaderConfig.Add(new RendererShaderConfig(rend, rend.sharedMaterial.shader, wpn.dissolveShader));
                            }
                        }

                        go.localScale = Vector3.one;
                        go.parent = bone;

                        if (weaponSkin.skinData.removeMainParentOfPrefab)
                        {
                            // Each pass reads child 0, and the i-- / i++ pair brings the index
                            // back to 0, so the loop moves every child onto the bone until go has
                            // none left. With 3 children it runs 3 times. The emptied prefab root
                            // is then destroyed.
                            for (int i = 0; i < go.childCount; i++)
                            {
                                Transform child = go.GetChild(i--);
                                child.parent = bone;
                            }

                            if (go.GetComponent<Renderer>())
                            {
                                Debug.LogWarning("Destroying object with renderer! " + go + " in " + bone, bone);
                            }
                            UnityEngine.Object.DestroyImmediate(go.gameObject);
                        }
                    }

                    if (wpn.attackFX != null)
                    {
                        e.MainRendererComponent.fxForWeapons.Add(wpn.attackFX);
                    }
                }

                // The loaded weapon-skin object is destroyed once all its parts have been
                // processed; its skinData is not read after this.
                UnityEngine.Object.Destroy(weaponSkin.gameObject);
            }
            catch (Exception e1)
            {
                Debug.LogError(skinName + " has error\n" + e1);
            }
        }
    }

    private static void LoadNewSkinToGameObject(GameObject gameObject, string skinName, ModelLoader.OnModelLoad del, Transform newSkin, WeaponSkin weaponSkin)
    {
        // A null target comes from a destroyed entity. Nothing is attached, and the loaded skin
        // and weapon objects are destroyed instead.
        if (gameObject != null)
        {
            DestroyOldSkin(gameObject.transform);

            if (weaponSkin != null)
            {
                try
                {
                    // Weapon parts are registered on the first MainRenderer found under the new
                    // skin, not on the target object.
                    MainRenderer e = newSkin.GetComponentInChildren<MainRenderer>();
                    var bones = newSkin.GetComponentsInChildren<Transform>();

                    foreach (WeaponSkinPart wpn in weaponSkin.skinData.weapons)
                    {
                        Transform bone = null;
                        foreach (Transform tSearch in bones)
                        {
                            if (tSearch.name == wpn.boneName)
                            {
                                bone = tSearch;
                                break;
                            }
                        }

                        if (bone == null)
                        {
                            // When a bone is missing, every available bone name is listed in the
                            // error, which helps match the part's boneName.
                            System.Text.StringBuilder sb = new System.Text.StringBuilder();
                            foreach (Transform transform in bones)
                            {
                                sb.Append(transform.name + " ");
                            }
                            Debug.LogError("Unable to find bone '" + wpn.boneName + "' for " + gameObject + " skin " + skinName +
                                "\nPosibble bones are:\n" + sb, gameObject);
                            continue;
                        }


                        e.weaponBones.Add(bone);

                        if (wpn.trailPrefab != null)
                        {
                            Transform go = (Transform)GameObject.Instantiate(wpn.trailPrefab, bone.position, bone.rotation);
                            go.localScale = Vector3.one;
                            go.parent = bone;

                            e.weaponTrail = go.GetComponent<WeaponTrail>();
                        }

                        // Unlike the entity path, only the first child renderer is registered.
                        if (wpn.prefab != null)
                        {
                            Transform go2 = (Transform)GameObject.Instantiate(wpn.prefab, bone.position, bone.rotation);
                            go2.localScale = Vector3.one;
                            go2.parent = bone;

                            Renderer rend = go2.gameObject.GetComponentInChildren<Renderer>();

                            if (rend != null)
                            {
                                e.otherImportant.Add(rend);
                                e.shaderConfig.Add(new RendererShaderConfig(rend, rend.sharedMaterial.shader, wpn.dissolveShader));
                            }
                        }

                        if (wpn.attackFX != null)
                        {
                            e.fxForWeapons.Add(wpn.attackFX);
                        }
                    }

                    UnityEngine.Object.Destroy(weaponSkin.gameObject);
                }
                catch (Exception ex)
                {
                    Debug.LogError(weaponSkin.name + " error:\n" + ex);
                }
            }

            // On this path the new skin is parented only after the weapons are set up, and the
            // caller's callback then runs with null arguments.
            newSkin.parent = gameObject.transform;
            newSkin.localPosition = Vector3.zero;
            newSkin.localRotation = Quaternion.Euler(Vector3.zero);

            if (del != null)
                del(null, null, null);
        }
        else
        {
            if (weaponSkin != null)
                UnityEngine.Object.Destroy(weaponSkin.gameObject);

            if (newSkin != null)
                UnityEngine.Object.Destroy(newSkin.gameObject);
        }
    }

    private static void DestroyOldSkin(Transform trans)
    {
        // FindChild looks for a direct child named exactly "Skin". Failing that, all descendants
        // (trans itself included) are scanned for the first name starting with "Skin".
        // DestroyImmediate removes it at once rather than at the end of the frame.
        Transform old = trans.FindChild("Skin");

        if (old == null)
        {
            foreach (Transform child in trans.GetComponentsInChildren<Transform>())
            {
                if (child.name.StartsWith("Skin"))
                {
                    old = child;
                    break;
                }
            }
        }

        if (old == null) return;
        UnityEngine.Object.DestroyImmediate(old.gameObject);
    }
    #endregion

    #region Check Inint Data
    private bool IsInitDataLoaded()
    {
        // True only when the init data manager exists, has finished loading and has heroes, and
        // the data package manager exists.
        return PersistentSingleton<InitDataManager>.instance != null &&
            PersistentSingleton<InitDataManager>.instance.DataLoaded &&
            PersistentSingleton<InitDataManager>.instance.Heroes != null &&
            Singleton<DataPackageManager>.instance != null;
    }
    #endregion
}
