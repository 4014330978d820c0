/*
 * Drives the look of a conquest point or lever entity from its capture state. Initialize casts the
 * entity to ConquestPoint and subscribes once to its capture-progress and last-capture-team
 * events. The handlers update the HUD, announcer, minimap pawn and the looping or one-shot capture
 * effects. Every frame, Update recolors the renderers by owning team, pushes a progress value to
 * their shaders, and shows the clickable object only while ping targeting is active. The local
 * player's team uses the west color and prefabs, while other teams use the east ones, and
 * disabling releases the looping effect and resets colors.
 */
using System.Collections;
using Assets._Client;
using Assets._Controllable.BasicEntity;
using Assets._Controller;
using Assets._Debug;
using Assets._Manager;
using UnityEngine;
using _GUI._Daikon.HUD;

public class ConquestVisual : AttackerVisual
{
    private ConquestPoint conquest;
    private Transform rendererTrans;
    private ConquestVFX conquestVFX;
    /// <summary>
    /// Looping effect shown while progress is above 0.9; paired with currentPoolableVFX, which
    /// releases it, and both are cleared together.
    /// </summary>
    private Transform currentCapturedVFX;
    private IPoolableEffect currentPoolableVFX;
    private Transform currentCaptureVFX;
    /// <summary>
    /// Time.time of the last UpdateCapture pass, used to throttle it.
    /// </summary>
    private float lastCaptureUpdate;
    /// <summary>
    /// Stays true after the first Initialize so repeated initializations do not subscribe the
    /// handlers twice.
    /// </summary>
    private bool inited;

    public override EntityVisual Initialize(Entity entity, EntityInitValues initVals)
    {           
        // Cast first; an entity that is not a ConquestPoint throws InvalidCastException here.
        conquest = (ConquestPoint)entity;
        base.Initialize(entity, initVals);
        if (!inited)
        {                                   
            conquest.onCaptureProgressChange += this.OnCaptureProgressChange;           
            conquest.onLastCaptureTeamChange += this.OnLastCaptureTeamChange;
        }       
        UpdatePawn();
        // The renderer's parent is the transform that the lever rotation in UpdateCapture turns.
        rendererTrans = conquest.MainRenderer.transform.parent;
        inited = true;
        return this;
    }

    protected override void Update()
    {
        base.Update();
        UpdateCapture();

        // Toggle clickable object depending whether ping target mode is active or not
        if (conquest.clickableObject == null)
        {
            return;
        }

        // SetActive is called only when the active state differs from the ping mode, so nothing is
        // toggled on frames where they already match.
        if (PingTargetManager.instance.IsCatchingTarget && !conquest.clickableObject.gameObject.activeSelf)
        {
            conquest.clickableObject.gameObject.SetActive(true);
        }
        else if (!PingTargetManager.instance.IsCatchingTarget && conquest.clickableObject.gameObject.activeSelf)
        {
            conquest.clickableObject.gameObject.SetActive(false);
        }
    }

