/*
 * Abstract spawner hook that configures each new entity and provides its init values.
 */
using Assets._Controllable.BasicEntity;
using UnityEngine;

public abstract class SpawnerEntitySetup : MonoBehaviour
{
    public abstract void Setup (Entity newEntity);
    public abstract EntityInitValues InitValues { get;}
}
