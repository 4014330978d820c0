/*
 * Turns local player input into command hashtables keyed by byte codes and passes each one to
 * SendCommand, which derived dispatchers implement. Initialize must run first: it finds the Hero,
 * stores it in the shared hero field and hooks the draw-catcher, target, respawn and blink events.
 * Those events drive drawn-skill casts, selection and the camera. Each command method puts its
 * action code under key 2 plus its own arguments, and many also clear the hero's predicted path or
 * raise onCommandEvent. Skills and item skills are locked locally for half a second after use.
 */
using System.Collections;
using System.Collections.Generic;
using Assets._Controllable.BasicEntity;
using Assets._Controller.Dispatcher;
using Assets._Debug;
using Assets._Inventory.New;
using Assets._Network;
using Codes = Assets._Network.Codes;
using ExitGames.Client.Photon;
using Pathfinding;
using UnityEngine;
using Assets._Client;
using Assets._Controller;
using Hashtable = ExitGames.Client.Photon.Hashtable;

public abstract class HeroInputDispatcher : MonoBehaviour, IHeroInputDispatcher
{
    /// <summary>
    /// EmptySkillParams calls Clear on this object before each wrapper fills it, so the wrappers
    /// all work from this one field.
    /// </summary>
    public SkillParams skillParams = new SkillParams();

    /// <summary>
    /// This event is firing when some action occur - execution specific moves.
    /// Subscribe to this event in your class and implement some actions.
    /// </summary>
    public event OnControllerCommand onCommandEvent {
        // Forwards to the private onCommand delegate, which OnCommandEvent invokes.
        add { onCommand += value; }
        remove { onCommand -= value; }
    }

    /// <summary>
    /// Method pack data and send it to server.
    /// Must be overriden in derived class to provide correct behaviour
    /// </summary>
    /// <param name="data">
    /// Data which will be send to command executor
    /// </param>
    protected abstract void SendCommand(Hashtable data);

    /// <summary>
    /// Assigned in Initialize; most command methods dereference it, so they need Initialize to have
    /// run.
    /// </summary>
    protected IHeroControllable hero;
    /// <summary>
    /// Filled lazily by the Player property.
    /// </summary>
    private IPlayer player;
    private OnControllerCommand onCommand;
    /// <summary>
    /// Last joystick direction sent. It starts as Vector2.zero, so an idle stick sends nothing
    /// until it first moves.
    /// </summary>
    private Vector2 lastJoyDir;

    /// <summary>
    /// Unique method for each dispatcher which must be called after dispatcher
    /// is created. In this method hero must be found and bind to this class.
    /// You can initialize dispatcher state or the beginning of the game.
    /// </summary>
    public virtual void Initialize()
    {
        // Removing before adding keeps a repeated Initialize from subscribing a handler twice,
        // which would cast each drawn skill twice.
        DrawSkillCatcher.instance.onDrawEnd -= UseDrawedLineSkillOrAreaTarget;
        DrawSkillCatcher.instance.onDrawEnd += UseDrawedLineSkillOrAreaTarget;

        DrawSkillCatcher.instance.onDrawCurveEnd -= UseDrawedCurveSkill;
        DrawSkillCatcher.instance.onDrawCurveEnd += UseDrawedCurveSkill;

        Hero temp;
        // With a parent, the Hero is searched among the parent's children, so a dispatcher placed
        // beside the hero finds it; otherwise only this object's own subtree is searched.
        if (transform.parent != null)
        {
            temp = transform.parent.GetComponentInChildren<Hero>();

        }
        else
        {
            temp = transform.GetComponentInChildren<Hero>();
        }
        // A Hero must be found here, since temp is dereferenced right below.
        hero = temp;
        temp.onAttackTargetChanged -= TargetChanged;
        temp.onAttackTargetChanged += TargetChanged;
        temp.onRespawn -= OnRespawn;
        temp.onRespawn += OnRespawn;
        temp.onTeleportBlinked -= hero_onTeleportBlinked;
        temp.onTeleportBlinked += hero_onTeleportBlinked;

        if (!NetworkManager.instance.Spectator)
        {
            // Outside spectator mode, the hero's clickable object is shrunk to a thousandth of its
            // size on each axis.
            temp.LocalEntity.clickableObject.transform.localScale = new Vector3(0.001f, 0.001f, 0.001f);
        }
    }

    private void hero_onTeleportBlinked(IHeroControllable entity)
    {
        CameraController.instance.SmoothLookAtPoint(entity.FixedPosition);
    }

