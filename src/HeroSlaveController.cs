/*
 * Copies hero state that arrives in Photon hashtables onto a Hero component. UpdateProperties
 * first lets the base class consume the shared keys. It then applies each hero key present: mana,
 * respawn interval, score, inventories, wallet, stance, skill levels and activation times, queued
 * skill and item, kill streak, collected drops and slash count. Keys that are absent leave the
 * hero's values unchanged. PlayAction handles teleport and item-use actions before deferring to
 * the base. HandleHit adds a local-player hit effect on top of the base hit handling.
 */
using ExitGames.Client.Photon;
using System.Collections.Generic;
using System.Linq;
using Assets._Inventory.New;
using Hashtable = ExitGames.Client.Photon.Hashtable;
using UnityEngine;
using Assets._Controllable.BasicEntity;
using Assets._Manager;
using System;
using Assets._Debug;
using Assets._Controller;
using Assets._Common;


using System.Collections;

using Assets._Controllable._EntityPreferences;


using Assets._Controllable;


internal class HeroSlaveController : MoverSlaveController
{
    public override event OnHandleKill onHandleKill;

    protected IHeroControllable Hero { get; set; }

    public override IEntityControllable Entity { get { return Hero; } }
    protected override IAttackerControllable Attacker { get { return Hero; } }
    protected override IMoverControllable Mover { get { return Hero; } }

    public override void Initialize()
    {
        // Repeat calls return early, and Hero is assigned before base.Initialize runs.
        if (isInitialized) return;
        Hero = GetEntityComponent<Hero>();
        // The respawn interval starts from the current respawn settings until a ReSpawnTime key
        // replaces it.
        Hero.RespawnInterval = RespawnSettings.currentInstance.startRespawnInterval;

        base.Initialize();
    }

    protected override Hashtable UpdateProperties(Hashtable hashtable, bool overdue)
    {
        hashtable = base.UpdateProperties(hashtable, overdue);

        // The synced value is mana lost, not mana remaining.
        if (hashtable.ContainsKey(HeroKeys.MANA)) Hero.LostMana = (float)hashtable[HeroKeys.MANA];
        if (hashtable.ContainsKey(RPC.ReSpawnTime)) Hero.RespawnInterval = (float)hashtable[RPC.ReSpawnTime];

        // The score is applied, and the change event fired, only while the score debug option is
        // on. Otherwise an incoming score is ignored.
        if (hashtable.ContainsKey(RPC.Score) && DebugManager.options[DebugOption.score])
        {
            Hero.Score = (Score)hashtable[RPC.Score];

            Singleton<EntityManager>.instance.FireScoreChange(Hero);
        }

        if (hashtable.ContainsKey(RPC.Items)) Hero.Inventory.UpdateProperties((Hashtable)hashtable[RPC.Items]);
        if (hashtable.ContainsKey(RPC.HealingPotion)) Hero.ConsumableInventory.UpdateProperties((Hashtable)hashtable[RPC.HealingPotion]);
        if (hashtable.ContainsKey(RPC.Wallet)) Hero.Wallet.UpdateProperties((Hashtable)hashtable[RPC.Wallet]);
        if (hashtable.ContainsKey(RPC.Stance))
        {
            var s = (int)hashtable[RPC.Stance];
            Hero.Stance = s;
        }

        if (hashtable.ContainsKey(HeroKeys.SkillsLvl))
        {
            // Keys are skill ids and values are boxed bytes. A value of any other boxed type makes
            // the unboxing cast throw.
            var skillLevels = (Dictionary<byte, object>)hashtable[HeroKeys.SkillsLvl];
            foreach (var dic in skillLevels)
            {
                Hero.SetSkillLvl(dic.Key, (byte)dic.Value);
            }
        }
        if (hashtable.ContainsKey(HeroKeys.SkillsActivationTime))
        {
            var activationTimes = (Dictionary<byte, object>)hashtable[HeroKeys.SkillsActivationTime];
            foreach (var dic in activationTimes)
            {
                Hero.GetSkill(dic.Key).ActivationTime = (float)dic.Value;
            }
        }
        if (hashtable.ContainsKey(HeroKeys.SkillInQueue))
        {
            var skillId = (int)hashtable[HeroKeys.SkillInQueue];
            // -1 signals that no skill is queued.
            if (skillId != -1)
            {
                Hero.SkillInQueue = Hero.GetSkill(skillId);
            }
            else
            {
                Hero.SkillInQueue = null;
            }
        }
        if (hashtable.ContainsKey(HeroKeys.ItemInQueue))
        {
            var itemId = (string)hashtable[HeroKeys.ItemInQueue];
            // An empty id or a missing consumable inventory clears the queued item. An id with no
            // matching slot clears it too.
            if (!itemId.IsEmptyOrNull() && Hero.ConsumableInventory != null)
            {
                var slot = Hero.ConsumableInventory.GetSlotByItemId(new Id(itemId));
                Hero.ItemInQueue = slot != null ? slot.Item : null;
            }
            else
            {
                Hero.ItemInQueue = null;
            }
        }
        if (hashtable.ContainsKey(HeroKeys.KillsInRow)) Hero.KillsInRow = (int)hashtable[HeroKeys.KillsInRow];
        if (hashtable.ContainsKey(RPC.Drop))
        {
            // The value is the unique id of a drop entity, which is deactivated locally.
            int uniqueId = (int)hashtable[RPC.Drop];
            var drop = Singleton<EntityManager>.instance.GetEntity(uniqueId) as Drop;
            if (drop != null)
            {
                drop.Active = false;
            }
            else
            {
                Debug.Log("[DropSync] Drop does not exist on this client.");
            }
        }

        if (hashtable.ContainsKey(HeroKeys.SlashScreenCount))
        {
            Hero.SlashScreenCount = (int)hashtable[HeroKeys.SlashScreenCount];
        }
        return hashtable;
    }

