/*
 * Keeps a static grid of terrain heights sampled every 0.1 units over the map rectangle taken from
 * MinimapScreener, which GetHeight and RaycastHeight then answer from. The grid comes from
 * Rebuild, which casts rays down onto the masked layers, or from LoadFromTexture, which decodes a
 * red channel. One of these must run before queries, since every method reads the shared bounds,
 * grid size and min/max heights they set. SaveMapToTexture writes the grid back out in the form
 * LoadFromTexture reads.
 */
using UnityEngine;

public class HeightMap {
	public const float step = 0.1f;
	public const float rayRadius = 1f;
	
	private static float[,] heightMap;
	private static int tabWidth, tabHeight;
	private static Vector2 leftBot, mapSize;
	
	/// <summary>
	/// Rebuild resets these so the first hit replaces both; afterwards they hold the lowest and
	/// highest raw hit heights, or the values passed to LoadFromTexture.
	/// </summary>
	private static float maxH = -100000f, minH = 100000f;
	
	public static float MaxH {
		get { return maxH; }
	}
	
	public static float MinH {
		get { return minH; }
	}
	
	public static Vector2 LeftBot {
		get { return leftBot; }
	}

	public static Vector2 MapSize {
		get { return mapSize; }
	}

	public static Vector2 RightTop { get { return rightTop; } }

	private static Vector2 rightTop;

	public static float GetHeight(Vector3 pos)
	{
		// A point on or outside the map rectangle, or one that maps to no cell, gets back its own
		// y, so off-map objects keep their height.
		if (pos.x >= rightTop.x || pos.x <= leftBot.x || pos.z >= rightTop.y || pos.z <= leftBot.y)
		{
			return pos.y;
		}

		// The cell index is the offset divided by the 0.1 spacing, truncated: a point 2.37 units
		// from leftBot falls in column 23.
		int idX = (int)((pos.x - leftBot.x) / step);
		int idZ = (int)((pos.z - leftBot.y) / step);
		if (idX < 0 || idZ < 0 || idX >= tabWidth || idZ >= tabHeight)
		{
			return pos.y;
		}
		
		return heightMap[idX, idZ];
	}

	public static Vector3 CalcPositionWithHeight(Vector3 pos)
	{
		pos.y = GetHeight(pos);
		return pos;
	}
	
	public static float GetHeight(float x, float z)
	{
		// Unlike the Vector3 overload, off-map points read as height 0.
		if (x >= rightTop.x || x <= leftBot.x || z >= rightTop.y || z <= leftBot.y)
		{
			return 0;
		}
		
		int idX = (int)((x - leftBot.x) / step);
		int idZ = (int)((z - leftBot.y) / step);
		if (idX < 0 || idZ < 0 || idX >= tabWidth || idZ >= tabHeight)
		{
			return 0;
		}
		
		return heightMap[idX, idZ];
	}
	
	/// <summary>
	/// Dla symulacji i danych w tablicy.
	/// </summary>
	public static float RaycastHeight(Vector3 pos)
	{
		// Starting no lower than MaxH puts the origin above the sampled terrain; the ray checks
		// all layers and falls back to the grid on a miss.
		pos.y = Mathf.Max(pos.y, MaxH);
		RaycastHit hit;
		if (Physics.Raycast(pos, Vector3.down, out hit, float.PositiveInfinity))
		{
			return hit.point.y;
		}
		
		return GetHeight(pos);
	}
	
	public static void Rebuild(LayerMask mask, float maxHeight)
	{
		maxH = -100000;
		minH = 100000;

		if (MinimapScreener.instance != null)
		{
			leftBot = MinimapScreener.instance.mapLeftBot;
			mapSize = MinimapScreener.instance.mapSize;
		}
		else
		{
			MinimapScreener ms = Object.FindObjectOfType<MinimapScreener>();
			leftBot = ms.mapLeftBot;
			mapSize = ms.mapSize;
		}
		rightTop = mapSize + leftBot;

		// Truncating and adding one keeps a sample on both edges: a map 10.05 wide gives 100 + 1 =
		// 101 columns.
		tabWidth = (int)(mapSize.x / step) + 1;
		tabHeight = (int)(mapSize.y / step) + 1;
		
		heightMap = new float[tabWidth, tabHeight];

		Vector3 rayPos = new Vector3(leftBot.x, maxHeight, leftBot.y);
		
		for (int x = 0; x < tabWidth; x++)
		{
			for (int z = 0; z < tabHeight; z++)
			{
				RaycastHit hit;
				if (Physics.Raycast(new Ray(rayPos, Vector3.down), out hit, float.PositiveInfinity, mask))
				{
					// Stored heights sit 0.01 above the hit, while min and max track the raw hit,
					// so every hit cell ends up above minH and only misses (-10000) fall below it.
					heightMap[x, z] = hit.point.y + 0.01f;
					if (minH > hit.point.y)
						minH = hit.point.y;
					if (maxH < hit.point.y)
						maxH = hit.point.y;
				}
				else
				{
					heightMap[x, z] = -10000;
				}

				rayPos.z += step;
			}

			rayPos.x += step;
			rayPos.z = leftBot.y;
		}

		int centerX = tabWidth / 2;
		int centerZ = tabHeight / 2;

		for (int x = 0; x < tabWidth; x++)
		{
			for (int z = 0; z < tabHeight; z++)
			{
				// Each missed cell takes minH, then walks unit steps toward the grid center,
				// rounding up, and copies the first cell at or above minH; cells filled earlier in
				// this loop count as found.
				if (heightMap[x, z] < minH)
				{
					heightMap[x, z] = minH;

					int xDir = (centerX - x);
					int zDir = (centerZ - z);

					Vector2 dir = new Vector2(xDir, zDir);
					dir.Normalize();

					Vector2 ray = new Vector2(x + dir.x, z + dir.y);
					// Skips the first step when rounding up lands back on the starting cell.
					if (Mathf.CeilToInt(ray.x) == x && Mathf.CeilToInt(ray.y) == z)
					{
						ray += dir;
					}

					for (int i = 0; i < centerX; ++i)
					{
						int tx = Mathf.CeilToInt(ray.x);
						int tz = Mathf.CeilToInt(ray.y);

						if (heightMap[tx, tz] >= minH)
						{
							heightMap[x, z] = heightMap[tx, tz];
							break;
						}

						ray += dir;
					}
				}
			}
		}
	}
	
