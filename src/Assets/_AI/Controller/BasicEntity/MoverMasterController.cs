using Assets._Controllable.BasicEntity;
using UnityEngine;

namespace Assets._AI.Controller.BasicEntity
{
    /// <summary>
    /// Master side of a unit that moves: it runs towards its move target or chases its attack
    /// target along the EntityPath, stops in reach or on arrival, and carries out the slides, binds
    /// and flights that skills force on it. The slave replays the same through NetworkEntityPath.
    /// </summary>
    public abstract class MoverMasterController : AttackerMasterController
    {
        /// <summary>
        /// How near the move target counts as arrived; the path stops steering at 0.316.
        /// </summary>
        public float arriveDistance = 0.4f;

        protected EntityPath pathFinding;

        protected abstract IMoverControllable Mover { get; }

        public override void Initialize()
        {
            pathFinding = GetEntityComponent<EntityPath>();

            base.Initialize();

            if (pathFinding != null)
                pathFinding.Initialize();
        }

        public override void Respawn(Vector3 pos)
        {
            Mover.MoveTargetPosition = pos;
            Mover.PredictedPath = null;
            if (pathFinding != null)
                pathFinding.Reset();

            base.Respawn(pos);
        }

        public override void UpdateController()
        {
            base.UpdateController();

            if (!Mover.IsAlive)
            {
                if (pathFinding != null)
                    pathFinding.canMove = false;
                return;
            }

            UpdateMovement();
            UpdateSlide();
            UpdateBind();
            UpdateFly();
        }

        /// <summary>
        /// Run while the attack (or followed) target is out of reach, while the joystick is held or
        /// while the move target is not reached; the path may move the unit in the same states the
        /// slave lets its path move it.
        /// </summary>
        protected virtual void UpdateMovement()
        {
            if (Mover.State != EntityState.Cast && Mover.State != EntityState.Attack && Mover.State != EntityState.Teleport)
            {
                var target = Mover.AttackTarget;
                // An ally is followed: the path goes where it is, up to attack range.
                if (target != null && !Mover.IsEnemy(target))
                    Mover.ChangeOnlyTargetPosition(target.Position);
                bool chasing = target != null && !Mover.HasInAttackRange(target);
                Vector3 toTarget = Mover.MoveTargetPosition - Mover.Position;
                toTarget.y = 0;
                bool away = target == null && toTarget.sqrMagnitude > arriveDistance * arriveDistance;

                if ((chasing || away || Mover.IsJoystickInUse) && !Mover.IsSnared && !Mover.IsStunned)
                    Mover.StateSync = EntityState.Run;
                else if (Mover.State == EntityState.Run)
                    Mover.StateSync = EntityState.Stay;
            }

            if (pathFinding == null)
                return;

            bool canMove = ((Mover.State == EntityState.Run) || ((Mover.State == EntityState.Cast) && (Mover.LastCastedSkill != null && Mover.LastCastedSkill.CanBeCastedInRun &&
                Mover.LastState == EntityState.Run))) && (!Mover.IsStunned && !Mover.IsSnared && !Mover.IsWorldBaned) || Mover.IsForcedToMove;
            if (canMove && !pathFinding.canMove)
                pathFinding.canSearch = true;
            pathFinding.canMove = canMove && !Mover.IsSlidingOrFlying;
        }

        protected float ServerTime
        {
            get { return Singleton<NetworkManager>.instance.ServerTimeInSeconds; }
        }

        public override void SlideToPosition(Vector3 pos, float slideTime = 0.5f)
        {
            Mover.SlidePosition = pos;
            Mover.SlideV = pos - Mover.Position;
            Mover.MaxSlideTime = slideTime;
            Mover.TimeToStopSlide = ServerTime + slideTime;
            Mover.OnSlideToPosition(pos, slideTime);
        }

