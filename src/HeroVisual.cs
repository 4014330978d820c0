/*
 * Drives a hero's on-screen and audio feedback in a Unity scene. Initialize casts the entity to
 * Hero and, on the first call only, subscribes handlers for level-up, voice, cast start, teleport
 * start, gold gain and teleport blink. Boost, support and state-change reactions come from
 * base-class overrides. State changes switch the hero between its main and dissolve materials and
 * toggle shadows, and teleports add an attached effect plus, for the local player's hero, a
 * channeling bar. Healing-tower boosts and heals spawn effects that follow the hero, and repeat
 * triggers reset the live effect instead of stacking new ones.
 */
using System;
using Assets._Controllable._EntityPreferences;
using Assets._Controllable.BasicEntity;
using Assets._Manager;
using UnityEngine;

public class HeroVisual : MoverVisual
{
    /// <summary>
    /// The entity passed to Initialize, cast to Hero; every handler reads it.
    /// </summary>
    private Hero hero;

    /// <summary>
    /// Last time outlining was updated
    /// </summary>
    private float lastOutliningUpdate;

    /// <summary>
    /// Healing-tower heal effect, kept so a repeat heal resets it instead of spawning another.
    /// </summary>
    private Autodestroy lastHealingSpotAutodestroy;

    /// <summary>
    /// Healing-tower armor effect, cleared by OnInvulerabilityDestroy when it destroys itself, so
    /// the next boost spawns a new one.
    /// </summary>
    private Autodestroy lastHealingSpotArmorAutodestroy;


    /// <summary>
    /// Current silence effect; a new one is made only after this one is back in the pool.
    /// </summary>
    private BoostVisual lastSilenceVisual;
    /// <summary>
    /// Guards the event subscriptions, so repeated Initialize calls on the same component do not
    /// subscribe the handlers twice.
    /// </summary>
    private bool inited;
    /// <summary>
    /// Teleport effect instance parented to the hero, destroyed when the hero leaves the teleport
    /// state.
    /// </summary>
    private Transform teleportObject;


    public override EntityVisual Initialize(Entity entity, EntityInitValues initVals)
    {
        // The cast throws InvalidCastException if the entity is not a Hero.
        hero = (Hero) entity;
        base.Initialize(entity, initVals);

        if (!inited)
        {
            hero.onLevelUp += OnLevelUp;
            hero.onVoiceRecieve += OnVoiceRecieve;
            hero.onCastStart += OnCastStart;
            hero.onTeleportStart += OnTeleportStart;
            hero.onGetGoldFromEnemy += OnGoldGain;

            hero.onTeleportBlinked += OnTeleportBlinked;

        }
        inited = true;
        return this;
    }

    protected override void Update()
    {
        base.Update();

        OutliningUpdate();
    }

    public override void OnUpdateRendering(IEntityControllable ientity)
    {
        base.OnUpdateRendering(ientity);
    }

    private void OnCastStart(IHeroControllable ihero)
    {
        if (hero.Audio != null)
        {
            hero.Audio.PlayCast();
        }
    }

    public void OutliningUpdate(bool force = false, int  forceSelectedMat = -1)
    {
        if (lastOutliningUpdate+ 0.5f < Time.time && !force)
        {
            return;
        }
        lastOutliningUpdate = Time.time;
        // Any exception from the material swap is logged rather than thrown, so the caller keeps
        // running.
        try
        {
            // Alive heroes get the main material and dead ones the dissolve material.
            // forceSelectedMat overrides this: 0 chooses main, and any other value except -1
            // chooses dissolve.
            bool isSelected = true;
            if (hero.State != EntityState.Dead)
            {
                isSelected = true;

            }
            else
            {
                isSelected = false;
            }
            if(forceSelectedMat != -1)
            {
                isSelected = forceSelectedMat == 0;
            }
            if (hero.MainRendererComponent != null)
            {
                if (isSelected)
                {
                    hero.MainRendererComponent.SetMainMaterial();
                }
                else
                {
                    hero.MainRendererComponent.SetDissolveMaterial();
                }
            }
        }
        catch (Exception e)
        {
            Debug.LogError(e);
        }
    }

    protected void OnLevelUp(IEntityControllable entity)
    {
        // The level-up effect plays only for a hero that is alive, visible and not world-banned.
        if (entity.State != EntityState.Dead && entity.IsVisible &&
            hero.IsWorldBaned == false)
        {
            EffectManager.LevelUp(entity.Trans);
        }
    }

    protected override void OnBoostRecieve(IEntityControllable sender, EntityBoost boost)
    {
        base.OnBoostRecieve(sender, boost);
        switch (boost.type)
        {
            case BoostType.Silenced:
                // A new silence effect is made only when there is none or the last one has gone
                // back to the pool, and only for a negative boost; otherwise nothing is shown.
                if (lastSilenceVisual == null ||
                    lastSilenceVisual.IsInPool)
                {
                    if (!boost.isPositive)
                        lastSilenceVisual = EffectManager.SetSilence(hero);
                }
                break;
            case BoostType.Armor:
                // Only armor boosts owned by a healing tower show an effect.
                if (boost.Owner.EntityType == EType.HealingTower)
                {
                    if (lastHealingSpotArmorAutodestroy == null)
                    {
                        Transform fx;
                        fx = EffectManager.CreateFxEffect<Transform>(
                            boost.Owner.LocalEntity.DataPackage.effectPack.FindEffectPrefab(EntityDataEffectType.HealingSpotArmorEffect), EffectManager.instance.trans, hero.Position,
                            hero.Rotation);
                        // The effect follows the hero, using a component already on the prefab
                        // when present instead of adding a second one.
                        var follow = fx.GetComponent<PositionFollow>() ?? fx.gameObject.AddComponent<PositionFollow>();
                        follow.target = hero.Trans;

                        lastHealingSpotArmorAutodestroy = fx.GetComponent<Autodestroy>() ?? fx.gameObject.AddComponent<Autodestroy>();
                        // Lives as long as the boost is active.
                        lastHealingSpotArmorAutodestroy.liveTime = boost.activeTime;
                        // The callback clears the field, so the next boost spawns a fresh effect
                        // instead of calling Reset on a destroyed one.
                        lastHealingSpotArmorAutodestroy.onAutoDestroy += OnInvulerabilityDestroy;
                    }
                    else
                    {
                        // A repeat boost while the effect is alive calls Reset on it instead of
                        // spawning another.
                        lastHealingSpotArmorAutodestroy.Reset();
                    }
                }
                break;
        }
    }