    private void OnRespawn(IEntityControllable entity)
    {
        // A manual respawn centres the camera on the entity's current position; otherwise it goes
        // to the spawn point.
        if (entity.IsManualRespawning)
        {
            CameraController.instance.SmoothLookAtPoint(entity.Position); 
        }
        else
        {
            CameraController.instance.SmoothLookAtPoint(entity.SpawnPoint); 
        }
        
        StartCoroutine(ForceCamFollowOnRespawn(entity));
    }

    private IEnumerator ForceCamFollowOnRespawn(IEntityControllable entity)
    {
        // Five waits of 0.1 seconds keep re-centring the camera on the entity's position for about
        // half a second after respawn.
        for(int i = 0; i < 5; ++i)
        {
            yield return new WaitForSeconds(0.1f);
            CameraController.instance.SmoothLookAtPoint(entity.Position);
        }
    }

    public T GetEntityComponent<T>() where T : Component
    {
        // Checks this object first, then the parent, and returns null when neither has a T.
        T comp = gameObject.GetComponent<T>();
        if (comp == null && transform.parent != null && transform.parent.gameObject != null)
        {
            comp = transform.parent.gameObject.GetComponent<T>();
        }
        return comp;
    }

    public IHeroControllable Hero { get { return hero; } }

    private void TargetChanged(IAttackerControllable attacker, IEntityControllable target)
    {
        // Reselects when the selection differs and there is either a new target or a hidden
        // selection marker. Example: if the target becomes null while a visible selection exists,
        // the condition fails and only ClearSelection below runs.
        if (SelectionManager.instance.SelectedEntity != target 
            && (target != null
                || !SelectionManager.instance.SelectedEntity.LocalEntity.isSelectionVisible))
        {
            SelectionManager.instance.Select(target, true);
        }
        if (target == null)
        {
            SelectionManager.instance.ClearSelection();
        }
    }

    protected virtual void OnDestroy()
    {
        // Unity's bool conversion treats a destroyed object as false, so handlers are not removed
        // from a catcher that is already gone.
        if (DrawSkillCatcher.instance)
        {
            DrawSkillCatcher.instance.onDrawEnd -= UseDrawedLineSkillOrAreaTarget;
            DrawSkillCatcher.instance.onDrawCurveEnd -= UseDrawedCurveSkill;
        }
    }

    public void OnJoystickMove()
    {
        var playerDir = InputManager.Controller.Joystick.MoveDirection;
        // On a pad with attack held and an entity selected, any stick deflection whose |x|+|y|
        // exceeds 0.1 is zeroed, so the hero is not moved. Example: (0.3, 0) gives 0.3 > 0.1 and
        // is sent as zero.
        if (InputManager.InputType == InputType.Pad && Singleton<InputManager>.instance.padController.IsAttackPressed
            && Singleton<SelectionManager>.instance.SelectedEntity != null && (Mathf.Abs(playerDir.x) + Mathf.Abs(playerDir.y) > 0.1f))
        {
            playerDir = Vector2.zero;
        }
      
        // Sending only on change keeps a steady stick from producing a command on every call;
        // Vector2 equality uses Unity's approximate comparison.
        if (lastJoyDir == playerDir)
        {
            return;
        }

        Hashtable data = new Hashtable();
        // Keys 18 and 19 carry the direction and whether the joystick is in use.
        data[(byte)2] = Codes.CommandAction.MoveJoystick;
        data[(byte)18] = playerDir;
        data[(byte)19] = InputManager.Controller.Joystick.IsUsed;

        SendCommand(data);
        // A zeroed direction is also remembered, so the next non-zero direction counts as a change
        // and is sent.
        lastJoyDir = playerDir;

        hero.PredictedPath = null;
        OnCommandEvent();
    }

    public void OnCommandEvent()
    {
        if (onCommand != null) 
            onCommand();
    }

    public IEntityControllable GetEntity()
    {
        return hero;
    }

    /// <summary>
    /// Instant Teleport to the location of mouse cursor
    /// </summary>
    public void Teleport()
    {
        // Nothing is sent when the hero cannot teleport. While ThiefMode is set, a 1.5-second HUD
        // message is shown instead.
        if (!hero.CanTeleport) return;
        if (hero.ThiefMode)
        {
            GUIManager.instance.GameLayout.HUDQuickMessage.Show(1.5f, "You cannot teleport while you hold intel!");
            return;
        }
        hero.PredictedPath = null;
        SelectionManager.instance.ClearSelection();
        Hashtable data = new Hashtable();
        data[(byte)2] = Codes.CommandAction.Teleport;
        SendCommand(data);
    }

