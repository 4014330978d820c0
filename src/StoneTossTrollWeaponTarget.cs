using UnityEngine;

using System.Collections;

public class StoneTossTrollWeaponTarget : MonoBehaviour
{
    #region Fields

    Transform trans;

    Transform childToDestroyAfterDisable;

    Transform weaponBone;

    #endregion Fields

#region Methods

    void Awake()
    {
        trans = transform;
    }

    /// <summary>
    /// Puts a copy of the hero's weapon on this target and hides the real weapon for one second.
    /// </summary>
    public void JoinWeapon(IHeroControllable hero)
    {

        // StartCoroutine fails on an inactive object, so an inactive target does nothing.
        if(!gameObject.activeInHierarchy)
        {
            return;
        }

        MainRenderer mr = hero.LocalEntity.MainRendererComponent;
        weaponBone = mr.weaponBones[0].GetChild(0);
        childToDestroyAfterDisable = Object.Instantiate(weaponBone, weaponBone.position, weaponBone.rotation) as Transform;
        childToDestroyAfterDisable.parent = trans;

        //Pososhta v tozi sluchai e laso da se napravi is setparent no mai Unity e bug i sled eventuiang setparent se shashka. Tova sled rotiorane na character, weapona i targa se otmeshta.Tui kato prosto vzema poziciata i rotaciata na darugia obekt i go prepipva v parenta kato eventuialno se ne ochakavano
        childToDestroyAfterDisable.localPosition = Vector3.zero;
        // The copy is snapped onto the parent with local values so it sits at the target's origin.
        childToDestroyAfterDisable.localRotation = Quaternion.identity;
        childToDestroyAfterDisable.localScale = Vector3.one;
        
        weaponBone.gameObject.SetActive(false);

        StartCoroutine(EnableBoneCoroutine());
    }

    System.Collections.IEnumerator EnableBoneCoroutine()
    {
        yield return new WaitForSeconds(1);

        EnableBone();
    }

    /// <summary>
    /// Disabling stops the coroutine, so the copy is destroyed and the hidden weapon is shown here
    /// instead.
    /// </summary>
    void OnDisable()
    {
        if(childToDestroyAfterDisable != null)
        {
            Destroy(childToDestroyAfterDisable.gameObject);
        }

        EnableBone();
    }

    private void EnableBone()
    {
        if(weaponBone != null)
        {
            weaponBone.gameObject.SetActive(true);
            // Cleared so that the coroutine and OnDisable restore the bone only once.
            weaponBone = null;
        }
    }
#endregion Methods
}
