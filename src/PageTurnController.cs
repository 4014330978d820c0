/*
 * Deforms a flat grid mesh into a curling page and animates it. Initialize builds the grid, the
 * material and the mesh components. After that, SetProgess is the one path for a new progress
 * value: it maps the value through progressFlow, CalculateMesh turns it into curl parameters,
 * CurlTurn applies them to every vertex, and the transform is rotated. Turn drives progress over
 * time and then frees textures, calls back and hides the object, while AutoFollowCoroutine drives
 * it from a mouse raycast through SetFingerPos. Initialize must run first, since the rest relies
 * on the mesh, transform and angle constants it sets.
 */
using UnityEngine;
using System.Collections;
using System;


public class PageTurnController : MonoBehaviour {
	
	public Vector2			pageSize = Vector2.one;
	//1페이지라고 할때의 사이즈
	
	public float			vertDensity = 10;
	//버텍스의 세밀도

	public float			speed;

	public AnimationCurve	progressFlow;
	//침하하는 슬로우 강도
	
	public Vector3			startRot;	//페이지 처음 시작 각도
	public Vector3			endRot;		//페이지 완료후의 각도
	
	public float			angle1 = 10;
	public float			angle2 = 10;
	public float			angle3 = 10;
	//특정 기준 위치에서 페이지가 말리는 각도 (배율)
	
	public float			a1 = -15;
	public float			a2 = -2.5f;
	public float			a3 = -3.5f;
	//각도(angle)를 맞추기 위한 회전곡선에서의 distance(a)
	
	public float			theta1 = 0.05f;
	public float			theta2 = 0.1f;
	public float			theta3 = 0.5f;
	public float			theta4 = 5;
	//theta의 곡률을 맞추기 위해 progress(t)를 보정시켜주는 값
	
	public Material			material;
	
	
	/// <summary>
	/// Raw progress in 0..1 as last set, before progressFlow remaps it; FinishNextPage and
	/// FinishPreviousPage compare it to 0.5.
	/// </summary>
	private		float			progress;
	
	private		Mesh				mesh;
	private		MeshFilter			meshFilter;
	private		Renderer			rend;
	private		Transform			trans;
	private		Vector3[]			vertices;
	private		Vector2[]			uv;
	/// <summary>
	/// Flat grid kept from Initialize and never written by RebuildMesh, so each frame's shape
	/// depends only on the current t and not on earlier frames.
	/// </summary>
	private		Vector3[]			baseVertices;
	
	private		bool				autoFollowFinger;
	/// <summary>
	/// Pi and degrees per radian, both set at the end of Initialize; CalculateMesh divides the
	/// angle fields by RAD to get radians.
	/// </summary>
	private		float				PI;
	private		float				RAD;
	/// <summary>
	/// Curl angle in radians and curl distance, written by CalculateMesh and read by CurlTurn for
	/// every vertex of the same rebuild.
	/// </summary>
	private		float				theta;
	private		float				apex;
	private		bool				isBackTextureRendered;
	

	#region "public method calls"
	/// <summary>
	/// Plays a full turn from 0 to 1, whatever the current progress is.
	/// </summary>
	public	void	ChangePage ( Action callback	)	{
		
		TurnFromTo(0, 1, callback);
	}
	

	public	void	FinishNextPage ( Action callback	)	{
		// Snaps to the nearer end: progress 0.6 goes on to 1, while 0.5 or less goes back to 0.
		// FinishPreviousPage uses the same rule.
		TurnFromTo(progress, progress > 0.5f ? 1 : 0, callback);
		
	}
	
	public	void	FinishPreviousPage ( Action callback	)	{
		TurnFromTo(progress, progress > 0.5f ? 1 : 0, callback);

	}
	
	private void	TurnFromTo ( float from, float to, Action callback	)	{
		
		// StartCoroutine needs the object active, which Initialize ensures; each call starts
		// another Turn alongside any still running.
		StartCoroutine(Turn(from, to, callback));
	}
	
	
	public	void	SetTexture1 ( Texture2D tex, Texture2D tex2 = null, bool	flip = false	)	{
		
		// A scale of -1 on U mirrors the texture horizontally; both front textures get the same
		// flip, and leaving tex2 out sets _MainTex2 to null.
		material.SetTextureScale("_MainTex", new Vector2(flip ? -1 : 1, 1));
		material.SetTextureScale("_MainTex2", new Vector2(flip ? -1 : 1, 1));
		material.SetTexture("_MainTex", tex);
		material.SetTexture("_MainTex2", tex2);
	}
	
	
	
