/*
 * Keeps the local hero inside a polygon given by areaPoints, projected onto the XZ plane. On
 * enable it builds the polygon and a wall mesh hanging below the points. A frame later it builds a
 * large ceiling quad whose material receives a mask texture marking inside and outside cells.
 * Update tests the hero's position periodically; when the hero is outside, it is ordered back
 * beyond its last inside position, a message is shown and input is locked for a while, after which
 * the check runs again. The bounds computed while building the wall feed the ceiling mask and its
 * shader parameters.
 */
using System;
using Assets._Manager;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Assets._Controllable;
using Random = UnityEngine.Random;

public class RestrictedArea : MonoBehaviour
{
	public List<Transform> areaPoints;
	public Material areaCeilMat;
	public Material areaWallMat;
	/// <summary>
	/// Seconds between position checks while input is enabled.
	/// </summary>
	public float checkInterval = 0.5f;
	public float lockInputTime = 2f;
	public string message = "Dont go out of you way!";
	/// <summary>
	/// World units per mask texel; smaller values give a larger, finer mask.
	/// </summary>
	public float ceilDensity = 1f;
	/// <summary>
	/// Wall depth: each point gets a second vertex this far below it.
	/// </summary>
	public float areaHeight = 10;

	Texture2D ceilMask;
	Vector2[] poly;
	/// <summary>
	/// Last position found inside the polygon, used as the anchor for pushing the hero back.
	/// </summary>
	private Vector3 lastHeroPos;
	private float lastCheck;
	GameObject areaWallGo, areaCeilGo;
	/// <summary>
	/// Per-axis minimum and maximum of the area points, filled by GenerateWall and read by the
	/// ceiling code.
	/// </summary>
	private Vector3 minAreaRow;
	private Vector3 maxAreaRow;
	private Vector3 areaSize;

	void OnEnable()
	{
		Reset();
	}

	void OnDisable()
	{
		// Only the wall object is destroyed here; the ceiling object stays until GenerateCeil
		// replaces it.
		if(areaWallGo)
			Destroy(areaWallGo);
	}

	void Update()
	{
		// The early return needs both a recent check and enabled input, so while input is disabled
		// the check runs every frame.
		if(lastCheck + checkInterval > Time.time && Singleton<InputManager>.instance.enabled)
			return;
		lastCheck = Time.time;
		CheckHeroPosition();
	}
	void CheckHeroPosition()
	{
		IHeroControllable hero = PlayerManager.instance.LocalHero;
		
		Vector2 point = new Vector2(hero.Position.x,hero.Position.z);
		if(!MathSupport.IsInPoly(poly,point))
		{
			// The target is the last inside position pushed further out by the normalized vector
			// from the current position to it, scaled by move speed. For example, last (0,0,0),
			// current (1,0,0) and speed 3 give (-3,0,0).
			PlayerManager.InputDispatcher.MoveToPositionOnMap(lastHeroPos + (lastHeroPos - hero.Position).normalized * hero.MoveSpeed);
			PersistentSingleton<GUIManager>.instance.GameLayout.HUDQuickMessage.Show(lockInputTime,message);
			StartCoroutine(LockInput());
		}
		else
			lastHeroPos = hero.Position;
	}

	IEnumerator LockInput ()
	{
		// The joystick state is saved so the joystick is turned back on only if it was on before
		// the lock.
		bool joystickControllerOn = InputManager.Controller.Joystick.IsEnabled;

		InputManager.Controller.Joystick.Disable();
		Singleton<InputManager>.instance.enabled = false;
		yield return new WaitForSeconds(lockInputTime);
		Singleton<InputManager>.instance.enabled = true;

		if(joystickControllerOn)
			InputManager.Controller.Joystick.Enable();

		// The position is checked again right after unlocking, so a hero still outside is pushed
		// back and locked again.
		CheckHeroPosition();
	}

