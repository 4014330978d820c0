/*
 * Collects an entity's state changes and actions for network sync in two byte-keyed tables, one
 * for reliable and one for unreliable delivery. Construction and Reactivate queue the initial
 * values reliably, while OnPropertyChanged, SendAction and UpdateModified add entries.
 * UpdateSender hands the tables to NetworkManager when it is preparing packets, and Flush hands
 * them over and sends at once. Actions accumulate in a numbered dictionary that is replaced after
 * each reliable hand-off, and each action reseeds the entity's random generator.
 */
using Assets._Controllable.BasicEntity;
using Assets._Controller.Dispatcher;
using Assets._Inventory.New;
using Assets._Network.Codes;
using Assets._Network.Tools;
using ExitGames.Client.Photon;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Assets._Network.Sender.BasicEntity
{
    public class EntitySender
    {
        #region Properties
        protected Entity entity;
        /// <summary>
        /// Pending unreliable values, keyed by the byte value of EntityProperty. OnPropertyChanged
        /// never leaves a property in this table and in modifiedReliable at once.
        /// </summary>
        private Hashtable modified;
        /// <summary>
        /// Pending reliable values. After sending, only the Actions entry is removed, so the other
        /// entries go out again with each reliable packet unless a subclass clears them in
        /// ResetReliableModified.
        /// </summary>
        protected Hashtable modifiedReliable;

        private Dictionary<byte, object> actionsToSend;
        private float lastSendTime;
        private float lastSendPositionTime;

        protected float sendInterval;

        // dict
        public ListSender<DamageRedirectInfo> damageRedirectList;
        #endregion

        #region Constructor, Init

        public EntitySender(Entity entity, float sendInterval = 0.3f)
        {
            if (entity == null)
            {
                UnityEngine.Debug.LogError("Empty Entity !!");
                return;
            }

            this.entity = entity;
            this.modifiedReliable = new Hashtable();
            this.modified = new Hashtable();
            this.actionsToSend = new Dictionary<byte, object>();
            this.sendInterval = sendInterval;

            // The cast succeeds only if the entity's list is a SendableList. On failure an error
            // is logged and the wrapper is still built around null.
            var damageRedirectList = entity.DamageRedirectList as SendableList<DamageRedirectInfo>;
            if (damageRedirectList == null)
            {
                UnityEngine.Debug.LogError("DamageRedirectList is null");
            }
            this.damageRedirectList = new ListSender<DamageRedirectInfo>(damageRedirectList);

            // Values are only queued here; nothing leaves until SendParameters or Flush.
            SendInitValues();
        }

        /// <summary>
        /// ObjectTransform changes will be always reliable
        /// </summary>
        private void SendInitValues()
        {
            OnPropertyChanged(EntityProperty.NewEntity, true, true);
            OnPropertyChanged(EntityProperty.Active, true, true);
            OnPropertyChanged(EntityProperty.Team, entity.EntityTeam, true);
            OnPropertyChanged(EntityProperty.EntityType, entity.EntityType, true);
            OnPropertyChanged(EntityProperty.SkinType, entity.SkinType, true);
            OnPropertyChanged(EntityProperty.Name, entity.EntityName, true);
            OnPropertyChanged(EntityProperty.FixedPosition, entity.Position, true);
            OnPropertyChanged(EntityProperty.Rotation, entity.Rotation, true);
            OnPropertyChanged(EntityProperty.Experience, entity.Exp, true);
            OnPropertyChanged(EntityProperty.PositionID, SyncTools.GeneratePositionID(entity.Id, entity.Position), true);
        }

        #endregion

        #region Recurring Methods

        /// <summary>
        /// After thing like "Death" (initValues resend)
        /// </summary>
        public virtual void Reactivate()
        {
            SendInitValues();
        }

        #region OnChanged

        /// <summary>
        /// A reliable write claims the property and discards any pending unreliable value. An
        /// unreliable write is upgraded when the property is already pending reliably. Because
        /// reliable entries persist, FixedPosition (queued reliably at construction) stays reliable
        /// for every later change unless a subclass removes it.
        /// </summary>
        public void OnPropertyChanged(EntityProperty property, object value, bool reliable = false)
        {
            if (reliable)
            {
                modifiedReliable[(byte)property] = value;
                if (modified.ContainsKey((byte)property))
                    modified.Remove((byte)property);
            }
            else
            {
                if (modifiedReliable.ContainsKey((byte)property))
                {
                    modifiedReliable[(byte)property] = value;
                    if (modified.ContainsKey((byte)property))
                        modified.Remove((byte)property);
                }
                else
                    modified[(byte)property] = value;
            }
        }

        private void OnActionPerformed(Hashtable data)
        {
            // Keys run 0, 1, 2 in queue order. The byte key wraps after 256 actions, and Add
            // throws on the repeated key. Until the reliable table is sent, the same dictionary
            // is queued each time, so later actions appear in it.
            actionsToSend.Add((byte)actionsToSend.Count, data);
            OnPropertyChanged(EntityProperty.Actions, actionsToSend, true);
        }

        #endregion

        /// <summary>
        /// To be called on each entity in NetworkManager.cs on game update.
        /// </summary>
        public virtual void GetAllProperties(Hashtable toSendHashtable)
        {
            // Builds a full snapshot that is independent of the pending tables. Its keys are
            // EntityProperty values rather than byte casts, and it neither reads nor clears
            // modified or modifiedReliable.
            toSendHashtable[EntityProperty.ID] = entity.Id;
            toSendHashtable[EntityProperty.NewEntity] = true;
            toSendHashtable[EntityProperty.Active] = entity.isActive;
            toSendHashtable[EntityProperty.Team] = entity.EntityTeam;
            toSendHashtable[EntityProperty.EntityType] = entity.EntityType;
            toSendHashtable[EntityProperty.SkinType] = entity.SkinType;
            toSendHashtable[EntityProperty.Name] = entity.EntityName;
            toSendHashtable[EntityProperty.FixedPosition] = entity.Position;
            toSendHashtable[EntityProperty.Experience] = entity.Exp;
            toSendHashtable[EntityProperty.Position] = entity.Position;
            toSendHashtable[EntityProperty.State] = entity.State;
            toSendHashtable[EntityProperty.ExtendedState] = entity.ExtendedState;
            toSendHashtable[EntityProperty.VisibleForEnemies] = entity.IsVisibleForEnemies;
            toSendHashtable[EntityProperty.IsTargetable] = entity.isTargetable;
            // Without a last hitter the key is simply absent rather than set to null.
            if (entity.LastHitter != null)
            {
                toSendHashtable[EntityProperty.LastHitter] = entity.LastHitter.Id;
            }
            toSendHashtable[EntityProperty.LostLife] = entity.LostLife;
            toSendHashtable[EntityProperty.PositionID] = SyncTools.GeneratePositionID(entity.Id, entity.Position);

            toSendHashtable[EntityProperty.DamageRedirectList] = damageRedirectList.InternalDictionary;
            toSendHashtable[EntityProperty.ManualRespawning] = entity.IsManualRespawning;
        }

        public void UpdateSender()
        {
            // Nothing is queued or handed over before the entity reports that it is initialized.
            if (!entity.Inited)
            {
                return;
            }

            // UpdateModified runs first so that its properties are queued before the tables are
            // handed to the packet.
            if (NetworkManager.instance.ShouldPrepareReliablePacket || NetworkManager.instance.ShouldPrepareUnreliablePacket)
            {
                UpdateModified();
                SendParameters();
            }
        }

        /// <summary>
        /// Sends parameters to NetworkManager to actually send them
        /// </summary>
        public void SendParameters()
        {
            // The reliable table goes out only when it has entries and a reliable packet is being
            // prepared. Afterwards the action dictionary is replaced rather than cleared, so the
            // instance already handed over gets no further actions and the next action gets key 0
            // again. The Actions entry is dropped so that old actions are not resent.
            if (modifiedReliable.Count != 0 && NetworkManager.instance.ShouldPrepareReliablePacket)
            {
                NetworkManager.instance.AddPropertiesToPacket(entity.Id, modifiedReliable, true);
                actionsToSend = new Dictionary<byte, object>();
                modifiedReliable.Remove((byte)EntityProperty.Actions);
                ResetReliableModified();
            }
            // The unreliable table is handed over but never emptied here, so its latest values
            // repeat in each unreliable packet.
            if (modified.Count != 0 && NetworkManager.instance.ShouldPrepareUnreliablePacket)
            {
                NetworkManager.instance.AddPropertiesToPacket(entity.Id, modified, false);
            }
        }

        protected virtual void UpdateModified()
        {
            // Hook for subclasses to queue extra properties. Here it forwards pending
            // damage-redirect changes reliably.
            if (damageRedirectList.modified.Count > 0)
            {
                OnPropertyChanged(EntityProperty.DamageRedirectList, damageRedirectList.modified, true);
            }
        }

        /// <summary>
        /// Called after every reliable hand-off, in both SendParameters and Flush. It is empty
        /// here, so reliable entries other than Actions stay queued.
        /// </summary>
        protected virtual void ResetReliableModified()
        {
        }

        #region Action Sender

        public void OnUseSkill(Skill skill, SkillParams param)
        {
            var data = new Hashtable();
            data[ActionProperty.ActionType] = EntityAction.CastSkill;
            data[ActionProperty.SkillId] = skill.MyId;

            SetSkillData(param, data);
            SendAction(data);
        }

        public void OnUseItem(Item item, int itemIndex, SkillParams param)
        {
            var data = new Hashtable();
            data[ActionProperty.ActionType] = EntityAction.UseItem;
            data[ActionProperty.ItemId] = item.Id.Value;
            data[ActionProperty.ItemSlotId] = itemIndex;

            SetSkillData(param, data);
            SendAction(data);
        }

        protected void SetSkillData(SkillParams param, Hashtable data)
        {
            // Without parameters, the action carries only its type and its skill or item
            // identifiers.
            if (param == null)
            {
                return;
            }

            if (param.targetEntity != null)
            {
                data[ActionProperty.AttackTarget] = param.targetEntity.Id;
            }

            // Vector3.zero means unset for each position field, so a target exactly at the world
            // origin is left out of the action.
            if (param.targetPosition != Vector3.zero)
            {
                data[ActionProperty.Position] = param.targetPosition;
            }

            if (param.startPosition != Vector3.zero)
            {
                data[ActionProperty.StartPosition] = param.startPosition;
            }

            if (param.endPosition != Vector3.zero)
            {
                data[ActionProperty.EndPosition] = param.endPosition;
            }

            if (param.points != null)
            {
                data[ActionProperty.CurvePoints] = param.points;
            }
        }

        public void SendAction(Hashtable data)
        {
            OnActionPerformed(data);
            // UnityEngine.Random.Range with ints excludes the maximum, so the seed lies between
            // Int32.MinValue and Int32.MaxValue - 1.
            var seed = UnityEngine.Random.Range(Int32.MinValue, Int32.MaxValue);
            // The entity's generator is reseeded locally, and the seed is queued reliably right
            // after the action, in the same table.
            entity.RandomGenerator = new System.Random(seed);
            OnPropertyChanged(EntityProperty.Seed, seed, true);
        }

        /// <summary>
        /// Unlike SendParameters, this hands both tables over even when they are empty and
        /// regardless of NetworkManager's packet flags, then sends the packets immediately. The
        /// action reset matches SendParameters.
        /// </summary>
        public void Flush()
        {
            var m = NetworkManager.instance;
            m.AddPropertiesToPacket(entity.Id, modifiedReliable, true);
            actionsToSend = new Dictionary<byte, object>();
            modifiedReliable.Remove((byte)EntityProperty.Actions);
            ResetReliableModified();
            m.AddPropertiesToPacket(entity.Id, modified, false);
            m.SendPackets();
        }
        #endregion

        #endregion
    }
}
