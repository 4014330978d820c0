/*
 * Shows a range ring on an Attacker only to the input player's team, and only while an allied hero
 * is inside the attack range. Start destroys the ring for other teams, for a missing input player,
 * or on any exception. Otherwise it waits until the attacker is initialized, sizes the ring from
 * its range, and starts a loop that checks for nearby heroes every 0.2 seconds.
 */
using System;
using System.Collections;
using System.Linq;
using Assets._Controllable.BasicEntity;
using Assets._Manager;
using UnityEngine;

/// <summary>
/// Ring above tower to indicate the operation range
/// </summary>
[RequireComponent(typeof(Attacker))]
class OperateRangeViewerShadered : MonoBehaviour
{
    public Transform objectToEnable;
    public bool activeAtStart = false;
    Attacker tower;
    IEnumerator Start()
    {
        tower = GetComponent<Attacker>();
        try {
            // The check uses InputPlayer, while the warning prints LocalHero's team.
            if (PlayerManager.instance.InputPlayer == null || PlayerManager.instance.InputPlayer.Team != tower.EntityTeam) {
                Debug.LogWarning("Destroing ring, local player: "
                    + (PlayerManager.instance.LocalHero != null ? PlayerManager.instance.LocalHero.EntityTeam.ToString() : "null"), this);
                enabled = false;
                Destroy(objectToEnable.gameObject);
                yield break;
            }
        }
        catch (Exception e) {
            Debug.LogError(e.ToString());
            enabled = false;
            Destroy(objectToEnable.gameObject);
            yield break;
        }
        while (!tower.Inited) {
            yield return null;
        }
        // The loop first waits 0.2 s before checking, so activeAtStart sets the ring's state for
        // that first interval.
        StartCoroutine(MyCustomUpdate());
        objectToEnable.gameObject.SetActive(activeAtStart);
        // The ring is scaled to a diameter; for example, AttackRange 5 and Radius 1 give 12 on x
        // and y, with z left at 0.
        float fullRange = (tower.AttackRange + tower.Radius) * 2;
        objectToEnable.transform.localScale = new Vector3(fullRange, fullRange);
    }
    protected virtual IEnumerator MyCustomUpdate()
    {
        while (true) {
            yield return new WaitForSeconds(0.2f);
            var isAllyHeroNearby = IsAllyHeroNearby();
            // XOR is true only when the wanted state differs from the current one, so SetActive
            // runs only on a change.
            if (isAllyHeroNearby ^ objectToEnable.gameObject.activeSelf) {
                objectToEnable.gameObject.SetActive(isAllyHeroNearby);
            }
        }
    }

    private bool IsAllyHeroNearby()
    {
        var alliedHeroes = EntityManager.instance.GetEntitiesOfType(tower.EntityTeam,
            EType.Hero);
        // Any stops at the first allied hero found in range.
        var heroesInRange = alliedHeroes.Where(h => tower.HasInAttackRange(h));
        return heroesInRange.Any();
    }
}
