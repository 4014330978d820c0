/*
 * Keeps one floating bar item per entity, keyed by entity Id in EntityItems, and keeps them in
 * step with entity state. OnUnitVisiblityChange creates an item the first time an entity is
 * reported. It picks a prefab by entity type and by whether the entity is an enemy of the local
 * hero's team, parents the item under this object, and on later reports only shows or hides it.
 * Update throttles UpdateHUDItems, which copies health and, for heroes, mana and level into every
 * cached item. The hit and heal callbacks registered in Awake show floating numbers on the
 * matching item.
 */
using UnityEngine;
using System.Collections;
using System.Linq;
using System;
using Assets;
using Assets._Client;
using Assets._Controllable;
using Assets._Controllable.BasicEntity;
using Assets._Manager;
using _GUI._Daikon.Item;

namespace _GUI._Daikon.HUD {
    public class HUDUnits : HUDElement {

        /// <summary>
        /// Static handle set in Awake and cleared in OnDestroy.
        /// </summary>
        public static HUDUnits instance = null;

        /// <summary>
        /// Prefabs cloned in OnUnitVisiblityChange: heroes get the hero prefab, towers, commanders
        /// and allied conquest points get their own, and other eligible units get the generic one.
        /// </summary>
        public HeroHUDItem heroItemPrefab;
        public EntityHUDItem towerItemPrefab;
        public EntityHUDItem plagueDoctorItemPrefab;
        public EntityHUDItem entityItemPrefab;
        public EntityHUDItem conquestPointItemPrefab;

        protected GameObject bloodStain;

        protected string bloodPrefabName = "BloodStain";
        /// <summary>
        /// Maps entity Id to its EntityHUDItem. Nothing in this class removes entries, so its count
        /// also sets each new item's z offset.
        /// </summary>
        public Hashtable EntityItems = new Hashtable();

        /// <summary>
        /// Time.time of the last full refresh, used by Update to throttle it.
        /// </summary>
        private float lastItemsUpdateTime;

        /// <summary>
        /// Registers the singleton and subscribes the hit and heal handlers, so
        /// EntityManager.instance must exist before this Awake runs.
        /// </summary>
        protected override void Awake() {
            instance = this;
            EntityManager.instance.NotifyAboutHitCallback += OnHealthHitChange;
            EntityManager.instance.NotifyAboutHealCallback += OnHealthHealChange;
        }

        void OnDestroy() {
            instance = null;
        }

        private void Update() {
            // Refreshes only when more than 0.015 s have passed since the last refresh; at 60 fps
            // (about 0.0167 s per frame) this still runs almost every frame.
            if(lastItemsUpdateTime + 0.015f < Time.time) {
                lastItemsUpdateTime = Time.time;
                UpdateHUDItems();
            }
        }

        /// <summary>
        /// Walks every cached item in Hashtable order and refreshes each one.
        /// </summary>
        public void UpdateHUDItems() {
            IDictionaryEnumerator it = EntityItems.GetEnumerator();
            while (it.MoveNext()) {
                EntityHUDItem item = (EntityHUDItem)it.Value;
                UpdateHUDItem(item);
            }
        }

