/*
 * Drives a spawned moving unit that hits buildings harder and acts on text commands. Its siege
 * boost, worth 1.5 times Damage, is built after setup and rebuilt whenever Exp changes. It is
 * applied to the unit on each auto-attack release against a building. The Commands setter parses
 * commands that either mark a take-down target with a deadline or fire a barrage.
 */
using System;
using Assets._Controllable;
using Assets._Controllable._EntityPreferences;
using Assets._Controllable.BasicEntity;
using UnityEngine;

public class YarpensDwarf : MovingSpawn
{
	public float TakeDownUntilTime { get; private set; }
	public float KeepDownUntilTime { get; set; }
	public float LastCaptureTime { get; private set; }
	public IEntityControllable TakeDownTarget { get; private set; }

	private EntityBoost siegeBoost;
	private string[] commands;

	public override void PostInitialize()
	{
		base.PostInitialize();

		UpdateSiegeBoost();

		OnAutoAttackRelease += delegate(IAttackerControllable attacker, IEntityControllable target)
		                                {
			                                if (target != null && target.IsBuilding)
			                                {
				                                Controller.HandleEntityBoost(siegeBoost);
			                                }
		                                };
	}

	public override string[] Commands
	{
		get { return commands; }
		set
		{
			base.Commands = value;
			commands = value;

			// Missing elements, a null array or unparsable numbers throw here, and the empty catch
			// ignores them.
			try
			{
				if (commands[0] == "TakeThatDown")
				{
					TakeThatDown(Convert.ToInt32(commands[1]), float.Parse(commands[2]));
				}
				if (commands[0] == "Barrage")
				{
					Barrage();
				}
			}
			catch {}
		}
	}


	public override int Exp
	{
		get { return base.Exp; }
		set
		{
			base.Exp = value;
			UpdateSiegeBoost();
		}
	}

	private void UpdateSiegeBoost()
	{
		// Damage is read only when the boost is made, so the boost must be rebuilt when it may
		// change. For example, Damage 20 gives 30.
		siegeBoost = new EntityBoost(1.5f*Damage, true, BoostType.Attack, 1.0f, (IAttackerControllable)SpawnOwner);
	}

	public void TakeThatDown(int targetId, float captureTime)
	{
		TakeDownTarget = EntityManager.instance.GetEntity(targetId);
		LastCaptureTime = captureTime;
		// The deadline is in absolute game time: captureTime 3 at Time.time 10 gives 13.
		TakeDownUntilTime = Time.time + captureTime;
	}

	public void TakeDown(IEntityControllable target)
	{
		var boost = new EntityBoost(1.0f, false, BoostType.Stunned, 0.5f, (IAttackerControllable)SpawnOwner);
		target.Controller.HandleEntityBoost(boost);

		if (target.EntityType == EType.Hero)
		{
			// Against a hero, the stun boost is flagged positive and also applied to the dwarf
			// itself.
			boost.isPositive = true;
			Controller.HandleEntityBoost(boost);
		}
	}

	public void Barrage()
	{
		State = EntityState.Cast;

		// Get target
		var pos = SpawnOwner.Position + SpawnOwner.Trans.forward*UnityEngine.Random.Range(1f, 4f);
		RotateTowardsNow(pos - Position);

		skill.Activate(pos);
	}
}