    public void MoveToPositionOnMap(Vector3 pos)
    {
        Hashtable data = new Hashtable();
        data[(byte)2] = Codes.CommandAction.MoveToPositionOnMap;
        // Key 3 holds the world target. The selection is cleared after sending.
        data[(byte)3] = pos;
        SendCommand(data);
        SelectionManager.instance.ClearSelection();
        hero.PredictedPath = null;
    }

    public void MoveToObjectOnMap(GameObject gameObj)
    {
        MoveToPositionOnMap(gameObj.transform.position);
    }

    public void AttackOrFollow(Entity entity, bool b = true)
    {
        Hashtable data = new Hashtable();
        data[(byte)2] = Codes.CommandAction.AttackOrFollow;
        // Key 4 holds the target entity's Id.
        data[(byte)4] = entity.Id;
        SendCommand(data);
        OnCommandEvent();
        hero.PredictedPath = null;
    }

    public SkillParams EmptySkillParams
    {
        get
        { 
            // Each read calls Clear on the shared skillParams, wiping values an earlier wrapper
            // set on it.
            return skillParams.Clear();
        }
    }

    /// <summary>
    /// Generic method for all "Use" methods.
    /// </summary>
    /// <param name="skill"></param>
    /// <param name="param"></param>
    public void UseSkill(Skill skill, SkillParams param = null)
    {
        Hashtable data = new Hashtable();
        data[(byte)2] = Codes.CommandAction.UseSkill;
        data[(byte)7] = skill.Type;
        data[(byte)5] = skill.MyId;
        // The action, type and id keys are filled first, but a failed check returns before
        // anything is sent or locked.
        if (!CheckParams(skill, param))
        {
            return;
        }
        if (param != null)
        {
            if (param.targetEntity != null)
            {
                data[(byte)4] = param.targetEntity.Id;
            }
            // Vector3.zero marks a position field as unset, so only non-zero positions get keys
            // 11, 8 and 9.
            if (param.targetPosition != Vector3.zero)
            {
                data[(byte)11] = param.targetPosition;
            }
            if (param.startPosition != Vector3.zero)
            {
                data[(byte)8] = param.startPosition;
            }
            if (param.endPosition != Vector3.zero)
            {
                data[(byte)9] = param.endPosition;
            }
            if (param.points != null)
            {
                data[(byte)10] = param.points;
            }
        }
        InputManager.Controller.CurrentTargetSkill = null;

        // The lock is lifted by UnlockSkillLocally after 0.5 seconds, regardless of any server
        // reply.
        skill.LocallyLocked = true;
        StartCoroutine(UnlockSkillLocally(skill));
        SendCommand(data);
        OnCommandEvent();
    }

    private IEnumerator UnlockSkillLocally(Skill skill)
    {
        yield return new WaitForSeconds(0.5f);
        skill.LocallyLocked = false;
    }

    /// <summary>
    /// A non-null param must carry the field its targeting type needs: both endpoints for Line, a
    /// target position for Pos, points for Curve and a target entity for Entity; other types pass.
    /// A null param passes only for TargetType.None. Each failure logs an error and returns false.
    /// </summary>
    private bool CheckParams(Skill skill, SkillParams param)
    {
        if (param != null)
        {
            if (skill.TargetingType == Skill.TargetType.Line)
            {
                if (param.startPosition == Vector3.zero || param.endPosition == Vector3.zero)
                {
                    Debug.LogError("Skill cast error Line skill:" + skill.SkillName);
                    return false;
                }
            }
            if (skill.TargetingType == Skill.TargetType.Pos)
            {
                if (param.targetPosition == Vector3.zero)
                {
                    Debug.LogError("Skill cast error Pos skill:" + skill.SkillName);
                    return false;
                }
            }
            if (skill.TargetingType == Skill.TargetType.Curve)
            {
                if (param.points == null)
                {
                    Debug.LogError("Skill cast error Curve skill:" + skill.SkillName);
                    return false;
                }
            }
            if (skill.TargetingType == Skill.TargetType.Entity)
            {
                if (param.targetEntity == null)
                {
                    Debug.LogError("Skill cast error Entity skill:" + skill.SkillName);
                    return false;
                }
            }
        }
        else
        {
            if (skill.TargetingType != Skill.TargetType.None)
            {
                Debug.LogError("Skill cast error skill: " + skill.SkillName);
                return false;
            }
        }
        return true;
    }