        private void UpdateHUDItem(EntityHUDItem item) {
            // Skips empty entries and items whose entity is gone or not yet initialised.
            if (item == null || item.Entity == null || !item.Entity.Inited) {
                return;
            }
            Entity entity = item.Entity;

            // Health as Life over MaxLife; full health gives 1, which IsHidenBarOverEntity uses to
            // hide the bars of undamaged minor units.
            float entityHealthProgress = entity.Life / entity.MaxLife;

            // SetActive is called only when the state actually differs, not on every refresh.
            if (IsHidenBarOverEntity(entity, entityHealthProgress)) {
                if (item.gameObject.activeSelf)
                    item.gameObject.SetActive(false);
            } else if (!item.gameObject.activeSelf) {
                item.gameObject.SetActive(true);
            }

            // Hidden bars are not updated, so they catch up on the first refresh after they
            // reappear.
            if (!item.gameObject.activeSelf) {
                return;
            }

            if (item.MaxHP != entity.MaxLife)
                item.MaxHP = entity.MaxLife;

            if (item.HP != entityHealthProgress) {
                item.HP = entityHealthProgress;
            }

            if (entity.EntityType == EType.Hero) {

                // Mana and level are refreshed for visible heroes and always for the local hero,
                // even when it is reported invisible.
                if (entity.IsVisible || (!entity.IsVisible && PlayerManager.instance.LocalHero != null && PlayerManager.instance.LocalHero.LocalEntity.Id == entity.Id)) {
                    // These casts rely on every hero entity having a HeroHUDItem, which
                    // OnUnitVisiblityChange ensures by using heroItemPrefab for EType.Hero in both
                    // branches.
                    HeroHUDItem heroItem = (HeroHUDItem)item;
                    Hero entityHero = (Hero)entity;

                    float mpProgress = entityHero.Mana / entityHero.MaxMana;

                    if (heroItem.MP != mpProgress)
                        heroItem.MP = mpProgress;

                    string level = entity.Lvl.ToString();
                    if (heroItem.Level != level)
                        heroItem.Level = level;
                }
            }
        }

        /// <summary>
        /// A bar is hidden when the entity is dead, when its main renderer is off screen, when it
        /// is a minor unit (not a hero, tower, commander or conquest point) at full health, when it
        /// is untargetable and not a conquest point, or when it is a stunned untargetable Golem
        /// hero. For example, a minion with Life equal to MaxLife gets no bar until it is hit.
        /// </summary>
        private bool IsHidenBarOverEntity(Entity entity, float hpProgress) {
            return (entity.State == EntityState.Dead)
               || (entity.MainRenderer != null && !entity.MainRenderer.isVisible)
               || ((entity.EntityType != EType.Hero) &&
                   (entity.EntityType != EType.Tower) &&
                   (entity.EntityType != EType.Commander) &&
                   (entity.EntityType != EType.ConquestPoint) &&
                   (hpProgress == 1))
               || ((!entity.IsTargetable && (entity.EntityType != EType.ConquestPoint))
               || HiddenGolemCheck(entity));
        }