    private void OnInvulerabilityDestroy(GameObject arg1, Autodestroy arg2)
    {
        lastHealingSpotArmorAutodestroy = null;
    }

    protected override void OnRecieveSupport(IEntityControllable ientity, float heal, IAttackerControllable supporter,
        Skill skill)
    {
        base.OnRecieveSupport(ientity, heal, supporter, skill);
        // Heals from a healing tower show an effect that lasts 1.1 s.
        if (supporter.EntityType == EType.HealingTower)
        {
            // With no destroy callback here, IsInPool tells whether the stored effect is still
            // live; a live one is reset instead of replaced.
            if (lastHealingSpotAutodestroy == null || lastHealingSpotAutodestroy.IsInPool)
            {
                Transform oldEffect;
                oldEffect = EffectManager.CreateFxEffect<Transform>
                    (supporter.LocalEntity.DataPackage.effectPack.FindEffectPrefab(EntityDataEffectType.HealingSpotEffect), EffectManager.instance.trans, hero.Position,
                        hero.Rotation);

                var follow = oldEffect.GetComponent<PositionFollow>() ?? oldEffect.gameObject.AddComponent<PositionFollow>();
                follow.target = hero.Trans;

                lastHealingSpotAutodestroy = oldEffect.GetComponent<Autodestroy>() ?? oldEffect.gameObject.AddComponent<Autodestroy>();
                lastHealingSpotAutodestroy.liveTime = 1.1f;
            }
            else
            {
                lastHealingSpotAutodestroy.Reset();
            }
        }
    }

    protected void OnVoiceRecieve(IHeroControllable ihero)
    {
        // The minimap effect is shown only when the screener and its effect drawer exist.
        if (MinimapScreener.instance && MinimapScreener.instance.effectDrawer)
        {
            SetupMinimapEffect(MinimapScreener.instance.voiceSignEffect, 1);
        }
    }

    private void OnTeleportStart(IHeroControllable ihero, EntityState before)
    {
        if (hero.Audio != null)
        {
            hero.Audio.PlayTeleport();
        }
    }

    protected override void OnStateChange(EntityState before, EntityState after, IEntityControllable entity)
    {
        base.OnStateChange(before, after, entity);

        // Death forces the dissolve material (1) and turns off shadows; leaving death forces the
        // main material (0) and turns shadows back on.
        if (after == EntityState.Dead)
        {
            //change outlining for dead hero
            OutliningUpdate(true, 1);
            //Disable shadows for dead hero
            hero.MainRenderer.castShadows = false;
        }
        if (before == EntityState.Dead)
        {
            //restore outlining after death
            OutliningUpdate(true, 0);
            //Enable shadows again after death
            hero.MainRenderer.castShadows = true;
        }

        // Leaving teleport removes the effect object and, for the local player's hero only, stops
        // the channeling bar.
        if (before == EntityState.Teleport)
        {
            if (teleportObject)
            {
                GameObject.Destroy(teleportObject.gameObject);
            }
            if (PlayerManager.instance.LocalHero != null && hero.Id == PlayerManager.instance.LocalHero.Id)
            {
                PersistentSingleton<GUIManager>.instance.GameLayout.ChannelingHUDItem.StopChanneling(TextureManager.instance.GetTexture(TextureManager.TeleportTexture)); 
            }
        }
        // Entering teleport spawns the prefab as a child at the hero's origin and, for the local
        // hero, starts the channeling bar for TeleportCastTime.
        if (after == EntityState.Teleport && hero.teleportPrefab)
        {
            teleportObject = Instantiate(hero.teleportPrefab) as Transform;
            teleportObject.parent = hero.Trans;
            teleportObject.localPosition = Vector3.zero;
            if (PlayerManager.instance.LocalHero != null && hero.Id == PlayerManager.instance.LocalHero.Id)
            {
                PersistentSingleton<GUIManager>.instance.GameLayout.ChannelingHUDItem.StartChanneling(hero.TeleportCastTime, TextureManager.instance.GetTexture(TextureManager.TeleportTexture)); 
            }
        }
    }

    private void OnGoldGain(IEntityControllable victim, float value, IHeroControllable receiver)
    {
        // The gold effect plays at the victim, not at the receiving hero.
        EffectManager.instance.CreateGoldSquirt(victim);
    }

	private void OnTeleportBlinked(IHeroControllable obj)
	{
		// The post-teleport effect is placed at the hero's position with no rotation and is not
		// parented to the hero.
		if (hero.postTeleportPrefab)
		{
			EffectManager.CreateFxEffect<Transform>(hero.postTeleportPrefab,
											EffectManager.Transform, hero.Position, Quaternion.identity);
		}
	}
}