	public	void	SetTexture2 ( Texture2D tex, bool flip = false, bool	isRendered = false	)	{
		
		material.SetTextureScale("_BackTex", new Vector2(flip ? -1 : 1, 1));
		material.SetTexture("_BackTex", tex);
		// Tells DestroyTextures whether to destroy the back texture as well; the flag holds until
		// the next SetTexture2 call.
		isBackTextureRendered = isRendered;
	}


	public	void	DestroyTextures ()	{
		
		
		// Both front textures are destroyed outright, so textures given to SetTexture1 must not be
		// needed anywhere else afterwards.
		DestroyImmediate(material.GetTexture("_MainTex"));
		DestroyImmediate(material.GetTexture("_MainTex2"));
		
		if (isBackTextureRendered) {
			DestroyImmediate(material.GetTexture("_BackTex"));
		}
		
	}


	IEnumerator	Turn ( float from, float to, Action callback	)	{
	

		// Clearing the flag makes any running AutoFollowCoroutine exit at its next check, so the
		// finger no longer moves the page during the animation.
		autoFollowFinger = false;
		progress = from;
		SetProgess(progress);
		

		if (from > to) {
			while(from > to) {
				
				
				// Each step moves by the frame time, capped at 0.05 s, times speed: with speed 2
				// and a 0.02 s frame, progress falls by 0.04. The loop ends only after crossing
				// to, so the last value can pass it by up to one step.
				from -= Mathf.Clamp(Time.deltaTime, 0, 0.05f) * speed;
				progress = from;
				
				
				SetProgess(progress);
				
				
				// Steps are spaced by a 0.033 s wait in scaled time, while each step's size uses
				// only the last frame's delta.
				yield return new WaitForSeconds(0.033f);
			}
			
		}
		
		else {
			while(from < to) {
				
				
				from += Mathf.Clamp(Time.deltaTime, 0, 0.05f) * speed;
				progress = from;
				
				
				SetProgess(progress);
				
				
				yield return new WaitForSeconds(0.033f);
			}
		}
		
		// Textures are freed and the callback runs before the object is deactivated, which also
		// stops this component's coroutines; callback must not be null.
		DestroyTextures();
		
		callback();
		

		gameObject.SetActive(false);
	}
	
