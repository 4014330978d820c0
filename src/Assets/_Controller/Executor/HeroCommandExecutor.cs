/*
 * Decodes one hero command, received as a byte-keyed Photon Hashtable, and applies it to the
 * hero's HeroMasterController. ExecuteCommands reads the action at key 2 and finds the hero from
 * the entity id at key 0. It then switches on the action and reads only the keys that action uses
 * before calling the controller. Skill use is handed to SkillCommandExecutor, and item use
 * collects its optional targeting values through GetSkillData. A missing entity, controller or
 * vendor is logged and the command is dropped.
 */
using Assets._Client;
using Assets._Common;
using Assets._Controllable.BasicEntity;
using Assets._Controller.Dispatcher;
using Assets._Debug;
using Assets._Network.Codes;
using ExitGames.Client.Photon;
using UnityEngine;

namespace Assets._Controller.Executor
{
    internal class HeroCommandExecutor
    {
        public static void ExecuteCommands(Hashtable data, IPlayer player)
        {
            // Key 2 carries the action as a byte. None returns before any entity lookup, so such a
            // packet needs no other keys.
            CommandAction commandAction = (CommandAction) ((byte) data[(byte) 2]);
            if (commandAction == CommandAction.None) return;

            int id = (int) data[(byte) 0];
            int time = (int) data[(byte) 1];

            // The direct cast expects whatever entity the id resolves to to implement
            // IHeroControllable; the null check below only catches an id with no entity at all.
            var heroControllableEntity = (IHeroControllable) EntityManager.instance.GetEntity(id);
            if (heroControllableEntity == null)
            {
                Debug.LogError("[HeroCommandExecutor]No entity " + id + " player " + player);
                return;
            }
            var controller = (HeroMasterController) heroControllableEntity.Controller;
            if (controller == null)
            {
                Debug.LogError("[HeroCommandExecutor]No controller " + heroControllableEntity.Controller.GetType());
                return;
            }

            switch (commandAction)
            {
                case CommandAction.MoveToPositionOnMap:
                {
                    Vector3 movePos = (Vector3) data[(byte) 3];
                    controller.MoveToPositionOnMap(movePos);
                    break;
                }
                case CommandAction.AttackOrFollow:
                {
                    // The target id shares key 4 with GetSkillData's targetEntity. If no entity
                    // has that id, the cast passes null on to AttackOrFollow.
                    int targetId = (int) data[(byte) 4];
                    Entity target = EntityManager.instance.GetEntity(targetId);
                    controller.AttackOrFollow((IEntityControllable) target);
                    break;
                }

                case CommandAction.AttackNextTarget:
                {
                    // Key 12 holds the entity type filter; the directional case below also reads
                    // key 21 as the angle for the other AttackNextTarget overload.
                    EType eType = (EType) (byte) data[(byte) 12];
                    controller.AttackNextTarget(eType);
                    break;
                }

                case CommandAction.AttackNextTargetInDirection:
                {
                    EType eType = (EType) (byte) data[(byte) 12];
                    float objectiveAngle = (float) data[(byte) 21];
                    controller.AttackNextTarget(eType, objectiveAngle);
                    break;
                }

                case CommandAction.UseSkill:
                {
                    int skillId = (int) data[(byte) 5];
                    // A skill id of -1 is logged as a one-time skill and ends the whole command
                    // without reaching SkillCommandExecutor.
                    if (skillId == -1)
                    {
                        DebugManager.LogError("OneTimeSkill detected");
                        return;
                    }
                    var skill = heroControllableEntity.GetSkill(skillId);
                    SkillCommandExecutor.ExecuteCommands(skill, (HeroMasterController)controller, data);
                    break;
                }
                case CommandAction.IncreaseSkillLvl:
                {
                    // Level-ups read their skill id from key 6, not key 5 as UseSkill does.
                    int skillId = (int) data[(byte) 6];
                    controller.IncreaseSkillLvl(skillId);
                    break;
                }
                case CommandAction.BuyItem:
                {
                    string itemIdString = (string) data[(byte) 13];
                    int vendorId = (int) data[(byte)16];

                    Entity vendorEntity = EntityManager.instance.GetEntity(vendorId);

                    // The vendor id at key 16 must resolve to a VendorEntity; otherwise the log
                    // names the entity's type, or "none" when the id matched nothing.
                    VendorEntity vendor = vendorEntity as VendorEntity;
                    if(vendor == null)
                    {
                        DebugManager.LogError("Buy Item, vendor == NULL, id: " + vendorId +
                                              "type: " + (vendorEntity == null ? "none" : vendorEntity.EntityType.ToString()));
                        return;
                    }

                    controller.BuyItem(new Id(itemIdString), vendor);
                    break;
                }
                case CommandAction.UseItem:
                {
                    string itemIdString = (string) data[(byte) 13];
                    int itemComponentSlot = (int) data[(byte)17];


                    // Item use also takes the optional targeting keys, so the same packet can
                    // carry a target, positions or a point list.
                    SkillParams skillData = GetSkillData(data);

                    controller.UseItem(new Id(itemIdString), itemComponentSlot, skillData);
                    break;
                }
                case CommandAction.Teleport:
                {
                    // A teleport request is dropped without any log when the hero reports
                    // CanTeleport as false.
                    if(heroControllableEntity.CanTeleport) controller.Teleport();
                    break;
                }
                case CommandAction.MoveJoystick:
                {
                    // Joystick x maps to world x and joystick y to world z, while y keeps the
                    // hero's current DirectionOfJoy value. For example, rotate (0.5, 1) with move
                    // true gives (0.5, y, 1); move false sends Vector3.zero.
                    Vector2 rotate = (Vector2) data[(byte) 18];
                    Vector3 direction = heroControllableEntity.DirectionOfJoy;

                    direction.x = rotate.x;
                    direction.z = rotate.y;
                    bool move = (bool) data[(byte) 19];

                    controller.MoveInDirection(move ? direction : Vector3.zero);
                    break;
                }
                case CommandAction.RemoveSkillInQueue:
                {
                    controller.ClearSkillQueue();
                    break;
                }
                case CommandAction.SlashScreenCounter:
                {
                    // The counter from key 22 overwrites the hero's value rather than adding to
                    // it.
                    int ssCounter = (int) data[(byte) 22];
                    controller.Hero.SlashScreenCount = ssCounter;
                    break;
                }
            }
            
        }

        /// <summary>
        /// Fills SkillParams only from the keys present: 4 is a target entity id, 11 the target
        /// position, 8 the start, 9 the end and 10 a Vector3 array. An absent key leaves that field
        /// as the SkillParams constructor set it.
        /// </summary>
        protected static SkillParams GetSkillData(Hashtable data)
        {
            SkillParams skillParams = new SkillParams();

            if (data.Contains((byte) 4))
                skillParams.targetEntity = EntityManager.instance.GetEntity((int) data[(byte) 4]);

            if (data.Contains((byte) 11))
                skillParams.targetPosition = (Vector3) data[(byte) 11];

            if (data.Contains((byte)8))
                skillParams.startPosition = (Vector3)data[(byte)8];

            if (data.Contains((byte)9))
                skillParams.endPosition = (Vector3)data[(byte)9];

            if (data.Contains((byte)10))
                skillParams.points = (Vector3[])data[(byte)10];

            return skillParams;
        }
    }
}
