/*
 * Skill run by the spawned entity. It makes its sender untargetable at setup. Each Activate puts a
 * 2-second Unstable Magic boost on every entity within radius 2 that is not on the sender's team.
 * UnstableMagicPassive counts that boost's stacks on its target and builds a matching boost to
 * pass to OnBoostRemove.
 */
using Assets._Controllable.BasicEntity;
using Assets._Controllable._EntityPreferences;
using QTree;
using UnityEngine;

namespace ScriptableSkills
{
    public class UnstableMagicSpawn : ScriptableSkill
    {
        public override void Initialize(string[] commands, Skill skillParent)
        {
            base.Initialize(commands, skillParent);

            skillParent.Sender.IsTargetable = false;
        }

        public override bool Activate()
        {
            Vector2 pos = new Vector2(skillParent.Sender.Position.x, skillParent.Sender.Position.z);
            var entities = QuadTreeFinder.FindCircle(pos, 2f);
            EntityBoost stunBoost = new EntityBoost(1, false, BoostType.None, 2, skillParent.TrueSender, skillParent, "Unstable Magic",  "UnstableMagicSpawn".GetHashCode()+10);
            foreach (Entity ent in entities)
            {
                if (ent.EntityTeam != skillParent.Sender.EntityTeam)
                {
                    ent.Controller.HandleEntityBoost(stunBoost);
                }
            }
            return true;
        }
    }
}
