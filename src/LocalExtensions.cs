/*
 * Converts between Vector3 and Vector2 by taking the x/z or x/y axes, and reports an entity's
 * speed, which is nonzero only for a running Mover.
 */
using UnityEngine;
using Assets._Controllable.BasicEntity;

static class LocalExtensions 
{
	public static Vector2 ToVec2XZ(this Vector3 v3)
	{
		return new Vector2(v3.x, v3.z);
	}

	public static Vector2 ToVec2XY(this Vector3 v3)
	{
		return new Vector2(v3.x, v3.y);
	}

	public static Vector3 ToVec3xz(this Vector2 v2)
	{
		return new Vector3(v2.x, 0, v2.y);
	}

	public static float GetSpeed(this Entity e)
	{
		var mover = e as Mover;
		
		if (mover != null && mover.State == EntityState.Run)
		{
			return mover.MoveSpeed;
		}

		return 0;
	}
}
