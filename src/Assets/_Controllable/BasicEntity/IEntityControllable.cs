/*
 * Core contract for a controllable entity: taking hits and support, position, rotation and state,
 * team and enemy checks, range, sight and targeting tests, boosts, levels and experience,
 * morphing, animation and kill rewards. IMoverControllable extends IAttackerControllable, which
 * extends IEntityControllable, so every mover is also an attacker and an entity; it adds move
 * speed, joystick direction, predicted paths and the slide, bind and fly parameters. ExtendedState
 * flags go through InState and SetState, while KillState and RewardKillState classify an entity's
 * part in a kill and the reward it earns.
 */
using System;
using System.Collections.Generic;
using Assets._Client;
using Assets._Controller;
using Assets._Controllable._EntityPreferences;
using UnityEngine;
using Assets._Controllable.Hero;
using Assets._Controllable.Minion;
using Assets._Maps;
using Assets._Network;
using Assets._Network.Tools;
using QTree;

namespace Assets._Controllable.BasicEntity
{
    /// <summary>
    /// Values are powers of two so they combine: Fly | JoystickControlled is 3, and None means
    /// neither is set.
    /// </summary>
    [Flags]
    public enum ExtendedState : byte
    {
        None = 0,
        Fly = 1,
        JoystickControlled = 2,
    }

    public enum KillState
    {
        None,
        Killer,
        Assist,
        MinionKiller,
        MinionAssist,
        Victim,
        TowerKiller,
        TowerAssist,
        OnlyDeathCheck
    }

    /// <summary>
    /// Passed to GetGivenGold and GetGivenExp to pick the reward for a killer, an assisting entity
    /// or the whole team.
    /// </summary>
    public enum RewardKillState
    {
        Kill,
        Assist,
        Team
    }

    public interface IEntityControllable
    {
        /// <summary>
        /// A C# event can only be raised inside its declaring class; code elsewhere can only
        /// subscribe or unsubscribe.
        /// </summary>
        event Action<IEntityControllable> onDeath;     

        /// <summary>
        /// Both take the raw amount with its source entity and skill and return a float;
        /// CalculateHit has the same parameters.
        /// </summary>
        float ReceiveHit(float dmg, IAttackerControllable attacker, Skill skill);
        float ReceiveSupport(float heal, IAttackerControllable supporter, Skill skill);

        /// <summary>
        /// Position has a getter and setter while PositionNonSync is write-only; the same pairing
        /// recurs for StateSync and State, FixedPositionNonSync and FixedPosition, and the mover's
        /// target position and predicted path.
        /// </summary>
        Vector3 PositionNonSync { set; }
        Vector3 Position { get; set; }

        Vector2 QuadTreePosition { get; }

        EntityState StateSync { set; }
        EntityState State { get; set; }

        ExtendedState ExtendedState { get; set; }

        /// <summary>
        /// LastState and LastStateChangeTime are read-only here, so only implementations update
        /// them.
        /// </summary>
        EntityState LastState { get; }
        float LastStateChangeTime { get; }
        
        Entity LocalEntity { get; }
        IEntityControllable IEntity { get; }
        Team EntityTeam { get; }
        EType EntityType { get; set; }
        string EntityName { get; set; }
        /// <summary>
        /// Life has no setter here; LostLife is the settable health figure.
        /// </summary>
        float Life { get; }
        float LostLife { get; set; }

        float MaxLife { get; }
        float MaxBaseLife { get; }
        float LifeRegen { get; }
        float LifeRegenBase { get; }
        System.Random RandomGenerator { get; }
        List<EntityBoost> RegenBoosts { get; }
        List<EntityBoost> NonEffectBoosts { get; }
        List<EntityBoost> LifeBoosts { get; }
        IEnumerable<EntityBoost> AllCollectedBoosts { get; }
        float Armor { get; }
        float ArmorBase { get; }
        List<EntityBoost> ArmorBoosts { get; }

        float MagicResistance { get; }
        float MagicResistanceBase { get; }

        float VisibilityRange { get; }

        bool IsHypothermic { get; }

        int Lvl { get; }
        int Exp { get; set; }
        float ExpProgress { get; }
        int NextLevelExp { get; }

        Transform Trans { get; }
        int Id { get; }

        bool IsAlive { get; }
        bool IsBuilding { get; }
        bool IsMover { get; }
        void UpdateEntity(bool updateState = true);

        IEntityController Controller { get; }
        float Radius { get; set; }
        Quaternion Rotation { get; set; }
        Vector3 ShootOffset { get; }
        Transform ShootOffsetTransform { get; }
        Vector3 ShootStartPosition { get; }
        Transform HitTargetTransform { get; }

        bool Inited { get; }
        Texture2D Icon { get; set; }
        IAudioEntity Audio { get; }

        /// <summary>
        /// The last hitter and the last hero hitter are kept separately, each with its own hit
        /// time.
        /// </summary>
        IAttackerControllable LastHitter { get; set; }
        float LastHitTime { get; set; }

        IHeroControllable LastHeroHitter { get; set; }
        float LastHeroHitTime { get; set; }

        IAttackerControllable ComputeLastKiller();

