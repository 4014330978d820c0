/*
 * Hero contract built on the attacker and mover contracts. It groups mana and ability power,
 * silence, skill points, two inventories, score and kill streaks, a wallet, teleporting, a hit
 * list and kill-state checks, a queued skill or item, and profile preferences. Properties with
 * setters are Stance, LostMana, Score, KillsInRow, SkillInQueue, ItemInQueue, ThiefMode,
 * IsInOwnerMode and SlashScreenCount; the rest are read-only.
 */
using System.Collections.Generic;
using Assets._Controllable.BasicEntity;
using Assets._Controllable._EntityPreferences;
using Assets._Inventory;
using Assets._Inventory.New;
using Assets._Network.Codes;
using Assets._Skins;
using Assets._Client;
using UnityEngine;

public interface IHeroControllable : IAttackerControllable, IMoverControllable
{
    /// <summary>
    /// skillParams defaults to null, so callers may omit it.
    /// </summary>
    void UseItem(Assets._Inventory.New.Item item, int slotIndex, Assets._Controller.Dispatcher.SkillParams skillParams = null);
    void SetSkillLvl(int skillId, int level);

    #region stance

    int Stance { get; set; }

    #endregion

    #region mana

    float Mana { get; }
    float MaxMana { get; }
    float LostMana { get; set; }
    float ManaRegen { get;  }
    float AbilityPower { get; }
    float AbilityPowerBase { get; }
    /// <summary>
    /// Exposed as a mutable List, so any holder of the reference can add or remove boosts.
    /// </summary>
    List<EntityBoost> AbilityPowerBoosts { get; }
    #endregion
    #region silence

    bool IsNegativeSilenced { get; }

    #endregion

    #region skills

    int GetSkillCount();
    int AviableSkillPoints { get; }
    
    #endregion

    #region inventory

    IInventory<ISlot<IBaseItem>> ConsumableInventory { get; }
    IInventory<ISlot<IBaseItem>> Inventory { get; }
    
    #endregion

    #region score

    [System.Obsolete("Use Score property")]
    Score GetScore();   
    Score Score { get; set; }

    int KillsInRow { get; set; }
    int KillsInShortTime { get; }
    #endregion


    #region wallet

    IWallet Wallet { get; }

    #endregion

    #region skill behaviour

    HeroStyle Style { get; }
    float TeleportCastTime { get; }
    float TeleportTimeLeft { get; }
    bool CanTeleport { get; }

    bool CanContinueTeleport { get; }

    /// <summary>
    /// The time argument defaults to 5 when the caller omits it.
    /// </summary>
    void StartTeleport(Vector3 pos, float time = 5);
    #endregion

    #region death hit list

    /// <summary>
    /// Both this method and CheckKillState take the same victim and attacker pair and return a
    /// KillState.
    /// </summary>
    KillState UpdateEntityDeath(IEntityControllable victim, IAttackerControllable attacker);
    KillState CheckKillState(IEntityControllable victim, IAttackerControllable attacker);
    /// <summary>
    /// Returned as a mutable List, so changes made through it affect whatever list the
    /// implementation holds.
    /// </summary>
    List<HitInfo> HitList { get; }

    bool HasAttackerOnHitList(IAttackerControllable attacker);
    #endregion

    Skill SkillInQueue { get; set; }
    IBaseItem ItemInQueue { get; set; }

    EnergyType SkillEnergyType { get; }
    HeroFightStyle FightStyle { get; }

    void PickUpDrop(Drop drop);

    string CharacterName { get; }
    bool IsControlledByLocalInput { get; }

    bool ThiefMode { get; set; }

    bool IsInOwnerMode { get; set; }

    float TimeLeftToRespawn { get; }

    HeroItemPreferences HeroItemPreferences { get; }
    HeroParams HeroProfileParams { get; }

    bool NotUsingUltimateSkill { get; }

    bool CanSkillBeUpgraded(int skillId);

    int SlashScreenCount { get; set; }
}