    protected override Hashtable PlayAction(Hashtable hashtable)
    {
        if (hashtable.Contains(EntityKeys.Action))
        {

            // Action 1 is a teleport to the sent position and rotation angle. Action 2 uses the
            // item in the sent consumable slot.
            if ((byte)hashtable[EntityKeys.Action] == 1)
            {
                Hero.StartTeleport((Vector3)hashtable[RPC.Position], (float)hashtable[RPC.RotationAngle]);
            }
            else if((byte)hashtable[EntityKeys.Action] == 2)
            {
                var skillData = GetSkillData(hashtable);
                var skillSlotName = (string)hashtable[EntityKeys.SkillSlotName];
                var itemSlotId = (int)hashtable[RPC.SelectedItemId];
                var item = Hero.ConsumableInventory.GetSlot(itemSlotId).Item as Item;
                // With no item in that slot, UseItem is skipped but the base action still runs.
                if(item == null)
                {
                    DebugManager.LogError("EntityAction.UseItem, Item == NULL", this, this.gameObject);
                    return base.PlayAction(hashtable);
                }
                Hero.UseItem(item, itemSlotId, skillData);
            }
        }
       
        return base.PlayAction(hashtable);
    }

    public override void HandleHit(float dmg, IAttackerControllable attacker, Skill skill, bool forceDmg = false)
    {
        // The bullet's after-hit effect plays only when a skill caused the hit and the living hero
        // hit is the local player's hero.
        if(Entity.IsAlive && skill != null && PlayerManager.instance.LocalHero != null &&  PlayerManager.instance.LocalHero.Id == Hero.Id)
        {
            var bullet = skill.Bullet;
            if(bullet!= null)
            {
                bullet.StartAfterHitLocalHeroEffect(Hero.Position);
            }
        }
        // The caller's forceDmg is not forwarded; the base always receives false.
        base.HandleHit(dmg, attacker, skill, false);
    }

    public override void HandleEntityDeath(IEntityControllable victim, IAttackerControllable attacker, IEnumerable<HitInfo> assisters)
    {
        if (Hero.IsControlledByLocalInput)
        {

        }
    }
}
