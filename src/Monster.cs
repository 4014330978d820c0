/*
 * Monster entity: a mover tagged as a monster, whose attacks play a random taunt animation and
 * whose skin is chosen by its base name.
 */
using Assets._Controllable.BasicEntity;
using UnityEngine;

public class Monster : Mover
{
    public string baseName;

    public override void Awake()
    {
        base.Awake();

        EntityType = EType.Monster;
    }

    protected override void UseAttack()
    {
        base.UseAttack();

        // About 30% of attacks (Random.value below 0.3) play the TauntFail state and the rest play
        // TauntWin, each held for AttackInterval.
        if (RandomFakeCast())
        {
            animationController.SetState((byte)EntityState.TauntFail, AttackInterval);
        }
        else
        {
            animationController.SetState((byte)EntityState.TauntWin, AttackInterval);
        }
    }

    private bool RandomFakeCast()
    {
        return Random.value < 0.3f;
    }

    public override void Initialize(Assets._Controller.IEntityController controller, EntityInitValues initValues, Assets._Client.Team team, int entityId = 0)
    {
        base.Initialize(controller, initValues, team, entityId);
        EntityType = EType.Monster;
        // The move target is reset to the current position after base initialization.
        MoveTargetPosition = Position;
        SkinManager.SetSkin(this, "SkinMonster", baseName);
    }

    /// <summary>
    /// Loads the monster skin for baseName from the bundle ahead of time, in the same "SkinMonster"
    /// category that Initialize passes to SetSkin.
    /// </summary>
    public void CacheSkinPrefab()
    {
        DataLoader.instance.LoadSkinFromBundle("SkinMonster", null, false, null, this.baseName);
    }
}
