/*
 * On Start, climbs to the root of its hierarchy and stores the remaining lifetime of that root's
 * AttackingSpawn.
 */
using UnityEngine;
using Assets.game;

public class ThornsAnimController : MonoBehaviour
{
	float lifeTime = 0f;
	void Start()
	{
		
		var searcher1 = transform.parent;
		while (searcher1.parent != null)
		{
			searcher1 = searcher1.parent;
		}
		var atk = searcher1.GetComponent<AttackingSpawn>();
		lifeTime = atk.LifeTimeLeft;	
	}
}