	public static void LoadFromTexture(Texture2D tex, float minHeight, float maxHeight)
	{
		maxH = maxHeight;
		minH = minHeight;

		leftBot = MinimapScreener.instance.mapLeftBot;
		mapSize = MinimapScreener.instance.mapSize;
		rightTop = mapSize + leftBot;
		
		tabWidth = tex.width;
		tabHeight = tex.height;
		
		// A size mismatch only warns; the grid still takes the texture's size.
		if ((int)(mapSize.x / step) + 1 != tabWidth)
		{
			Debug.LogWarning("Heightmap texture has bad width for this map");
		}
		
		if ((int)(mapSize.y / step) + 1 != tabHeight)
		{
			Debug.LogWarning("Heightmap texture has bad height for this map");
		}
		
		heightMap = new float[tabWidth, tabHeight];
		
		float range = maxH - minH;
		
		for (int x = 0; x < tabWidth; x++)
		{
			for (int z = 0; z < tabHeight; z++)
			{
				// The red channel's 0..1 maps linearly onto minH..maxH: with 0 and 20, red 0.25
				// reads as 5.
				heightMap[x, z] = (tex.GetPixel(x, z).r * range) + minH;
			}
		}
	}
	
	public static Texture2D SaveMapToTexture()
	{
		Texture2D tex = new Texture2D(tabWidth, tabHeight, TextureFormat.RGB24, false);
		Color col = Color.black;

		float range = maxH - minH;
		
		Debug.Log("Max height " + maxH + "   Min height " + minH);
		
		for (int x = 0; x < tabWidth; x++)
		{
			for (int z = 0; z < tabHeight; z++)
			{
				// This is the inverse of LoadFromTexture's mapping; cells under minH are painted
				// pure red instead of gray.
				float val = (heightMap[x, z] - minH) / range;
				if (val < 0)
				{
					col.r = 1;
					col.g = col.b = 0;
				}
				else
				{
					col.r = col.g = col.b = val;
				}
				tex.SetPixel(x, z, col);
			}
		}
		
		tex.Apply();
		
		return tex;
	}

	public static Texture2D SaveMapToTexture(int width, int height, TextureFormat format, bool mipmaps)
	{
		Texture2D tex = new Texture2D(width, height, format, mipmaps);
		Color col = Color.black;
		
		float range = maxH - minH;
		
		for (int x = 0; x < tabWidth; x++)
		{
			for (int z = 0; z < tabHeight; z++)
			{
				float val = (heightMap[x, z] - minH) / range;
				if (val < 0)
				{
					col.r = 1;
					col.g = col.b = 0;
				}
				else
				{
					col.r = col.g = col.b = val;
				}
				// Grid indices are scaled to the target size and floored, so several cells can
				// write one pixel and the last write stays; column 500 of 501 lands on 255 of 256.
				tex.SetPixel(Mathf.FloorToInt(((float)x / (float)tabWidth) * width), Mathf.FloorToInt(((float)z / (float)tabHeight) * height), col);
			}
		}
		
		tex.Apply();
		
		return tex;
	}

	public static void CreatePrimitiveHeightMap()
	{
		// Places one sphere per whole unit from leftBot; the first row and column lie on the
		// border, where GetHeight returns 0.
		for (float i = leftBot.x; i < rightTop.x; i += 1)
		{
			for (float j = leftBot.y; j < rightTop.y; j += 1)
			{
				Vector3 pos = new Vector3(i, GetHeight(i, j), j);
				GameObject g = GameObject.CreatePrimitive(PrimitiveType.Sphere);
				g.transform.position = pos;
			}
		}
	}
}
