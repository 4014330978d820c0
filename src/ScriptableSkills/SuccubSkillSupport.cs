/*
 * Tracks one aura sound emitter per hero id in a static hashtable. PlayAuraSound stops any emitter
 * still playing for that hero, starts the aura shoot audio event on the hero's transform with
 * infinite duration, and stores the new emitter. StopAuraSound stops the stored emitter and
 * removes it.
 */
namespace ScriptableSkills
{
    using System.Collections;

    using UnityEngine;

    public class SuccubSkillSupport
    {
        #region Fields

        public static Hashtable emitters;

        #endregion Fields

        public static void PlayAuraSound(IHeroControllable hero, Skill skillParent)
        {
            if (emitters == null)
            {
                emitters = new Hashtable();
            }

            if (emitters.ContainsKey(hero.Id))
            {
                var exEmmitter = (AudioEmitterManaged)emitters[hero.Id];
                if (exEmmitter != null && exEmmitter.IsPlaying())
                {
                    exEmmitter.StopPlaying();
                }
            }

            var audioEvent = skillParent.GetAudioEvent(SkillAudioEventCode.SuccubAuraShoot);
            var emitter = AudioManager.instance.PlaySpecialEvent(hero, audioEvent, hero.Trans, float.PositiveInfinity);

            emitters[hero.Id] = emitter;
        }

        public static void StopAuraSound(IHeroControllable hero, Skill skillParent)
        {
            if (emitters == null)
            {
                emitters = new Hashtable();
                return;
            }

            // Hashtable indexing returns null for a missing key, so a hero with no entry is
            // ignored.
            var emitter = emitters[hero.Id] as AudioEmitterManaged;
            if (emitter != null)
            {
                emitter.StopPlaying();
                emitters.Remove(hero.Id);
            }
        }
    }
}