	public	void	HideAndDestroy ()	{
		// Same teardown as the end of Turn, without a callback.
		DestroyTextures();
		gameObject.SetActive(false);
	}
	#endregion
	
	
	#region "initialize"
	public	void	Initialize ()	{
		
		gameObject.SetActive(true);
		trans = transform;
		
		
		Vector3			minVertex = Vector3.zero;
        Vector3			maxVertex = new Vector3(pageSize.x, 0, pageSize.y);
        
		// pageSize.x cancels out, so this is ceil(vertDensity) cells per side, and both axes get
		// that count: with vertDensity 10, a 2 by 1 page has cells 0.2 wide and 0.1 deep.
		int				slice = Mathf.CeilToInt((maxVertex.x - minVertex.x) / (pageSize.x / vertDensity));
		
		Vector3			offset = new Vector3(pageSize.x / slice, 0, pageSize.y / slice);
		
		// There is one more vertex per side than cells: 10 cells give 11 vertices per row and 121
		// in all.
		slice ++;


		// The mesh object is kept across Initialize calls; only its data is rebuilt.
		if (mesh == null) {
			mesh			= new Mesh();
			mesh.name		= "Mesh";
		}
		
		
		vertices		= new Vector3[slice * slice];
		uv				= new Vector2[slice * slice];
		
		float z = minVertex.z;
		int vn = 0;
		
		for (int yIndex = 0 ; yIndex < slice ; yIndex++) {
			var x = minVertex.x;
			
			for (int xIndex = 0 ; xIndex < slice ; xIndex++) {
				vertices[vn] = new Vector3(x, 0, z);
				// UV spans 0..1 in both directions, so the far corner at (pageSize.x, 0,
				// pageSize.y) gets (1, 1).
				uv[vn] = new Vector2((x - minVertex.x) / pageSize.x, (z - minVertex.z) / pageSize.y);
				
				vn++;
				x += offset.x;
			}
			
			z += offset.z;		
		}


		mesh.vertices = vertices;				
		baseVertices = mesh.vertices;
		mesh.uv = uv;

		int[] triangles		= new int [(slice - 1) * (slice - 1) * 6];
        int triCounter		= 0;

		for (int yIndex = 0 ; yIndex < slice - 1 ; yIndex++) {
			for (int xIndex = 0 ; xIndex < slice - 1 ; xIndex++) {
				// Each cell becomes two triangles over corners i, i+1, i+slice and i+slice+1, with
				// i = xIndex + yIndex*slice: (i, i+slice+1, i+1) and (i, i+slice, i+slice+1). With
				// slice 11, cell 0 gives (0, 12, 1) and (0, 11, 12).
				triangles[triCounter + 0]	= xIndex + yIndex * slice;
				triangles[triCounter + 1]	= xIndex + 1 + (yIndex + 1) * slice;
				triangles[triCounter + 2]	= xIndex + 1 + yIndex * slice;


				triCounter						+= 3;
				triangles[triCounter + 0]	= xIndex + yIndex * slice;
				triangles[triCounter + 1]	= xIndex + (yIndex + 1) * slice;
				triangles[triCounter + 2]	= xIndex + 1 + (yIndex + 1) * slice;
				
				triCounter						+= 3;

			}
		}
		

		mesh.triangles = triangles;			
		mesh.RecalculateNormals();
		mesh.RecalculateBounds();
		
		
		
		
		rend = renderer;
		
		if (rend == null) {
			rend = gameObject.AddComponent<MeshRenderer>();
		}
		
		if (Application.isPlaying) {
			// In play mode the material is assigned and then read back, so material points at the
			// renderer's own instance and later SetVector and SetTexture calls change only this
			// page; in edit mode the shared asset is used directly.
			rend.material = material;
			material = rend.material;
		}
		
		else {
			rend.sharedMaterial = material;
		}
		
		
		
		
		
		meshFilter = gameObject.GetComponent(typeof(MeshFilter)) as MeshFilter;
		
		
		if (meshFilter == null)	{
			meshFilter = gameObject.AddComponent<MeshFilter>();
		}
		
		
		meshFilter.mesh = mesh;
		
		
		



		PI				= Mathf.PI;
		RAD				= 180f / PI;
		
		
		
		
	}
	#endregion
	
	
	#region "finger trace"
	public	void	SetFingerPos ( Vector3 fingerPos	)	{
		
		// Rotation is reset to startRot first, so the finger is read in the page's resting frame
		// and not in the frame left by the last rebuild.
		trans.eulerAngles = startRot;
		
        fingerPos = trans.InverseTransformPoint(fingerPos);
        
        Vector3 maxVertex = new Vector3(pageSize.x, 0, pageSize.y);
        
        Vector3 minVertex = new Vector3(pageSize.x , 0, 0);
		
		
		
		progress = fingerPos.x / pageSize.x;
		
		
		
		// Local x from pageSize.x down to -pageSize.x maps to progress 0 up to 1: pageSize.x gives
		// 0, 0 gives 0.5 and -pageSize.x gives 1. Points beyond these are clamped below.
		progress = 1f - (progress * 0.5f + 0.5f);

		if (progress < 0) progress = 0;
		if (progress > 1) progress = 1;


		SetProgess(progress);
	}
	#endregion
	
	public	void	SetProgess ( float progress	)	{
		// The curve remaps progress for the mesh and rotation, while the stored progress stays
		// raw.
		RebuildMesh(progressFlow.Evaluate(progress));
		
		this.progress = progress;
		
		
		// Only materials with _LightData get fresh normals and a shading value. w is 0 at progress
		// 0 or 1 and peaks at 1 at 0.5; progress 0.25 gives 0.5.
		if (material.HasProperty("_LightData")) {
			mesh.RecalculateNormals();
			Vector4			v = material.GetVector("_LightData");
			
			v.w = 1 - Mathf.Abs(0.5f - progress) * 2;
			material.SetVector("_LightData", v);
		}
		
		
		
	}
	
	#region "auto follow finger feature"
	public Camera				autoFollowCamera;

	public	void	AutoFollowFinger ()	{
		autoFollowFinger = true;
		// Each call starts another coroutine, and all of them stop once the flag is cleared.
		StartCoroutine(AutoFollowCoroutine());
	}
	
	public	void	StopAutoFollowFinger ()	{
		autoFollowFinger = false;
	}


	IEnumerator	AutoFollowCoroutine ()	{
		
		while (autoFollowFinger) {

			if (autoFollowCamera == null) {
				autoFollowCamera = Camera.main;
			}

			
			// The mouse position is cast into the scene, and only a ray that hits a collider moves
			// the page, so the page holds still while the pointer is off every collider.
			Ray			ray = autoFollowCamera.ScreenPointToRay(Input.mousePosition);

			
			try {
				RaycastHit			hit;
				
				if (Physics.Raycast(ray, out hit, Mathf.Infinity)) {
					SetFingerPos(hit.point);
				}
			}
			
			catch (Exception e) {
				// Errors are logged rather than rethrown, so one failed frame does not end the
				// loop.
				Debug.LogError(e);
			}
			
			yield return new WaitForEndOfFrame();
		}
	}
	
