/*
 * A chain pull skill. Activate finds movers in a triangle that has its tip at end and its base
 * through beg, perpendicular to the cast, extending the skill range to each side. It moves each
 * mover against the push vector, records it in grabbed, and creates four chain effects tied to the
 * hero. OnBulletExplode slides the hero next to the explode point and drags every grabbed mover to
 * the far side of it. It damages and stuns those not on the hero's team and destroys the effects
 * one second later. Activate must run before OnBulletExplode, which iterates grabbed.
 */
using System;
using System.Collections.Generic;
using Assets._Controllable.BasicEntity;
using Assets._Controllable._EntityPreferences;
using QTree;
using UnityEngine;

namespace ScriptableSkills
{
    public class InfusedChains : ScriptableSkill
    {
        /// <summary>
        /// The values index skillParent.FXEffects, so that list must hold these three effects at
        /// positions 0, 1 and 2.
        /// </summary>
        private enum UsedFX
        {
            InfusedChainsTrackingLeft, InfusedChainsTrackingRight, InfusedChainsTrackingChain
        }

        private string dmgStr;
        private IEntityControllable firstTarget;
        /// <summary>
        /// Movers caught by the last Activate, allies included. OnBulletExplode checks team only
        /// for the damage and stun.
        /// </summary>
        private List<IMoverControllable> grabbed;
        private Transform chainsLeft;
        private Transform chainsRight;
        private Transform chainLeft;
        private Transform chainRight;
        private EntityBoost stun;

        public override void Initialize(string[] commands, Skill skillParent)
        {
            base.Initialize(commands, skillParent);

            this.dmgStr = commands[0];

            stun = new EntityBoost(1, false, BoostType.Stunned, 0.5f, hero, skillParent, "Infused chains stun", skillParent.NameHashCode+10);
        }

        public override void OnBulletExplode(Vector3 pos)
        {
            base.OnBulletExplode(pos);
            // The hero stops one hero radius short of pos, on its own side.
            hero.Controller.SlideToPosition(pos + (hero.Position - pos).normalized * hero.Radius, 0.3f);
            float dmg = CalcStr(dmgStr);
            dmg = ScaleToAP(dmg);
            foreach (IMoverControllable e in grabbed)
            {
                // Adds the direction from the mover to pos, so each mover ends two of its radii
                // beyond the explode point, opposite where it stood.
                e.Controller.SlideToPosition(pos + (pos - e.Position).normalized * e.Radius * 2, 0.3f);
                if (e.EntityTeam != hero.EntityTeam)
                {
                    e.Controller.HandleHit(dmg, hero, skillParent);

                    e.Controller.HandleEntityBoost(stun);
                }
            }
            skillParent.RunFunAfterTime(new Skill.AfterTimeRunFun(DestroyChains), 1f);
        }

        void DestroyChains()
        {
            // Unity's null check on destroyed objects lets this skip effects that are already gone
            // or were never created.
            if (chainLeft)
            {
                UnityEngine.Object.Destroy(chainLeft.gameObject);
            }
            if (chainRight)
            {
                UnityEngine.Object.Destroy(chainRight.gameObject);
            }
            if (chainsLeft)
            {
                UnityEngine.Object.Destroy(chainsLeft.gameObject);
            }
            if (chainsRight)
            {
                UnityEngine.Object.Destroy(chainsRight.gameObject);
            }
        }

       

        public override bool Activate(Vector3 beg, Vector3 end)
        {
            Vector3 diff = end - hero.Position;
            // Perpendicular to the cast direction in the x-z plane, scaled to the skill range. beg
            // plus and minus this vector gives the triangle's base corners.
            Vector2 ortho = new Vector2(diff.z, -diff.x).normalized * (skillParent.Range);
            var entities = QuadTreeFinder.FindTriangle(new Vector2(beg.x, beg.z) + ortho, new Vector2(beg.x, beg.z) - ortho, new Vector2(end.x, end.z));
            grabbed = new List<IMoverControllable>();
            // Entities farther from beg than end is are skipped. Squared lengths are compared so
            // no roots are needed.
            float maxSqrDist = (end - beg).sqrMagnitude;
            foreach (Entity e in entities)
            {
                if (e.Id == hero.Id)
                {
                    continue;
                }
                // Entities that are not movers throw on the cast and are passed over by the empty
                // catch.
                try
                {
                    IMoverControllable mover = (IMoverControllable)e;
                    float currSqrDist = (mover.Position - beg).sqrMagnitude;
                    if(currSqrDist > maxSqrDist)
                    {
                        continue;
                    }
                    grabbed.Add(mover);
                    Vector3 pushV = CalculatePushV(end, mover);
                    // The move is 70% of the distance from beg. For example, a mover 5 units out
                    // moves 3.5 units.
                    Vector3 targetPos = -pushV.normalized * Mathf.Sqrt(currSqrDist) * 0.7f;
                    // Slide time is 0.7 × (1.2 − d²/max²): a mover at the far edge takes 0.14
                    // seconds, and one right at beg takes 0.84.
                    mover.Controller.SlideToPosition(mover.Position + targetPos, 0.7f * (1.2f - currSqrDist/ maxSqrDist));
                }
                catch
                {

                }
            }
            // Both end effects and both chain links start at the hero's shoot point with its
            // rotation, under the effect manager's transform.
            chainsLeft = EffectManager.CreateFxEffect<Transform>(skillParent.FXEffects[(int)UsedFX.InfusedChainsTrackingLeft], Singleton<EffectManager>.instance.trans, hero.Position + hero.ShootOffset, hero.Trans.rotation);
            chainsRight = EffectManager.CreateFxEffect<Transform>(skillParent.FXEffects[(int)UsedFX.InfusedChainsTrackingRight], Singleton<EffectManager>.instance.trans, hero.Position + hero.ShootOffset, hero.Trans.rotation);

            chainLeft = EffectManager.CreateFxEffect<Transform>(skillParent.FXEffects[(int)UsedFX.InfusedChainsTrackingChain], Singleton<EffectManager>.instance.trans, hero.Position + hero.ShootOffset, hero.Trans.rotation);
            chainRight = EffectManager.CreateFxEffect<Transform>(skillParent.FXEffects[(int)UsedFX.InfusedChainsTrackingChain], Singleton<EffectManager>.instance.trans, hero.Position + hero.ShootOffset, hero.Trans.rotation);

            ChainyAnim cAnimL = chainLeft.GetComponent<ChainyAnim>();
            ChainyAnim cAnimR = chainRight.GetComponent<ChainyAnim>();
            // Each chain link is set to follow between its end effect and the hero's shoot offset
            // transform. This needs a ChainyAnim component on the chain effect.
            cAnimR.SetTheFollowTarget(chainsRight.transform, hero.LocalEntity.ShootOffsetTransform);
            cAnimL.SetTheFollowTarget(chainsLeft.transform, hero.LocalEntity.ShootOffsetTransform);
            return true;
        }
    }
}
