/*
 * Range indicator shown while an attacking entity is selected. Init clones the three circle
 * prefabs as children. Roughly once a second, Update destroys the whole object if the selection no
 * longer matches the attacker. Otherwise it shows exactly one circle: targeting when the
 * attacker's target is the local hero, in range when the local hero is within AttackRange, and out
 * of range in any other case.
 */
using Assets._Controllable.BasicEntity;
using Assets._Manager;
using UnityEngine;

public class RangeViewer : MonoBehaviour
{
    public Transform outOfRangeCircle;

    public Transform inRangeCircle;

    public Transform isTargettingCircle;

    private IAttackerControllable attacker;

    private float lastUpdate;

    // Use this for initialization
    public void Init(IAttackerControllable attacker)
    {
        this.attacker = attacker;
        // Before Init these fields hold prefabs, and afterwards they hold the clones, so Init must
        // run only once.
        outOfRangeCircle = (Transform)Instantiate(outOfRangeCircle, transform.position, Quaternion.identity);
        outOfRangeCircle.parent = transform;
        inRangeCircle = (Transform)Instantiate(inRangeCircle, transform.position, Quaternion.identity);
        inRangeCircle.parent = transform;
        isTargettingCircle = (Transform)Instantiate(isTargettingCircle, transform.position, Quaternion.identity);
        isTargettingCircle.parent = transform;
    }
	
	// Update is called once per frame
	private void Update () {
        // lastUpdate starts at 0, so the first check happens once game time passes 1 s.
        if (lastUpdate + 1 < Time.time)
        {
            if (SelectionManager.instance.SelectedEntity == null || SelectionManager.instance.SelectedEntity.Id != attacker.Id)
            {
                Destroy(gameObject);
                return;
            }
            // Hiding everything first guarantees only the circle chosen below stays visible.
            HideAll();
            // Squared distances avoid a square root: a range of 5 compares against 25.
            if (attacker.AttackTarget != null && attacker.AttackTarget.Id == PlayerManager.instance.LocalHero.Id)
                isTargettingCircle.gameObject.SetActive(true);
            else if ((PlayerManager.instance.LocalHero.Position - attacker.Position).sqrMagnitude
                < attacker.AttackRange*attacker.AttackRange)
                inRangeCircle.gameObject.SetActive(true);
            else
                outOfRangeCircle.gameObject.SetActive(true);
            lastUpdate = Time.time;
        }
	    
	}

    private void HideAll()
    {
        outOfRangeCircle.gameObject.SetActive(false);
        inRangeCircle.gameObject.SetActive(false);
        isTargettingCircle.gameObject.SetActive(false);
    }
}
