/*
 * Skill script that creates a spawn at the closest allowed position for each given point and plays
 * one thorns sound at the points' average. Each spawn's callback hands this skill's damage and
 * root customization to the spawn's PathOfThornsBind script, which does the hitting.
 */
using System;
using UnityEngine;
using Assets._Controllable;
using Assets._Controllable.BasicEntity;
using Assets._Controllable._EntityPreferences;
using Assets._Common;

namespace ScriptableSkills
{
    public class PathOfThorns : ScriptableSkill
    {
        #region Customization Fields
        float customDmgScale;
        float customRoot;
        float customRange;
        #endregion

        public override void Initialize(String[] commands, Skill skillParent)
        {
            base.Initialize(commands, skillParent);
        }
        public override void PostInitialize()
        {
            base.PostInitialize();
            // Value 0 plus 1 is the damage multiplier; value 2 extends the cast range.
            customDmgScale = CustomizationValue(0) + 1;
            customRoot = CustomizationValue(1);
            customRange = CustomizationValue(2);
            skillParent.Range += customRange;
        }

        public override bool Activate(Vector3[] points)
        {
            Vector3 skillPos = Vector3.zero;
            foreach (var item in points)
            {
                skillPos += item;
                Singleton<SpawnManager>.instance.CreateSpawn(
                    skillParent,
                    GetClosestPossiblePos(item),
                    String.Empty,
                    OnSpawn);
            }

            // Averages the raw points, not the adjusted spawn positions: points at (0,0,0) and
            // (4,0,2) put the sound at (2,0,1).
            skillPos = skillPos / points.Length;
            var thornsAudio = skillParent.GetAudioEvent(SkillAudioEventCode.ThornsAppear);
            Singleton<AudioManager>.instance.PlaySpecialEvent(hero, thornsAudio, skillPos, skillParent.WorkTime);

            return true;
        }

        private void OnSpawn(ISpawnControllable spawn)
        {
            var attackSpawn = spawn as IAttackingSpawnControllable;
            if (attackSpawn == null)
            {
                Debug.LogError("OnSpawn got null attacker spawn");
                return;
            }
            // The hard cast requires the spawn's skill script to be a PathOfThornsBind. The bind
            // never sets these two fields itself, so their values come from here.
            PathOfThornsBind b = (PathOfThornsBind)attackSpawn.Skill.ScriptableSkill;

            b.customDmgScale = customDmgScale;
            b.customRoot = customRoot;
        }
    }
}