    private void UpdateCapture()
    {
        // Runs at most once per 0.01 s; the timestamp is refreshed even when the method then
        // returns early.
        if (lastCaptureUpdate + 0.01f < Time.time)
        {
            lastCaptureUpdate = Time.time;
            if (conquest.MainRendererComponent.otherImportant == null)
            {
                return;
            }
            Color captureColor;
            // No team gives the neutral color, the local player's team the west color, and any
            // other team the east color.
            if (conquest.CurrentTeamColor == Team.None)
            {
                captureColor = Entity.noneColor;
            }
            else if (conquest.CurrentTeamColor == PlayerManager.instance.LocalHeroTeam)
            {
                captureColor = Entity.westColor;
            }
            else
            {
                captureColor = Entity.eastColor;
            }
            conquest.MainRenderer.material.SetColor("_Color", captureColor);
            if (conquest.MainRendererComponent.otherImportant.Count > 0)
            {
                foreach (Renderer renderer in conquest.MainRendererComponent.otherImportant)
                {
                    renderer.material.SetColor("_Color", captureColor);
                }
            }
            
            // While the point is still locked (LastCaptureTime plus LockTime not yet passed in
            // server time) progress is 0; after that it is 1 minus CaptureProgress, so a
            // CaptureProgress of 0.3 gives 0.7.
            float progress = conquest.LastCaptureTime + conquest.LockTime < NetworkManager.instance.ServerTimeInSeconds ? 1f - conquest.CaptureProgress : 0f;
            if (conquest.conquestType == ConquestPointType.Lever)
            {
                conquest.MainRenderer.material.SetFloat("_Progress", progress);
                // The lever's z angle is 180 times progress, so 0.7 gives 126 degrees;
                // Quaternion.Lerp clamps its t to 1, so with Time.time as t the rotation jumps
                // straight to the target once a second of play time has passed.
                Vector3 eularAngle =new Vector3(rendererTrans.localRotation.eulerAngles.x, rendererTrans.localRotation.eulerAngles.y, 180 * progress); 
                rendererTrans.localRotation = Quaternion.Lerp(rendererTrans.localRotation, Quaternion.Euler(eularAngle), Time.time);
            }
            else
            {
                // Non-lever points feed the main shader the inverse value, as does the renderer
                // with the mines crystal name; other renderers get progress itself.
                conquest.MainRenderer.material.SetFloat("_Progress", 1f - progress);
                if (conquest.MainRendererComponent.otherImportant.Count > 0)
                {
                    foreach (Renderer renderer in conquest.MainRendererComponent.otherImportant)
                    {
                        if (renderer.gameObject.name == "mines_crystal_conq_point")
                        {
                            renderer.material.SetFloat("_Progress", 1f - progress);
                        }
                        else
                        {
                            renderer.material.SetFloat("_Progress", progress);
                        }
                    }
                }
            }
            if (MinimapScreener.instance && MinimapScreener.instance.pawnDrawer)
            {
                MinimapScreener.instance.pawnDrawer.SetPawnSettings(pawnId,conquest,conquest.Position,captureColor,progress);
            }
        }
    }

    public override void UpdatePawn(bool forceHide = false)
    {
        if (!DebugManager.options[DebugOption.minimap])
        {
            return;
        }
    }

    private void InitConquestVFX()
    {
        if (conquestVFX == null && conquest != null)
        {
            conquestVFX = conquest.GetComponentInChildren<ConquestVFX>();
        }
    }

    /// <summary>
    /// Raised by the conquest point with its capture progress; at 0.9 or below any looping captured
    /// effect is released.
    /// </summary>
    protected void OnCaptureProgressChange(float progress)
    {
        if (PersistentSingleton<GUIManager>.instance.GameLayout && PersistentSingleton<GUIManager>.instance.GameLayout.HudConquest != null)
        {
            PersistentSingleton<GUIManager>.instance.GameLayout.HudConquest.SetProgress(conquest.CurrentTeamColor, progress, transform.position, conquest.CapturingTeam);
        }
        UpdatePawn();
        if (conquestVFX == null)
        {
            InitConquestVFX();
        }

        // Above 0.9 a looping captured effect is spawned once, using the prefab for the owning
        // team, and kept until progress drops or ownership changes.
        if (progress > 0.9f)
        {
            Transform prefab = PlayerManager.instance.LocalHeroTeam == conquest.CurrentTeamColor ? conquestVFX.westPrefabCaptured : conquestVFX.eastPrefabCaptured;
            if (prefab && !currentCapturedVFX)
            {
                Vector3 pos = conquest.Position;
                // The shoot offset transform, when present, replaces the entity position as the
                // spawn point.
                if (conquest.MainRendererComponent.shootOffsetTransform != null)
                {
                    pos = conquest.MainRendererComponent.shootOffsetTransform.position;
                }
                currentCapturedVFX = EffectManager.CreateFxEffect(prefab, EffectManager.instance.trans, pos, conquest.Rotation);
                // Gets the poolable component or adds one, so Release can be called on it later.
                currentPoolableVFX = currentCapturedVFX.GetComponent<IPoolableEffect>() ?? currentCapturedVFX.gameObject.AddComponent<IPoolableEffect>();                
            }
        }
        else
        {
            if (currentCapturedVFX)
            {
                currentPoolableVFX.Release();
                currentCapturedVFX = null;
                currentPoolableVFX = null;
            }
        }
    }

