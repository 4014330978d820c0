/*
 * Picks one prefab/setup pair at random from prefabAndSetup each time a spawn runs, then lets the
 * base Spawner carry out the spawn. The overridden Prefab and EntitySetup return the picked pair,
 * so the base prefab and entitySetup fields only trigger a warning in Awake.
 */
using System;
using System.Collections;
using System.Linq;
using Assets._Controllable.BasicEntity;
using UnityMock;
using Random = UnityEngine.Random;

/// <summary>
/// Spawns random monsters from the pool.
/// </summary>
public class RandomSpawner : Spawner
{

    public PrefAndSetup[] prefabAndSetup;

    //Alias to prefabDAndSetup[index].prefab;
    public override Entity Prefab {
        // Reads the pair chosen by the latest Spawn; before the first spawn no pair is selected.
        get { return selectedPrefAndSetup.prefab; }
    }

    //Alias to prefabDAndSetup[index].entitySetup;
    [Obsolete("No longer used.  ?")]
    public override SpawnerEntitySetup EntitySetup {
        get { return selectedPrefAndSetup.entitySetup; }
    }

    private PrefAndSetup selectedPrefAndSetup;
    private System.Random random = new System.Random();

    private void Awake()
    {
        if (prefab != null || entitySetup != null)
        {
            Debug.LogWarning("[Random Spawner] Prefab or EntitySetup is not empty.\n " +
                            "They are not used, it's legacy issue.", this);
        }
    }

   //Spawn handles selection of a prefab.
    protected override IEnumerator Spawn()
    {
        // The pick has to come before base.Spawn so that Prefab returns this round's choice.
        SelectPrefAndSetup();
        yield return base.Spawn();
    }
	void SelectPrefAndSetup()
	{
	    // Next(n) returns 0 to n-1 with equal chance, e.g. three pairs give index 0, 1 or 2.
	    int index = random.Next(prefabAndSetup.Count());
	    selectedPrefAndSetup = prefabAndSetup[index];
	}

    [Serializable]
    public class PrefAndSetup
    {
         public Entity prefab;
         public SpawnerEntitySetup entitySetup;
    }
}
