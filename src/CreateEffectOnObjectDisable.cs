/*
 * Spawns the assigned effect at this object's position when it is disabled, unless application
 * quit has already cleared the effect.
 */
using UnityEngine;


public class CreateEffectOnObjectDisable : MonoBehaviour
{

    public Transform effect;

    void OnDisable()
    {
        if (effect)
        {
            EffectManager.CreateFxEffect(effect, Singleton<EffectManager>.instance.trans, transform.position, Quaternion.identity);
        }
    }

    void OnApplicationQuit()
    {
        effect = null;
    }
}