    protected void OnLastCaptureTeamChange(Team before, Team after)
    {        
        // Only a real change to a team other than None triggers the message, announcer, effects
        // and command audio; UpdatePawn runs in every case.
        if (before != after && after != Team.None)
        {                      
            PersistentSingleton<GUIManager>.instance.GameLayout.HUDGameMessage.AddMessage(after, GameMessageType.CONQUEST_CAPTURED);
            AudioManager.instance.PlayAnnouncer(AnnouncerAudioEventCode.CONQUEST_LOCKED);
            if(conquest.LockTime > 0)
            {
                // Reports the unlock once the lock time has elapsed and the point is no longer
                // locked.
                StartCoroutine(ConquestUnlockInfo(conquest.LockTime));
            }

            // Released first so the following OnCaptureProgressChange call spawns a fresh looping
            // effect chosen for the new owner.
            if (currentCapturedVFX)
            {
                currentPoolableVFX.Release();
                currentCapturedVFX = null;
                currentPoolableVFX = null;
            }

            Transform prefab = PlayerManager.instance.LocalHeroTeam == conquest.CurrentTeamColor ? conquestVFX.westPrefabOnCapture : conquestVFX.eastPrefabOnCapture;
            if (prefab)
            {
                Vector3 pos = conquest.Position;
                if (conquest.MainRendererComponent.shootOffsetTransform != null)
                {
                    pos = conquest.MainRendererComponent.shootOffsetTransform.position;
                }
                // One-shot effect at identity rotation; its transform is not kept.
                EffectManager.CreateFxEffect(prefab, EffectManager.instance.trans, pos, Quaternion.identity);
            }

            // Re-runs the progress handler with the current progress so the HUD and looping effect
            // match the new owner right away.
            OnCaptureProgressChange(conquest.CaptureProgress);
            conquest.Audio.PlayCommand();
        }
        UpdatePawn();
    }
	

    IEnumerator ConquestUnlockInfo(float time)
    {
        // Waits the lock time, then polls every 0.1 s until IsLocked turns false, so a lock
        // lasting past LockTime delays the message.
        yield return new WaitForSeconds(time);

        while (conquest.IsLocked)
        {
            yield return new WaitForSeconds(0.1f);
        }
        // The ConquestPoint type is named Conquest Point; every other type is labeled Lever.
        string conquestName = conquest.conquestType == ConquestPointType.ConquestPoint ? "Conquest Point" : "Lever";
        PersistentSingleton<GUIManager>.instance.GameLayout.HUDGameMessage.AddMessage(conquestName + " is UNLOCKED!", GameMessageType.CONQUEST_UNLOCKED);
        AudioManager.instance.PlayAnnouncer(AnnouncerAudioEventCode.CONQUEST_UNLOCKED);
    }

    protected override void OnDisable()
    {
        base.OnDisable();
        if (currentCapturedVFX)
        {
            currentPoolableVFX.Release();
            currentCapturedVFX = null;
            currentPoolableVFX = null;
        }
        // The main renderer and the other important renderers are reset to the neutral color, so
        // no team color remains while disabled.
        if (conquest.MainRenderer != null)
        {
            conquest.MainRenderer.material.SetColor("_Color", Entity.noneColor);
             
        }
        if (conquest.MainRendererComponent != null && conquest.MainRendererComponent.otherImportant != null && conquest.MainRendererComponent.otherImportant.Count > 0)
        {         
            foreach (var renderer in conquest.MainRendererComponent.otherImportant)
            {
                renderer.material.SetColor("_Color", Entity.noneColor);
            }
        }

    }

    protected override void OnStateChange(EntityState before, EntityState after, IEntityControllable entity)
    {
        base.OnStateChange(before, after, entity);
        if (after == EntityState.Dead)
        {            
            IHeroControllable hero = PlayerManager.instance.LocalHero;
            ArenaMinesCpDeath life = GetComponentInChildren<ArenaMinesCpDeath>();
            if (life != null && hero != null)
            {
                // Ally when the local hero's team made the last capture, None when nobody
                // captured, otherwise Enemy; the ally test comes first.
                life.StartDestruction(hero.EntityTeam == conquest.LastCaptureTeam ? ArenaMinesCpDeath.CaptureType.Ally : conquest.LastCaptureTeam == Team.None ? ArenaMinesCpDeath.CaptureType.None : ArenaMinesCpDeath.CaptureType.Enemy);
            }
            if (MinimapScreener.instance && MinimapScreener.instance.pawnDrawer)
            {
                // Clears the minimap pawn with a transparent color and zero progress.
                MinimapScreener.instance.pawnDrawer.SetPawnSettings(pawnId, conquest, conquest.Position, Color.clear, 0);                
            }
        }
    }
}