        public override void BindToPos(Vector3 pos, float range, float slideSpeed, float time)
        {
            Mover.BindPosition = pos;
            Mover.BindRange = range;
            Mover.BindSpeed = slideSpeed;
            Mover.TimeToStopBind = ServerTime + time;
            Mover.OnBindToPos(pos, range, slideSpeed, time);
        }

        public override void FlyOverGround(float yOffset, float time)
        {
            Mover.TimeToStopFly = ServerTime + time;
            Mover.FlyOffset = yOffset;
            Mover.FlyStartTime = ServerTime;
            Mover.OnFlyOverGround(yOffset, time);
        }

        /// <summary>
        /// The unit covers SlideV in MaxSlideTime, never past the slide position, and keeps its
        /// move target where it is so it does not walk back. A stop time of 0 or -1 means none, and an
        /// ended one is set to -1 so the unit no longer counts as forced to move.
        /// </summary>
        protected void UpdateSlide()
        {
            if (Mover.TimeToStopSlide <= 0)
                return;
            if (Mover.TimeToStopSlide < ServerTime || Mover.MaxSlideTime < 0.0001f)
            {
                Mover.TimeToStopSlide = -1;
                return;
            }

            Vector3 left = Mover.SlidePosition - Mover.Position;
            left.y = 0;
            Vector3 translation = Mover.SlideV * Time.deltaTime / Mover.MaxSlideTime;
            translation.y = 0;
            Mover.SlideRangeLeft = left.magnitude;
            if (translation.sqrMagnitude > left.sqrMagnitude)
                translation = left;
            if (translation.sqrMagnitude < 0.000001f)
                return;

            Vector3 endPos = Mover.Position + translation;
            if (AstarPath.active != null)
            {
                Vector3 samplePosition = AstarPath.active.GetNearest(endPos).clampedPosition;
                if ((endPos - samplePosition).sqrMagnitude > 0.02f)
                    endPos = samplePosition;
            }
            endPos.y = Mover.IsFlying ? Mover.Position.y : Mathf.Max(HeightMap.GetHeight(endPos), Mover.Position.y - 2.0f);

            Mover.RotateTowardsNow(translation);
            Mover.Position = endPos;
            Mover.MoveTargetPosition = Mover.Position;
        }

        /// <summary>
        /// While bound the unit is pulled back whenever it strays further than the bind range.
        /// </summary>
        protected void UpdateBind()
        {
            if (Mover.TimeToStopBind <= 0)
                return;
            if (Mover.TimeToStopBind < ServerTime)
            {
                Mover.TimeToStopBind = -1;
                return;
            }

            Vector3 fromBind = Mover.Position - Mover.BindPosition;
            fromBind.y = 0;
            float distance = fromBind.magnitude;
            if (distance <= Mover.BindRange)
                return;

            float pull = Mathf.Min(distance - Mover.BindRange, Mover.BindSpeed * Time.deltaTime);
            Vector3 endPos = Mover.Position - fromBind / distance * pull;
            endPos.y = HeightMap.GetHeight(endPos);
            Mover.Position = endPos;
        }

        /// <summary>
        /// The height follows |sin| from 0 to 180 degrees across the flight, as on the slave.
        /// </summary>
        protected void UpdateFly()
        {
            if (Mover.TimeToStopFly <= 0)
                return;

            if (Mover.TimeToStopFly < ServerTime)
            {
                Mover.Position = new Vector3(Mover.Position.x, HeightMap.GetHeight(Mover.Position), Mover.Position.z);
                Mover.TimeToStopFly = -1;
            }
            else
            {
                Mover.Position = new Vector3(Mover.Position.x, HeightMap.GetHeight(Mover.Position) + Mover.FlyOffset * Mathf.Abs(Mathf.Sin((180 * (ServerTime - Mover.FlyStartTime) / (Mover.TimeToStopFly - Mover.FlyStartTime)) * Mathf.Deg2Rad)), Mover.Position.z);
            }
        }
    }
}
