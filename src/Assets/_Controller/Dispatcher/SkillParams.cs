/*
 * Holds the target data for one skill use, as an entity, a position, a start and end line, or a
 * curve of points, and can be reset with Clear for reuse. MovePosition picks the first of these
 * that is set.
 */
using Assets._Controllable.BasicEntity;
using UnityEngine;

namespace Assets._Controller.Dispatcher
{
	public class SkillParams
	{
		public SkillParams ()
		{
			Clear ();
		}

		public IEntityControllable targetEntity;

		public Vector3 targetPosition;

		public Vector3 startPosition;

		public Vector3 endPosition;

		public Vector3[] points;

		public Vector3 MovePosition {
			get {
				// The zero vector means "unset", so a real target at the world origin is skipped;
				// for example, a zero targetPosition with startPosition (3,0,2) returns (3,0,2).
				if (targetPosition != Vector3.zero) {
					return targetPosition;
				}

				if (startPosition != Vector3.zero) {
					return startPosition;
				}

				if (points != null && points.Length > 0) {
					return points [0];
				}

				return Vector3.zero;
			}
		}

		/// <summary>
		/// Returns the same instance so a reset can be chained with assignments; the constructor
		/// uses it to start from the unset state.
		/// </summary>
		public SkillParams Clear ()
		{
			targetEntity = null;
			targetPosition = Vector3.zero;
			startPosition = Vector3.zero;
			endPosition = Vector3.zero;
			points = null;
			return this;
		}

		public override string ToString ()
		{
			return "TargetE: " + targetEntity + "\ntargetPos:" + targetPosition + "\nstartPos:" + startPosition + "\nendPos:" + endPosition + "\npoints:" + points;
		}
	}
}
