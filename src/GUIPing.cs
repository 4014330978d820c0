/*
 * Shows a ping marker by picking one of three columns of the material's texture with a horizontal
 * texture offset. It hides or fades the renderer depending on whether the marker is pinged and
 * whether target catching is active.
 */
using Assets._Client;
using UnityEngine;

public class GUIPing : MonoBehaviour
{
	protected Material mat;

	private PingType currentType;

	private Transform trans;
	public Transform Trans
	{
		get
		{
			if (trans == null)
			{
				trans = transform;
			}
			return trans;
		}
	}

	public bool IsPinged
	{
		set
		{
			if (value)
			{
				SetVisible(true);
				SetAlpha(1f);
			}
			else
			{
				// When unpinged, Attack, Defend and Capture markers stay visible at half alpha
				// while PingTargetManager is catching a target. Every other case hides the
				// renderer.
				if ((currentType == PingType.Attack || currentType == PingType.Defend || currentType == PingType.Capture) &&
					Singleton<PingTargetManager>.instance.IsCatchingTarget)
				{
					SetAlpha(0.5f);
					SetVisible(true);
				}
				else
				{
					SetVisible(false);
				}
			}
		}
	}

	public void Awake()
	{
		mat = renderer.material;
	}

	private void SetAlpha(float alpha)
	{
		var color = mat.color;
		color.a = alpha;
		mat.color = color;
	}

	public void SetType(Team team, PingType type)
	{
		// A repeated call with the same type returns early even if the team differs, so the offset
		// is only recomputed when the ping type changes.
		if (type == currentType)
		{
			return;
		}

		var offset = mat.GetTextureOffset("_MainTex");
		int index = 0;

		switch (type)
		{
			case PingType.Attack:
				index = 0;
				break;
			case PingType.Defend:
				index = 2;
				break;
			case PingType.Capture:
				index = 1;
				break;
		}

		if (team == Team.West)
		{
			switch (type)
			{
				case PingType.Push:
					index = 1;
					break;
				case PingType.Retreat:
					index = 1;
					break;
			}
		}
		else if (team == Team.East)
		{
			switch (type)
			{
				case PingType.Retreat:
					index = 1;
					break;
				case PingType.Push:
					index = 1;
					break;
			}
		}

		// Each column is a third of the texture width. For example, Defend uses index 2, giving
		// offset.x ≈ 0.667. Push and Retreat map to column 1 for both West and East; for any other
		// team they fall back to column 0.
		offset.x = index * (1f / 3f);
		mat.SetTextureOffset("_MainTex", offset);

		currentType = type;
	}

	private void SetVisible(bool visible)
	{
		if (visible)
		{
			if (!renderer.enabled)
			{
				renderer.enabled = true;
			}
		}
		else if (renderer.enabled)
		{
			renderer.enabled = false;
		}
	}
}
