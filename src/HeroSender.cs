/*
 * Networks a hero's state on top of the mover sender. The constructor builds senders for the
 * consumable inventory, the main inventory and the wallet, then injects them into the hero.
 * GetAllProperties builds a full snapshot that includes mana, score, the three slot sets,
 * per-skill levels and activation times, and the kill streak. UpdateModified runs only incremental
 * changes through OnPropertyChanged. ResetReliableModified then clears the score flag, so an
 * unchanged score is not resent. Teleports go out as one-off actions, not as properties.
 */
using System.Collections.Generic;
using Assets.game;
using Assets._Network.Codes;
using Assets._Network.Sender;
using Assets._Network.Sender.BasicEntity;
using Assets._Network.Sender.NewInventory;
using UnityEngine;
using Hashtable = ExitGames.Client.Photon.Hashtable;

public class HeroSender : MoverSender
{
    private readonly Hero hero;

    internal InventorySender _consumableInventorySender;
    internal InventorySender _inventorySender;
    internal WalletSender walletSender;

    /// <summary>
    /// If a cast fails, an error is logged but construction goes on, and that sender is still built
    /// with the null value.
    /// </summary>
    public HeroSender(Hero entity)
        : base(entity)
    {
        hero = entity;

        var tryConsumableInventory = entity.ConsumableInventory as Assets._Inventory.New.ConsumableInventory;
        if (tryConsumableInventory == null)
        {
            Debug.LogError("ConsumableInventory is null");
        }

        _consumableInventorySender = new InventorySender(tryConsumableInventory,
                                                         this);

        var tryInventory = entity.Inventory as Assets._Inventory.New.Inventory;
        if (tryInventory == null)
        {
            Debug.LogError("Inventory is null");
        }
        _inventorySender = new InventorySender(tryInventory,
                                               this);

        var tryWallet = entity.Wallet as Assets._Inventory.New.Wallet;
        if (tryWallet == null)
        {
            Debug.LogError("Wallet is null");
        }

        walletSender = new WalletSender(tryWallet);

        // Assumes that the entity that this sender is sending for does not yet have its inventory senders initialized
        hero.InjectInventorySenders(_consumableInventorySender, _inventorySender, walletSender);

    }

    /// <summary>
    /// The full snapshot is built from the current values rather than the modified sets. The three
    /// slot sets come from each sender's GetAllSlots.
    /// </summary>
    public override void GetAllProperties(Hashtable toSendHashtable)
    {
        base.GetAllProperties(toSendHashtable);

        toSendHashtable[EntityProperty.ManaLost] = hero.LostMana;
        toSendHashtable[EntityProperty.Score] = hero.Score;
        toSendHashtable[EntityProperty.Inventory] = _inventorySender.GetAllSlots();
        toSendHashtable[EntityProperty.ConsumableInventory] = _consumableInventorySender.GetAllSlots();
        toSendHashtable[EntityProperty.Wallet] = walletSender.GetAllSlots();

        toSendHashtable[EntityProperty.Skill] = GetLevelsOfAllSkills();
        toSendHashtable[EntityProperty.SkillActivationTime] = GetActivationTimesOfAllSkills();
        toSendHashtable[EntityProperty.KillsInRow] = hero.KillsInRow;
    }

    /// <param name="time">Time it takes to teleport [s]</param>
    public void OnStartTeleport(Vector3 pos,
                                float time = 5)
    {
        // A teleport is sent through SendAction as a single event with a target position and a
        // duration, not as a lasting property. The duration defaults to 5 seconds.
        var teleportAction = new Hashtable();
        teleportAction[ActionProperty.ActionType] = EntityAction.Teleport;
        teleportAction[ActionProperty.Position] = pos;
        teleportAction[ActionProperty.Time] = time;
        SendAction(teleportAction);
    }

    public void OnSetSkillLvl()
    {
        OnPropertyChanged(EntityProperty.Skill,
                          GetLevelsOfAllSkills());
    }

    public void OnSetSkillActivationTime(Skill skill)
    {
        // The id becomes a byte dictionary key below, so skills with a negative id are never sent.
        if (skill.MyId < 0)
        {
            return;
        }

        Dictionary<byte, object> skillsToSend;
        // This reuses the dictionary already pending in modifiedReliable, so several activation
        // changes before the next send add up. For example, if skill 0 changes and then skill 2
        // changes, one entry {0: t0, 2: t2} goes out, not just the last one.
        if (modifiedReliable.ContainsKey(EntityProperty.SkillActivationTime))
        {
            skillsToSend = modifiedReliable[EntityProperty.SkillActivationTime] as Dictionary<byte, object>;
        }
        else
        {
            skillsToSend = new Dictionary<byte, object>();
        }

        skillsToSend[(byte)skill.MyId] = skill.ActivationTime;
        OnPropertyChanged(EntityProperty.SkillActivationTime,
                          skillsToSend,
                          true);
    }

    private Dictionary<byte, object> GetLevelsOfAllSkills()
    {
        var skillsLvl = new Dictionary<byte, object>();
        // Keys run from 0 to GetSkillCount() - 1, so they match the indices that GetSkill takes.
        for (byte i = 0; i < hero.GetSkillCount(); i++)
        {
            // Each level is narrowed to a byte before it is sent.
            skillsLvl[i] = (byte)hero.GetSkill(i).Level;
        }

        return skillsLvl;
    }

    private Dictionary<byte, object> GetActivationTimesOfAllSkills()
    {
        var skillsActivationTime = new Dictionary<byte, object>();
        for (byte i = 0; i < hero.GetSkillCount(); i++)
        {
            skillsActivationTime[i] = hero.GetSkill(i).ActivationTime;
        }

        return skillsActivationTime;
    }

    /// <summary>
    /// Score is queued only while its modified flag is set. Each slot sender is queued only while
    /// its modified collection is not empty.
    /// </summary>
    protected override void UpdateModified()
    {
        base.UpdateModified();

        if (hero.Score.modified)
        {
            OnPropertyChanged(EntityProperty.Score,
                              hero.Score);
        }

        if (_inventorySender.modified.Count != 0)
        {
            OnPropertyChanged(EntityProperty.Inventory,
                              _inventorySender.modified);
        }

        if (_consumableInventorySender.modified.Count != 0)
        {
            OnPropertyChanged(EntityProperty.ConsumableInventory,
                              _consumableInventorySender.modified);
        }

        if (walletSender.modified.Count != 0)
        {
            OnPropertyChanged(EntityProperty.Wallet,
                              walletSender.modified);
        }

        // While players are locked, the entity state is queued again on every call, not only when
        // it changes.
        if (GameManager.instance.ArePlayersLocked)
        {
            OnPropertyChanged(EntityProperty.State,
                              entity.State,
                              false);
        }
    }

    protected override void ResetReliableModified()
    {
        base.ResetReliableModified();

        // This clears the flag that Score's Add methods set. Without it, the score would be queued
        // again on every UpdateModified call.
        hero.Score.modified = false;
    }
}