	public void Reset()
	{
		// Only x and z are kept; point heights play no part in the inside test.
		poly = new Vector2[areaPoints.Count];
		for(int i = 0;i<poly.Length;i++)
			poly[i] = new Vector2(areaPoints[i].position.x,areaPoints[i].position.z);
		lastHeroPos = PlayerManager.instance.LocalHero.Position;

		GenerateWall();
		// The ceiling is built a frame later from the minAreaRow and areaSize that GenerateWall
		// sets, so the wall has to be built first.
		StartCoroutine(GenerateCeil());
	}

	void GenerateWall ()
	{
		if(areaWallGo)
			Destroy(areaWallGo);

		areaWallGo = new GameObject("AreaWallGO "+name);
		MeshFilter filter = areaWallGo.AddComponent<MeshFilter>();
		MeshRenderer renderer = areaWallGo.AddComponent<MeshRenderer>();

		Mesh mesh = new Mesh();

		// Two vertices per point: the point itself with v = 1, and a copy areaHeight lower with v
		// = 0.
		Vector3[] vertices = new Vector3[areaPoints.Count*2];
		Vector2[] coords = new Vector2[areaPoints.Count*2];

		int idx = 0;
		minAreaRow = areaPoints[0].position;
		maxAreaRow = areaPoints[0].position;
		for(int i = 0;i<areaPoints.Count;i++)
		{
			var point = areaPoints[i];
			var curVert = point.position;
			vertices[idx] = curVert;
			for(int j = 0;j<3;j++)
			{
				if(curVert[j] < minAreaRow[j])
					minAreaRow[j] = curVert[j];
				if(curVert[j] > maxAreaRow[j])
					maxAreaRow[j] = curVert[j];
			}
			// u is the vertex index over Count-1, so with 4 points the top vertices get u = 0,
			// 2/3, 4/3 and 2.
			float curPos = (float)idx/(float)(areaPoints.Count-1);
			coords[idx++] = new Vector2(curPos,1f);

			curVert.y -= areaHeight;
			vertices[idx] = curVert;
			coords[idx++] = new Vector2(curPos,0f);
		}

		areaSize = maxAreaRow - minAreaRow;

		idx = 0;
		// Six indices per point make two triangles between that point's top/bottom pair and the
		// next pair. The modulo wraps the last quad back to the first pair, so the wall is a
		// closed loop; with 3 points the last quad is 4,0,5 and 5,0,1.
		int[] indices = new int[areaPoints.Count*3*2];

		for(int i = 0;i<indices.Length;i++)
		{
			// The loop advances i inside the body as well; together with the header's increment,
			// each pass writes exactly six entries.
			indices[i++] = idx;
			indices[i++] = (idx+2) % vertices.Length;
			indices[i++] = idx+1;
			
			indices[i++] = idx+1;
			indices[i++] = (idx+2) % vertices.Length;
			indices[i] = (idx + 3) % vertices.Length;

			idx = (idx + 2) % vertices.Length;
		}


		mesh.vertices = vertices;
		mesh.uv = coords;
		mesh.triangles = indices;
		mesh.RecalculateBounds();

		filter.mesh = mesh;
		renderer.material = new Material(areaWallMat);
	}