        private bool HiddenGolemCheck(Entity e) {
            if (e.EntityType == EType.Hero) {
                Hero hero = (Hero)e;
                // The skin match is a case-sensitive substring test.
                if (hero.InitValues.skinName.Contains("Golem") && hero.IsStunned && !hero.IsTargetable) {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Shows a floating damage number on the victim's bar in three cases: received-damage
        /// display is on, the local hero dealt the hit, or a spawn owned by the local hero dealt
        /// it. Zero damage and uninitialised participants are ignored.
        /// </summary>
        public void OnHealthHitChange(IEntityControllable victim, IAttackerControllable attacker, float damage) {
            if (PlayerManager.instance == null || PlayerManager.instance.LocalHero == null)
                return;

            if (victim == null || !victim.Inited || attacker == null || !attacker.Inited || damage == 0)
                return;

            if (HUDManager.HUDShowRecievedDamage || (attacker.Id == PlayerManager.instance.LocalHero.Id) || (attacker.EntityType == EType.Spawn && attacker.Cast<ISpawnControllable>().SpawnOwner != null && attacker.Cast<ISpawnControllable>().SpawnOwner.Id == PlayerManager.instance.LocalHero.Id)) {
                // Convert.ToInt32 rounds to the nearest integer and sends halves to the even one,
                // so 12.5 damage shows as 12.
                ShowEntityHealth(victim.LocalEntity, Convert.ToInt32(damage));
            }
        }

        /// <summary>
        /// Heals are shown only on the local hero's own bar, whoever the supporter is.
        /// </summary>
        public void OnHealthHealChange(IEntityControllable victim, IAttackerControllable supporter, float heal) {
            if (PlayerManager.instance == null || PlayerManager.instance.LocalHero == null)
                return;

            if (victim == null || !victim.Inited || heal == 0)
                return;

            if (victim.Id == PlayerManager.instance.LocalHero.Id) {
                // Negated so the label receives a negative value for healing; a heal of 30 becomes
                // -30.
                ShowEntityHealth(victim.LocalEntity, Convert.ToInt32(-heal));
            }
        }

        /// <summary>
        /// Does nothing when the entity has no cached item yet.
        /// </summary>
        public void ShowEntityHealth(Entity entity, int damage){
            if(EntityItems.ContainsKey(entity.Id)){
                EntityHUDItem item = (EntityHUDItem)EntityItems[entity.Id];
                item.ShowHealthLabel(damage);
            }
        }

        /// <summary>
        /// Cash goes through the same ShowHealthLabel call as damage.
        /// </summary>
        public void ShowEntityCash(Entity entity, int cash){
            if(EntityItems.ContainsKey(entity.Id)){
                EntityHUDItem item = (EntityHUDItem)EntityItems[entity.Id];
                item.ShowHealthLabel(cash);
            }
        }

        /// <summary>
        /// Chests, healing towers and untyped entities never get a bar.
        /// </summary>
        public void OnUnitVisiblityChange(IEntityControllable e, bool isVisible) {
            if (PlayerManager.instance == null || e.EntityType == EType.Chest || e.EntityType == EType.HealingTower || e.EntityType == EType.None)
                return;

            Entity entity = e.LocalEntity;
            EntityHUDItem cachedItem = null;

            // An entity that is already cached only has its item shown or hidden, so each Id gets
            // an item once.
            if (EntityItems.ContainsKey(entity.Id)) {
                cachedItem = (EntityHUDItem)EntityItems[entity.Id];
                SetActiveItem(entity, cachedItem, isVisible);
                return;
            }

            // Non-enemies get west-coloured hero names. Enemies take the other branch, get
            // east-coloured names, and their items start deactivated.
            if (!TeamExtensions.IsEnemy(PlayerManager.instance.LocalHeroTeam, e.EntityTeam)) {
                string playerName = entity.IsHero ? entity.EntityName : string.Empty;
                if (entity.EntityType == EType.Hero) {
                    cachedItem = (HeroHUDItem)Instantiate(heroItemPrefab);
                    HeroHUDItem heroItem = (HeroHUDItem)cachedItem;
                    heroItem.Team = entity.EntityTeam;
                    heroItem.PlayerNameColor = Entity.westColor;
                    // The local hero's own bar gets no player name text.
                    if (PlayerManager.instance.LocalHero != null && entity.Id == PlayerManager.instance.LocalHero.Id) {
                    } else {
                        heroItem.PlayerName = playerName;
                    }
                    heroItem.Hero = (Hero)entity;
                } else if (entity.EntityType == EType.Tower) {
                    cachedItem = (EntityHUDItem)Instantiate(towerItemPrefab);
                } else if (entity.EntityType == EType.ConquestPoint) {
                    cachedItem = (EntityHUDItem)Instantiate(conquestPointItemPrefab);
                } else if (entity.EntityType == EType.Commander) {
                    cachedItem = (EntityHUDItem)Instantiate(plagueDoctorItemPrefab);
                } else if (entity.EntityType != EType.Monster && entity.EntityType != EType.ChestVendor) {
                    if (e.EntityType == EType.Spawn && e.IsMover) {
                        cachedItem = (EntityHUDItem)Instantiate(entityItemPrefab);
                    } else if (e.EntityType != EType.Spawn) {
                        cachedItem = (EntityHUDItem)Instantiate(entityItemPrefab);
                    }
                }

                // No prefab matched, so nothing is cached, and the entity is looked at again on
                // its next visibility report.
                if (cachedItem == null) {
                    return;
                }

                cachedItem.Entity = entity;
                cachedItem.IsEnemy = false;
                cachedItem.Trans.parent = transform;
                try {
                    // Add throws if the Id is already present; the exception is logged and
                    // execution continues.
                    EntityItems.Add(entity.Id, cachedItem);
                } catch (Exception ex) {
                    Debug.LogError(ex.Message);
                }
                // The z offset grows with cache size, so each new bar sits at its own depth. With
                // 4 items after the add, an ally sits at 0.5, while an enemy at the same count
                // sits at 0.4.
                cachedItem.Trans.localPosition = new Vector3(cachedItem.Trans.localPosition.x, cachedItem.Trans.localPosition.y, 0.1f * EntityItems.Count + 0.1f);
                SetActiveItem(entity, cachedItem, isVisible);
            } else {
                // Unlike the allied branch, enemy monsters, chest vendors and conquest points all
                // fall through to the generic prefab, and an exception from Add is swallowed
                // without logging.
                string playerName = entity.IsHero ? entity.EntityName : string.Empty;
                if (entity.EntityType == EType.Hero) {
                    cachedItem = (HeroHUDItem)Instantiate(heroItemPrefab);
                    HeroHUDItem heroItem = (HeroHUDItem)cachedItem;
                    heroItem.Team = entity.EntityTeam;
                    heroItem.PlayerNameColor = Entity.eastColor;
                    heroItem.PlayerName = playerName;
                    heroItem.Team = entity.EntityTeam;
                    heroItem.Hero = (Hero)entity;
                } else if (entity.EntityType == EType.Tower) {
                    cachedItem = (EntityHUDItem)Instantiate(towerItemPrefab);
                } else if (entity.EntityType == EType.Commander) {
                    cachedItem = (EntityHUDItem)Instantiate(plagueDoctorItemPrefab);
                } else if (e.EntityType == EType.Spawn && e.IsMover) {
                    cachedItem = (EntityHUDItem)Instantiate(entityItemPrefab);
                } else if (e.EntityType != EType.Spawn) {
                    cachedItem = (EntityHUDItem)Instantiate(entityItemPrefab);
                }

                if (cachedItem == null) {
                    return;
                }

                // Starts deactivated; SetActiveItem then decides whether to show it.
                cachedItem.gameObject.SetActive(false);
                cachedItem.Entity = entity;
                cachedItem.IsEnemy = true;
                cachedItem.Trans.parent = transform;
                try {
                    EntityItems.Add(entity.Id, cachedItem);
                } catch (Exception) {
                }
                cachedItem.Trans.localPosition = new Vector3(cachedItem.Trans.localPosition.x, cachedItem.Trans.localPosition.y, 0.1f * EntityItems.Count);
                SetActiveItem(entity, cachedItem, isVisible);
            }
        }

        /// <summary>
        /// Dead units, off-screen units and minor units stay hidden whatever isVisible says.
        /// Heroes, towers, commanders and conquest points follow isVisible and get raw Life,
        /// MaxLife and, for heroes, Mana copied in. UpdateHUDItem may later reactivate a damaged
        /// minor unit's bar. Any exception is swallowed.
        /// </summary>
        private void SetActiveItem(Entity entity, EntityHUDItem item, bool isVisible) {
            if (entity == null || item == null || item.gameObject == null) {
                return;
            }
            try {
                if (entity.State == EntityState.Dead
                    || (entity.MainRenderer != null && !entity.MainRenderer.isVisible)
                    || ((entity.EntityType != EType.Hero)
                        && (entity.EntityType != EType.Tower)
                        && (entity.EntityType != EType.Commander)
                        && (entity.EntityType != EType.ConquestPoint))) {
                    if (item.gameObject.activeSelf) {
                        item.gameObject.SetActive(false);
                    }
                } else {
                    if (item.gameObject.activeSelf != isVisible)
                        item.gameObject.SetActive(isVisible);

                    item.HP = entity.Life;
                    item.MaxHP = entity.MaxLife;

                    if (entity.EntityType == EType.Hero)
                        ((HeroHUDItem)item).MP = ((Hero)entity).Mana;
                }
            } catch (Exception) {
            }
        }
    }
}
