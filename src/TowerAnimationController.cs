/*
 * Turns the tower model to face its parent Tower's attack target and fires the "Fire" animator
 * bool once per attack interval. The yaw eases toward the wanted angle along the shorter way
 * round. Any exception inside Update is caught and logged.
 */
using System.Collections;
using UnityEngine;

public class TowerAnimationController : GeneratedAnimationController
{
	Transform trans;

	Assets._Controllable.Tower.Tower tower;

	private float wantedRotY;
	private float lastAttackTime;

	public override void Awake()
	{
		base.Awake();
		trans = transform;
		wantedRotY = trans.rotation.eulerAngles.y;
	}

	protected override void Start()
	{
        base.Start();
		tower = transform.parent.GetComponent<Assets._Controllable.Tower.Tower>();
	}

	protected override void Update()
	{
		try
		{
			base.Update();

			if (tower.AttackTarget != null)
			{
				Quaternion rot = trans.rotation;
				// LookAt is used only to read the wanted yaw. The old rotation is restored
				// afterwards, so the actual turn stays smoothed.
				trans.LookAt(tower.AttackTarget.Position);

				wantedRotY = trans.rotation.eulerAngles.y;

				trans.rotation = rot;
			}

			if (wantedRotY != trans.rotation.eulerAngles.y)
			{
				float diff = wantedRotY-trans.rotation.eulerAngles.y;
				// This wraps the difference into the -180..180 range. For example, wanted 10 and
				// current 350 give -340, which becomes 20.
				if (diff > 180)
				{
					diff = -(360.0f-diff);
				}
				else if (diff < -180)
				{
					diff = 360.0f + diff;
				}

				// Each frame covers deltaTime*4 of the remaining angle, about 6.7% at 60 fps.
				diff *= Time.deltaTime*4.0f;

				trans.rotation =
					Quaternion.Euler(
						new Vector3(
							trans.rotation.eulerAngles.x,
							trans.rotation.eulerAngles.y + diff,
							trans.rotation.eulerAngles.z
						)
					);
			}

			// The interval is measured from lastAttackTime, which UseAttackCoroutine sets when an
			// attack starts.
			if (tower.State == Assets._Controllable.BasicEntity.EntityState.Attack &&
				lastAttackTime+tower.AttackInterval < Time.time && 
				!tower.IsStunned &&
				tower.AttackTarget != null &&
				tower.AttackTarget.State != Assets._Controllable.BasicEntity.EntityState.Dead)
			{
				UseAttack();
			}
		}
		catch 
		{ 
			if (tower.AttackTarget != null)
			{
				Debug.LogError ("TowerAI Error: " + tower.AttackTarget.EntityName + " has been probably destroyed");
			}
		}
	}

	void UseAttack()
	{
		StartCoroutine(UseAttackCoroutine());
	}

	IEnumerator UseAttackCoroutine()
	{
		lastAttackTime = Time.time;

		if (tower.State != Assets._Controllable.BasicEntity.EntityState.Attack ||
			tower.AttackTarget == null)
		{
			yield break;
		}

		animator.SetBool("Fire", true);
		// "Fire" stays true for 0.1 seconds, as a pulse.
		yield return new WaitForSeconds(0.1f);
		animator.SetBool("Fire", false);
	}

}
