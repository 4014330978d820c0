/*
 * Plays an attacker's visual and sound effects in response to its events. Initialize casts the
 * entity to Attacker and hooks auto-attack start, attack fired and rendering updates. A rendering
 * update also hooks bullet hits when the current skin carries a custom explosion. Stun and blind
 * boosts each spawn a new status visual only when the previous one is absent or back in its pool.
 */
using Assets._Controllable.BasicEntity;
using UnityEngine;

public class AttackerVisual : EntityVisual 
{
    private Attacker attacker;

    private BoostVisual lastStunVisual;
    private BoostVisual lastBlindVisual;
    /// <summary>
    /// Keeps a repeated Initialize call on this visual from adding the same handlers twice.
    /// </summary>
    private bool inited = false;

    private Transform simpleBulletSkinExplosion;

    public override EntityVisual Initialize(Entity entity, EntityInitValues initVals) {
        attacker = (Attacker) entity;
        
        base.Initialize(entity, initVals);
        
        if (inited == false) {
            attacker.OnAutoAttackStart += OnAutoAttackStart;
            attacker.onAttackFired += OnAttackFire;
			
            attacker.onUpdateRendering += OnUpdateRendering;
        }
		
        inited = true;
        return this;
    }

    protected void OnAutoAttackStart(IAttackerControllable iattacker, IEntityControllable victim) {
        // No weapon effects are spawned while a morph effect is active.
        if (attacker.MainRendererComponent && attacker.MainRendererComponent.fxForWeapons.Count > 0 && attacker.CurrentMorphEffect == null) {
            for(int i = 0; i < attacker.MainRendererComponent.fxForWeapons.Count; i++) {
                var fvfw = attacker.MainRendererComponent.fxForWeapons[i];
                if (fvfw == null)
                    continue;

                // Effects pair with weapon bones by index, so weaponBones needs at least as many
                // entries as fxForWeapons; each effect spawns at its bone's position and rotation.
                EffectManager.CreateFxEffect(fvfw, attacker.MainRendererComponent.weaponBones[i], attacker.MainRendererComponent.weaponBones[i].position, attacker.MainRendererComponent.weaponBones[i].rotation);
            }
        }
    }

    private void OnAttackFire(IAttackerControllable iattacker) {
        if (attacker.Audio != null) {
            attacker.Audio.PlaySimpleShoot();
        }
    }

    private void OnUpdateRendering(IEntityControllable entity) {
        CustomSimpleBulletExplosion cc = attacker.Trans.GetComponentInChildren<CustomSimpleBulletExplosion>();
        if (cc != null) {
            simpleBulletSkinExplosion = cc.explosion;
			
            // Removing before adding keeps a single subscription across repeated rendering
            // updates; when no custom explosion is found, the previous one stays in use.
            attacker.onSimpleBulletHit -= OnSimpleBulletHit;
            attacker.onSimpleBulletHit += OnSimpleBulletHit;
        }
    }

    private void OnSimpleBulletHit(IEntityControllable victim) {
        EffectManager.CreateFxEffect(simpleBulletSkinExplosion, Singleton<EffectManager>.instance.trans, victim.HitTargetTransform.position, Quaternion.identity);
    }

    protected override void OnBoostRecieve(IEntityControllable sender, Assets._Controllable._EntityPreferences.EntityBoost boost) {
        base.OnBoostRecieve(sender, boost);

        // Stun visuals appear only for negative stun boosts, while blind visuals appear for any
        // blind boost.
        if (boost.type == Assets._Controllable._EntityPreferences.BoostType.Stunned)
            if (lastStunVisual == null || lastStunVisual.IsInPool)
                if (!boost.isPositive)
                    lastStunVisual = EffectManager.SetStun(attacker) as BoostVisual;

        if (boost.type == Assets._Controllable._EntityPreferences.BoostType.Blind)
            if (lastBlindVisual == null || lastBlindVisual.IsInPool)
                lastBlindVisual = EffectManager.SetBlind(attacker) as BoostVisual;

    }
}