    public void UseSkill(Skill skill, IEntityControllable target)
    {
        // EmptySkillParams has just cleared the shared object, so only the target entity is set
        // when UseSkill reads it.
        SkillParams p = EmptySkillParams;
        p.targetEntity = target;
        UseSkill(skill, p);
    }

    public void UsePositionSkill(Skill skill, Vector3 targetPosition)
    {
        SkillParams p = EmptySkillParams;
        p.targetPosition = targetPosition;
        UseSkill(skill, p);
    }

    public void UseDrawedLineSkillOrAreaTarget(Skill skill, Vector3 beg, Vector3 end)
    {
        // A MyId of -1 makes the drawn input be dropped.
        if (skill == null || skill.MyId == -1) return;

        try // fix the whole raycast bs skillshot stop issue
        {
            Vector3 origEnd = end;
            // Only the first A* graph is tested; if it is not raycastable, the drawn end is kept.
            var graph = (AstarPath.active.graphs[0] as IRaycastableGraph);
            GraphHitInfo hitInfo;
            // If the segment hits an obstacle, end is pulled back along the drawn direction to the
            // hit distance measured in XZ. Example: beg (0,0,0), end (10,0,0) and a hit at (4,0,0)
            // give mag 4, so end becomes (4,0,0).
            if (graph != null && graph.Linecast(beg, end, null, out hitInfo))
            {
                var dist = beg - hitInfo.point;
                var mag = dist.MagnitudeXZ();
                if (mag > 0.1f)
                {
                    end = beg + (end - beg).normalized * mag;
                }
                else
                {
                    // A hit within 0.1 of the start leaves line skills untouched, but moves a Pos
                    // skill's target onto its start point.
                    if (skill.TargetingType == Skill.TargetType.Pos)
                    {
                        end = beg;
                    }
                }
            }
        }
        catch (System.Exception e)
        {
            // An exception in the graph test is logged, and the cast goes ahead with whatever end
            // had been set before it was thrown.
            Debug.LogError(e);
        }

        SkillParams p = EmptySkillParams;
        // Pos skills send only the end point as their target; every other type sends both
        // endpoints.
        if (skill.TargetingType == Skill.TargetType.Pos)
        {
            p.targetPosition = end;
        } 
        else
        {
            p.startPosition = beg;
            p.endPosition = end;
        }
        UseSkill(skill, p);
    }

    public void UseDrawedCurveSkill(Skill skill, List<Vector3> points)
    {
        if (skill == null) return;
        SkillParams p = EmptySkillParams;
        // The list is copied into an array, and an empty list still passes CheckParams because
        // only null points are rejected.
        p.points = points.ToArray();
        UseSkill(skill,p);
    }

    public void IncreaseSkillLvl(int skillSlot)
    {
        Hashtable data = new Hashtable();
        data[(byte)2] = Codes.CommandAction.IncreaseSkillLvl;
        data[(byte)6] = skillSlot;
        SendCommand(data);
    }

    /// <summary>
    /// Instructs hero to attack or follow next target of specific type. Checks
    /// all enemies in the radius of "visibility". Executor that handle this type of commands always 
    /// attack the closest target to hero.
    /// </summary>
    /// <param name="targetType"> Specify type of target which should be attacked or followed </param>
    public void AttackNextTarget(EType targetType)
    {
        Hashtable data = new Hashtable();
        data[(byte)2] = Codes.CommandAction.AttackNextTarget;
        // Key 12 carries the target type.
        data[(byte)12] = targetType;
        SendCommand(data);
    }

    /// <summary>
    /// Direction vector of hero in respect to x axis. Hero first attack enemy with specified
    /// type (specified in targetType parameter) which is on specific side of hero determined by target rotation angle.
    /// If there is no target on that side of hero, noting happen.
    /// </summary>
    /// <param name="targetType"> Type of target which should be attacked or followed </param>
    /// <param name="targetX"> X coordinate of mouse cursor </param>
    /// <param name="targetY"> Z coordinate of mouse cursor (in Unity Z axis is like Y in Math)</param>
    public void AttackNextTarget(EType targetType, float targetX, float targetY)
    {
        Hashtable data = new Hashtable();
        data[(byte)2] = Codes.CommandAction.AttackNextTargetInDirection;
        data[(byte)12] = targetType;
        // The cursor point is placed on the y = 0 plane and taken relative to the hero's position.
        var vec = new Vector3(targetX, 0, targetY) - hero.Position;
        // Atan2 covers -180° to 180°, so every side of the hero gives its own angle.
        var targetAngle = (float)(System.Math.Atan2(vec.z, vec.x) * 180f / System.Math.PI);
        // Example: a cursor 5 units along +z from the hero gives atan2(5, 0) = 90°; one along -x
        // gives 180°.
        data[(byte)21] = targetAngle;
        SendCommand(data);
    }