	#endregion
	
	#region "pageturning calculation"

	void	CalculateMesh ( float t	)	{
		
		float				radian1;
		float				radian2;
        
		float				anglefinalRadian1 = angle1 / RAD;
		float				anglefinalRadian2 = angle2 / RAD;
		float				anglefinalRadian3 = angle3 / RAD;
		
		
		// 1st corner
		if (t <= 0.15f) {
			// t is split into three spans, [0, 0.15], (0.15, 0.4] and (0.4, 1], each remapped to
			// localT in 0..1. Across them theta moves angle1, angle2, angle3, angle1 and apex
			// moves a1, a2, a3, a1, with values meeting at span borders, so t 0 and t 1 give the
			// same curl.
			float			localT = t / 0.15f;
			
			// sin(PI * localT^k / 2) eases from 0 to 1, and exponents below 1 front-load the
			// change: with theta1 0.05 and localT 0.5, 0.5^0.05 is about 0.966 and the sine about
			// 0.999, so theta is already near angle2.
			radian1	= Mathf.Sin(PI * Mathf.Pow(localT, theta1) / 2);
			radian2	= Mathf.Sin(PI * Mathf.Pow(localT, theta2) / 2);
			
			theta = FuncLinear(radian1, anglefinalRadian1, anglefinalRadian2);
			apex = FuncLinear(radian2, a1, a2);
		}
		
		// middle area
		else if (t <= 0.4f) {
			float			localT	= (t - 0.15f) / 0.25f;
			
			theta = FuncLinear(localT, anglefinalRadian2, anglefinalRadian3);
			apex = FuncLinear(localT, a2, a3);
		}
		
		// 2nd corner
		else {
			float			localT	= (t - 0.4f) / 0.60f;
			
			radian1	= Mathf.Sin(PI * Mathf.Pow(localT, theta3) / 2);
			// theta4 of 5 works the other way: at localT 0.5, 0.5^5 is 0.031 and the sine about
			// 0.049, so apex stays near a3 for most of the span and swings to a1 near t 1.
			radian2	= Mathf.Sin(PI * Mathf.Pow(localT, theta4) / 2);	
			
			theta = FuncLinear(radian1, anglefinalRadian3, anglefinalRadian1);
			apex = FuncLinear(radian2, a3, a1);
		}
	}


	void	RebuildMesh ( float t	)	{
		
		// An empty grid leaves the mesh and the rotation untouched.
		if (baseVertices.Length == 0) {
			return;
		}
		
		
		
		CalculateMesh(t);
		
		
		

		
		for (int v = 0 ; v < vertices.Length ; v++) {
			vertices[v] = CurlTurn(baseVertices[v]);
		}
		
		
		mesh.vertices = vertices;
		
		
	
		
		// Euler angles are blended per component with the curve-mapped t: startRot (0,0,0) and
		// endRot (0,0,180) give (0,0,90) at t 0.5.
		Vector3 rot = Vector3.Lerp(startRot, endRot, t);
		trans.eulerAngles = rot;
	}
	
	
	/// <summary>
	/// Depends on theta and apex from the last CalculateMesh call. A vertex on x 0 keeps its place:
	/// radius is z - apex (apex is negative with the defaults), offset is 0, so x and y stay 0 and
	/// z becomes radius + apex, which is z. Vertices farther from x 0 get larger offsets and rise
	/// in y by tmp*(1 - cos offset)*cos theta.
	/// </summary>
	public	Vector3	CurlTurn ( Vector3 p	)	{
		
		var				radius = Mathf.Sqrt(p.x * p.x + Mathf.Pow(p.z - apex, 2));
		var				tmp = radius * Mathf.Sin(theta);
		var				offset = Mathf.Asin(p.x / radius) / Mathf.Sin(theta);
		
		p.x	= tmp * Mathf.Sin(offset);
		p.z	= radius + apex - (tmp * (1f - Mathf.Cos(offset)) * Mathf.Sin(theta));
		p.y	= tmp * (1f - Mathf.Cos(offset)) * Mathf.Cos(theta);

		return p;
	}
	#endregion
	
	
	#region "math libs"
	/// <summary>
	/// Unclamped linear blend: ft 0 gives f0, ft 1 gives f1, and values outside 0..1 extrapolate;
	/// f0 2, f1 4 and ft 0.5 give 3.
	/// </summary>
	public	float	FuncLinear ( float ft, float f0, float f1	)	{
		return f0 + (f1 - f0) * ft;
	}
	#endregion
	
	#region "properties"
	public	float	Progress		{
		get {
			return progress;
		}
	}
	#endregion
}
