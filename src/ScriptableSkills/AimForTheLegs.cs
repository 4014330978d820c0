/*
 * A dash skill. Activate slides the hero to the end point over 0.6 seconds, fixes this cast's
 * damage and slow values, and attaches slash effects to the weapon bones. OnBulletHit applies
 * those cached values to each moving target that is hit. OnBulletExplode resets the hero's
 * animation and releases the slash effects. Activate must run before the hits of the same cast,
 * because dmg and the cripple values are only refreshed there.
 */
using Assets._Controllable.BasicEntity;
using Assets._Controllable._EntityPreferences;
using UnityEngine;

namespace ScriptableSkills
{
    public class AimForTheLegs : ScriptableSkill
    {
        private string fxSlashes = "VFX_Dash_Slashes";

        /// <summary>
        /// Formula strings from commands 0 to 2. They are evaluated with CalcStr on each Activate,
        /// not in Initialize.
        /// </summary>
        private string adScaleStr;
        private string speedChangeStr;
        private string slowDownTimeStr;

        /// <summary>
        /// Damage computed in Activate and reused by every hit of that cast.
        /// </summary>
        private float dmg;

        private EntityBoost bleeding;
        /// <summary>
        /// Slow whose strength and duration are overwritten on every Activate, so its zero
        /// constructor values hold only until the first cast.
        /// </summary>
        private EntityBoost cripple;

        private EntityBoost stun;
        /// <summary>
        /// Slash effect instances, one per weapon bone, created in Activate. Null when none were
        /// created or after OnBulletExplode released them.
        /// </summary>
        Transform[] slashesFX;

        public override void Initialize(string[] commands, Skill skillParent)
        {
            base.Initialize(commands, skillParent);

            adScaleStr = commands[0];
            speedChangeStr = commands[1];
            slowDownTimeStr = commands[2];

            bleeding = new EntityBoost(1, false, BoostType.Bleeding, 3, hero, skillParent);
            cripple = new EntityBoost(0, false, BoostType.MSpeed, 0, hero, skillParent);
            stun = new EntityBoost(1, false, BoostType.Stunned, 0.5f, hero, skillParent);
        }

        public override bool Activate(Vector3 beg, Vector3 end)
        {
            cripple.activeTime = CalcStr(slowDownTimeStr);
            cripple.val = CalcStr(speedChangeStr);

            float duration = 0.6f;
            hero.Controller.SlideToPosition(end, duration);
            // ScaleToAP is called with a base of 0 and the evaluated adScaleStr as its second
            // argument, unlike the one-argument form the other skills use.
            dmg = ScaleToAP(0, CalcStr(adScaleStr));
            MainRenderer mr = hero.LocalEntity.MainRendererComponent;
            // No effects are made when there is no renderer, no weapon effects, or a morph effect
            // is active. In that case slashesFX keeps its previous value.
            if (mr && mr.fxForWeapons.Count > 0 && hero.LocalEntity.CurrentMorphEffect == null)
            {
                slashesFX = new Transform[mr.weaponBones.Count];
                for (int i = 0; i < mr.weaponBones.Count; i++)
                {
                    slashesFX[i] = EffectManager.CreateFxEffect(fxSlashes, mr.weaponBones[i], mr.weaponBones[i].position, mr.weaponBones[i].rotation);
                }
            }
            return true;
        }

        public override void OnBulletHit(IEntityControllable target)
        {
            base.OnBulletHit(target);

            // Only movers are affected, and the cast to IMoverControllable below relies on this
            // check.
            if (target.IsMover)
            {
                MainRenderer mr = hero.LocalEntity.MainRendererComponent;
                if(mr && mr.fxForWeapons.Count > 0 && hero.LocalEntity.CurrentMorphEffect == null)
                {
                    // weaponBones is indexed with the same i, so the two lists are paired by
                    // position. Null effect entries are skipped.
                    for(int i = 0; i < mr.fxForWeapons.Count; i++)
                    {
                        Transform fx = mr.fxForWeapons[i];
                        if(fx == null)
                        {
                            continue;
                        }
                        // Each instance is parented to its bone so it follows the weapon.
                        Transform fxInst = (Transform)MonoBehaviour.Instantiate(fx, mr.weaponBones[i].position, mr.weaponBones[i].rotation);
                        fxInst.parent = mr.weaponBones[i];
                    }
                }


                IMoverControllable mover = (IMoverControllable)target;
                // The slow applies only to targets already bleeding when hit. Bleeding is added
                // last, so a first hit stuns, damages and bleeds, while a later hit also cripples.
                if (mover.IsBleeding)
                {
                    mover.Controller.HandleEntityBoost(cripple);
                }
                mover.Controller.HandleEntityBoost(stun);
                mover.Controller.HandleHit(dmg, hero, skillParent);
                mover.Controller.HandleEntityBoost(bleeding);
            }
        }

        public override void OnBulletExplode(Vector3 pos)
        {
            base.OnBulletExplode(pos);
            hero.SetAnimationState(0, 1f);
            if (slashesFX != null)
            {
                for (int i = 0; i < slashesFX.Length; i++)
                {
                    EffectManager.ReleaseOrDestroyGameObject(slashesFX[i]);
                }
                // Cleared so that an explode without a new Activate does not release the same
                // objects twice.
                slashesFX = null;
            }
        }
    }
}
