/*
 * Holds the state a path follower shares with its subclasses: the mover and attacker it steers,
 * the cached waypoint list, the current waypoint index and the direction it is heading.
 * TargetPosition picks the attack target over the move target. GetComponent looks on this object
 * and then on its parent. Reset clears the path so that it is rebuilt.
 */
using System.Collections.Generic;

using Assets._Controllable.BasicEntity;

using UnityEngine;

namespace Assets._Network
{
	public class BaseEntityPath : MonoBehaviour
	{
		#region Constants
        protected float avoidCheckInterval = 0.1f;
        #endregion
        #region Members

        protected IMoverControllable mover;
		protected IAttackerControllable attacker;

		protected Vector3 targetDirection;

		protected float lastAvoidCheck;

		protected Vector3 avoidDir;
		protected float lastAvoidTime;
		protected int lastAvoidRot;

		protected float moveDistanceSqr;
		protected float expectedSqr;
		protected float expectedDistance;
		public float expectedMin;
		public float expectedMax = 1f;
		protected float pickNextWaypointDist;
		/// <summary>
		/// Starts at 1, because index 0 of a path is taken as the start point.
		/// </summary>
		public int currentWaypointIndex;
		#endregion

		protected List<Vector3> vPath;

		/// <summary>
		/// Uses the attack target while there is one, and the move destination otherwise.
		/// </summary>
		public Vector3 TargetPosition
		{
			get
			{
				return attacker.AttackTarget != null ? attacker.AttackTarget.Position : mover.MoveTargetPosition;
			}
		}

	    /// <summary>
	    /// Squared distance on the XZ plane only. For example, (0,5,0) and (3,0,4) give 9 + 16 =
	    /// 25.
	    /// </summary>
	    protected float XZSqrMagnitude(Vector3 a, Vector3 b)
	    {
	        float dx = b.x - a.x;
	        float dz = b.z - a.z;

	        return dx * dx + dz * dz;
	    }	    

		/// <summary>
		/// Searches this object and then its direct parent only. This hides
		/// Component.GetComponent&lt;T&gt; when called through this type.
		/// </summary>
		public T GetComponent<T>() where T : Component
		{
			T component = gameObject.GetComponent<T>();

			if (component == null && transform.parent != null && transform.parent.gameObject != null)
			{
				component = transform.parent.gameObject.GetComponent<T>();
			}

			return component;
		}

		/// <summary>
		/// Index 1 matches the lowest index that CalculateTargetPoint allows.
		/// </summary>
		public virtual void Reset()
		{
			vPath = null;
			targetDirection = Vector3.zero;
			currentWaypointIndex = 1;
		}
	}
}