    public bool BuyItem(Assets._Common.Id id, VendorEntity vendor)
    {
        Hashtable data = new Hashtable();
        data[(byte)2] = Codes.CommandAction.BuyItem;
        // Key 13 holds the item id and key 16 the vendor's Id. The method returns true without
        // regard to the purchase outcome.
        data[(byte)13] = id.Value;
        data[(byte)16] = vendor.Id;
        SendCommand(data);
        return true;
    }

    public bool UseItem(Assets._Common.Id id, int slotIndex, SkillParams param = null)
    {
        Hashtable data = new Hashtable();
        data[(byte)2] = Codes.CommandAction.UseItem;
        data[(byte)13] = id.Value;
        data[(byte)17] = slotIndex;
        // Targeting keys follow the same scheme as UseSkill, but without CheckParams, and the
        // pending target skill and item slot are reset only when params are given.
        if (param != null)
        {
            if (param.targetEntity != null)
            {
                data[(byte)4] = param.targetEntity.Id;
            }
            if (param.targetPosition != Vector3.zero)
            {
                data[(byte)11] = param.targetPosition;
            }
            if (param.startPosition != Vector3.zero)
            {
                data[(byte)8] = param.startPosition;
            }
            if (param.endPosition != Vector3.zero)
            {
                data[(byte)9] = param.endPosition;
            }
            if (param.points != null)
            {
                data[(byte)10] = param.points;
            }
            InputManager.Controller.CurrentTargetSkill = null;
            InputManager.Controller.SlotWithSkillItem = null;
        }

        // The hero's local entity is cast to Hero and its inventory to ConsumableInventory, so
        // both must have those types.
        var inv = (ConsumableInventory)((Hero)this.Hero.LocalEntity).ConsumableInventory;
        var slot = (ItemSlot)inv.GetSlot(slotIndex);
        if (slot != null)
        {
            var item = (Item)slot.Item;
            // Only an item with an active skill gets the half-second local lock.
            if (item != null && item.ActiveSkill != null)
            {
                item.ActiveSkill.LocallyLocked = true;
                StartCoroutine(UnlockSkillLocally(item.ActiveSkill));
            }
        }

        SendCommand(data);
        OnCommandEvent();
        return true;
    }

    public void RemoveSkillInQueue()
    {
        Hashtable data = new Hashtable();
        data[(byte)2] = Codes.CommandAction.RemoveSkillInQueue;
        SendCommand(data);
        OnCommandEvent();
    }

    public void SetSlashScreenCounter(int count)
    {
        Hashtable data = new Hashtable();
        data[(byte)2] = Codes.CommandAction.SlashScreenCounter;
        data[(byte)22] = count;
        SendCommand(data);
    }

    public virtual void UpdateDispatcher()
    {
        // While a curve skill is being drawn with the joystick and the hero is running, a move to
        // the hero's own position is sent.
        if (DrawSkillCatcher.instance.IsDrawingCurveSkillStarted && DrawSkillCatcher.instance.DrawingMethod == DrawingMethod.Joystick
            && hero.State == EntityState.Run)
        {
            MoveToPositionOnMap(hero.Position);
        }
    }

    public IPlayer Player {
        get
        {
            // Fetched once and cached; while LocalPlayer is null, each access asks again.
            if (player == null)
                player = NetworkManager.instance.LocalPlayer;
            return player;
        }
    }

    public void PickUpDrop(Drop drop)
    {
        DebugManager.LogCommand(this, null, DebugManager.LogType.Log);
    }

    private void SendSkillCommand(Skill skill, Hashtable data)
    {
        data[(byte)5] = skill.MyId;
        if (skill.MyId == -1)
        {
            data[(byte)15] = skill.SkillName;
            DebugManager.LogError("Invalid use of OneTimeSkill", null, null);
        }
        SendCommand(data);
        DebugManager.LogWarning("Deprecated use of skill command", null, null);
    }
}