	IEnumerator GenerateCeil()
	{
		yield return new WaitForEndOfFrame();
		// The texture size is the bounds divided by ceilDensity, rounded up; a 10 by 4.2 area at
		// density 1 gives 10 by 5 texels.
		int texWidth = Mathf.CeilToInt(areaSize.x/ceilDensity), 
			texHeight = Mathf.CeilToInt(areaSize.z/ceilDensity);
		ceilMask = new Texture2D(texWidth,texHeight,TextureFormat.ARGB32,false);

		Color allowedC = Color.clear;
		Color notAllowedC = Color.white;
		for (int x = 0; x < texWidth; x++)
		{
			// Each texel maps to its lower corner in world space: index over size, times the
			// bounds extent, plus the bounds minimum.
			float worldX = (float)x/(float)texWidth * areaSize.x + minAreaRow.x;
			for (int y = 0; y < texHeight; y++)
			{
				float worldZ = (float)y/(float)texHeight*areaSize.z + minAreaRow.z;
				// Clear texels mark inside the polygon and white texels mark outside it.
				if(MathSupport.IsInPoly(poly,new Vector2(worldX,worldZ)))
					ceilMask.SetPixel(x,y,allowedC);
				else
					ceilMask.SetPixel(x,y,notAllowedC);
			}
		}
		ceilMask.Apply();

		if(areaCeilGo)
			Destroy(areaCeilGo);

		areaCeilGo = new GameObject("AreaCeilGO "+name);
		MeshFilter filter = areaCeilGo.AddComponent<MeshFilter>();
		MeshRenderer renderer = areaCeilGo.AddComponent<MeshRenderer>();
		
		Mesh mesh = new Mesh();
		
		Vector3[] vertices = new Vector3[4];
		Vector2[] coords = new Vector2[4];

		var pos = transform.position;
		// The quad sits at the lower of this object's height and the lowest area point.
		pos.y = Mathf.Min(minAreaRow.y,pos.y);
		// This is a 1000 by 1000 quad centred on this object, with UVs spanning it once.
		vertices[0] = new Vector3(pos.x-500f,pos.y,pos.z-500f);
		vertices[1] = new Vector3(pos.x+500f,pos.y,pos.z-500f);
		vertices[2] = new Vector3(pos.x+500f,pos.y,pos.z+500f);
		vertices[3] = new Vector3(pos.x-500f,pos.y,pos.z+500f);

		coords[0] = new Vector2(0,0);
		coords[1] = new Vector2(1,0);
		coords[2] = new Vector2(1,1);
		coords[3] = new Vector2(0,1);
		
		int[] indices = new int[]{0, 2, 1, 0, 3, 2};
		
		mesh.vertices = vertices;
		mesh.uv = coords;
		mesh.triangles = indices;
		mesh.RecalculateBounds();
		
		filter.mesh = mesh;

		Material mat = new Material(areaCeilMat);
		mat.SetTexture("_Mask",ceilMask);
		// The material receives the mask's XZ origin and size, matching the mapping used above to
		// fill the mask.
		Vector4 p = new Vector4(MinAreaRow.x,MinAreaRow.z,AreaSize.x,AreaSize.z);
		mat.SetVector("_Params",p);
		renderer.material = mat;
	}

	void OnDrawGizmosSelected ()
	{
		if(areaPoints != null && areaPoints.Count > 0)
		{
			Gizmos.color = Color.red;
			// Starting from the last point draws the closing edge first; the bounds start from
			// that point too.
			var lastPoint = areaPoints[areaPoints.Count-1];
			var mn = lastPoint.position;
			var mx = lastPoint.position;
			for(int i = 0;i<areaPoints.Count;i++)
			{
				var point = areaPoints[i];
				var pointPos = point.position;
				for(int j = 0;j<3;j++)
				{
					if(pointPos[j] < mn[j])
						mn[j] = pointPos[j];
					if(pointPos[j] > mx[j])
						mx[j] = pointPos[j];
				}
				Gizmos.DrawSphere(pointPos,.1f);
				Gizmos.DrawLine(pointPos,lastPoint.position);
				lastPoint = point;
			}

			Gizmos.color = Color.green;
			// This holds the bounds size, and the cube is drawn at its centre.
			var midPos = mx - mn;
			Gizmos.DrawWireCube(mn + midPos*0.5f,midPos);
		}
	}

	/// <summary>
	/// These bounds are valid only after GenerateWall has run.
	/// </summary>
	public Vector3 MinAreaRow
	{
		get
		{
			return minAreaRow;
		}
	}

	public Vector3 MaxAreaRow
	{
		get
		{
			return maxAreaRow;
		}
	}

	public Vector3 AreaSize
	{
		get
		{
			return areaSize;
		}
	}
}
