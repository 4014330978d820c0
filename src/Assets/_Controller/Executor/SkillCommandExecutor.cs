/*
 * Turns a Photon hashtable of skill-cast data into a SkillParams that matches the skill's
 * targeting type, then passes both to the controller's UseSkill. Target data is read from byte
 * keys: 4 for the entity id, 11 for the position, 8 and 9 for the line ends, and 10 for the curve
 * points.
 */
using System;
using Assets._Controllable.BasicEntity;
using Assets._Controller.Dispatcher;
using UnityEngine;

namespace Assets._Controller.Executor
{
    internal static class SkillCommandExecutor
    {
        public static void ExecuteCommands(Skill skill, HeroMasterController controller, ExitGames.Client.Photon.Hashtable data)
        {
            // Created before the try, so UseSkill still gets an object, with its fields left
            // unset, if reading the data fails.
            SkillParams @params = new SkillParams();
            try
            {
                switch (skill.TargetingType)
                {
                case Skill.TargetType.None:
                    break;

                case Skill.TargetType.Entity:
                    int num;
                    Entity entity;
                    num = (int)data[(byte)4];
                    entity = Singleton<EntityManager>.instance.GetEntity(num);
                    // An unknown id only logs an error. targetEntity stays unset and the skill is
                    // still used.
                    if (entity != null)
                    {
                        @params.targetEntity = entity.IEntity;
                    }
                    else
                    {
                        Debug.LogError("Unable to cast entity targeting skill - no entity for: " + skill.name + " target entity id: " + num);
                    }
                    break;

                case Skill.TargetType.Pos:
                    @params.targetPosition = (Vector3)data[(byte)11];
                    break;

                case Skill.TargetType.Line:
                    @params.startPosition = (Vector3)data[(byte)8];
                    @params.endPosition = (Vector3)data[(byte)9];
                    break;

                case Skill.TargetType.Curve:
                    @params.points = (Vector3[])data[(byte)10];
                    break;
                }
            }
            catch (Exception exception)
            {
                // Any failing cast or lookup lands here. The error is logged and execution carries
                // on to UseSkill.
                Debug.LogError("Skill execute issue " + (skill == null ? "<unkown>" : skill.SkillName) + ":\n" + exception);
            }
            controller.UseSkill(skill, @params);
        }
    }
}
