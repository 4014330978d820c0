/*
 * Uses one Monster component as entity, attacker and mover, resolved once in Initialize before the
 * base controller runs.
 */
using Assets._Controllable.BasicEntity;

using ExitGames.Client.Photon;

using UnityEngine;

using ExitGamesHashtable = ExitGames.Client.Photon.Hashtable;

class MonsterSlaveController : MoverSlaveController
{
	public override IEntityControllable Entity
    {
        get { return Monster; }
    }

	protected override IAttackerControllable Attacker
	{
		get { return Monster; }
	}

	protected override IMoverControllable Mover
	{
		get { return Monster; }
	}

	/// <summary>
	/// Typed as IMoverControllable, which also serves as the attacker and the entity.
	/// </summary>
	protected IMoverControllable Monster { get; set; }

	public override void Initialize()
	{
		Monster = GetEntityComponent<Monster>();
		base.Initialize();
	}
}