        /// <summary>
        /// Obsolete with a message and no error flag, so each use compiles with a warning, not an
        /// error.
        /// </summary>
        [Obsolete("Use IsEnemy(Team)")] 
        Team TeamOfEnemy { get; }
        
        /// <summary>
        /// Two overloads test range to a point or to another entity; HasInVisibilityRange adds an
        /// optional margin defaulting to 0.
        /// </summary>
        bool HasInRange(Vector3 targetPoint, float range);
        bool HasInRange(IEntityControllable target, float range);
        bool HasInVisibilityRange(IEntityControllable target, float margin = 0);
        bool HasInLineOfSight(IEntityControllable target);

        bool CanTargetEnemy(IEntityControllable defender);
        bool IsEnemy(IEntityControllable defender);
        bool IsEnemyTeam(Team defenderTeam);

        bool IsTargetable { get; set; }
        bool IsTargetableBy(IEntityControllable attacker);

        bool IsForcedToMove { get; }
        bool IsSlidingOrFlying { get; }
        bool IsVisibleForEnemies { get; set; }

        float ChanceToBeSeen { get; }
        bool IsVisible { get; }
        bool Active { get; set; }

        Renderer MainRenderer { get; }
        BoundingRect BoundingRectangle { get; }

        Vector3 SpawnPoint { get; set; }

        SkinType SkinType { get; set; }

        Vector3 FixedPositionNonSync { get; set; }
        Vector3 FixedPosition { get; set; }

        float RespawnInterval { get; set; }

        IAttackerControllable Killer { get; set; }

        void OnBoostRecieve(Assets._Controllable._EntityPreferences.EntityBoost boost);
        void OnBoostRemove(Assets._Controllable._EntityPreferences.EntityBoost boost);

        /// <summary>
        /// Overload taking an IEntityControllable, separate from object.Equals.
        /// </summary>
        bool Equals(IEntityControllable other);
        /// <summary>
        /// T must be a reference type that implements IEntityControllable.
        /// </summary>
        T Cast<T>() where T : class, IEntityControllable;

        Vector2 GetIntersect2DPushDir(Vector2 pos, Vector3 moveV);

        void PostInitialize();
        /// <summary>
        /// Redeclaring ToString makes it part of the contract, though every object already has it.
        /// </summary>
        string ToString();
        void Reset();
        /// <summary>
        /// Morph takes a prefab transform and an expected morph time and returns a MorphEffect;
        /// UnMorph takes no arguments.
        /// </summary>
        MorphEffect Morph(Transform morphPrefab, float expectedMorhTime);
        void UnMorph();

        MorphEffect CurrentMorphEffect { get; }

        void SetTemporaryAnimationState(int stateId, float speed, float time);
        void SetAnimationState(int stateId, float speed);

        float GetGivenGold(RewardKillState rewardState);
        int GetGivenExp(RewardKillState rewardState);
        void FireOnDeath();
        float CalculateHit(float dmg, IAttackerControllable attacker, Skill skill);
        bool InState(ExtendedState stateMask);
        void SetState(ExtendedState state, bool value);

        ISendableList<DamageRedirectInfo> DamageRedirectList { get; }
        float SimpleShieldSummaryLife { get; }

        bool IsManualRespawning { get; set; }
    }

    /// <summary>
    /// Slide, bind and fly each come as a group of settable values, such as speeds, ranges,
    /// positions and stop times, alongside their own entry methods.
    /// </summary>
    public interface IMoverControllable : IAttackerControllable
    {
        void SmartMove(Vector3 target);
       
        float MoveSpeed { get; }
        float TurnSpeed { get; }
        bool IsSlowed { get; }
        bool IsSnared { get; }

        bool IsBleeding { get; }

        bool IsIncinerated { get; }

        Vector3 MoveTargetPosition { get; set; }
        Vector3 MoveTargetPositionNonSync { set; }

        Vector3 DirectionOfJoy { get; set; }

        bool IsJoystickInUse { get; }
        Vector3[] PredictedPath { get; set; }
        Vector3[] PredictedPathNonSync { set; }

        void ChangeOnlyTargetPosition(Vector3 pos);

        float MaxSlideTime { get; set; }
        Vector3 SlideV { get; set; }
        float SlideRangeLeft { get; set; }
        float TimeToStopSlide { get; set; }
        Vector3 SlidePosition { get; set; }

        float BindSpeed { get; set; }
        float BindRange { get; set; }
        Vector3 BindPosition { get; set; }
        float TimeToStopBind { get; set; }
        float TimeToStopFly { get; set; }

        float FlyStartTime { get; set; }

        float FlyOffset { get; set; }

        /// <summary>
        /// slideTime is 0.5 when omitted through this interface.
        /// </summary>
        void OnSlideToPosition(Vector3 pos, float slideTime = 0.5f);

        void OnBindToPos(Vector3 pos, float range, float slideSpeed, float time);

        void OnFlyOverGround(float yOffset, float time);

        List<EntityBoost> MoveSpeedBoosts { get; }
        float MoveSpeedBoostValue { get; }
        float MoveSpeedBaseValue { get; }

        void RotateTowardsNow(Vector3 dir);

        bool IsFlying { get; }
        bool IsFalling { get; set; }
    }
}
