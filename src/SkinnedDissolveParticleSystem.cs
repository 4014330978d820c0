/*
 * Places one particle on each vertex of a baked snapshot of the skinned mesh and stores the vertex
 * UV in the particle colour's red and green. Each frame it drives the particle material's
 * _Progress from the skinned mesh's dissolve material. Init bakes the mesh, waits for the end of
 * the frame, picks up both materials and calls ResetParticles. Reenable and the refresh flag
 * repeat the setup, an optional timer disables the component after autoDeactivateComponentTime,
 * and the object is destroyed when the game quits.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;

public class SkinnedDissolveParticleSystem : MonoBehaviour 
{
	public ParticleSystem particleSys;
	public SkinnedMeshRenderer meshRenderer;

	/// <summary>
	/// Infinity means the component is never deactivated automatically.
	/// </summary>
	public Single autoDeactivateComponentTime = Mathf.Infinity;

	public Boolean lockProgressForOnlyGrowUp = true;
	public Boolean refresh;

	private Material dissolveToFollow = null;
	private Material partiSysMaterial;

	private Mesh mesh;
	private Vector2[] uvs;
	private Vector3[] vertices;

	private Transform meshTrans;

	private ParticleSystem.Particle[] particles;

	private Single progress = 0.0f;

	void Start () 
	{
		Singleton<Assets.game.GameManager>.instance.onGameQuit += OnGameQuit;

		StartCoroutine(Init());

		if(autoDeactivateComponentTime != Mathf.Infinity)
			StartCoroutine(Autodeactivate());
	}

	private IEnumerator Init()
	{
		mesh = new Mesh();
		meshRenderer.BakeMesh(mesh);
		meshTrans = meshRenderer.transform;
		vertices = mesh.vertices;
		uvs = mesh.uv;
							
		// Update ignores the dissolve material until dissolveToFollow is set after this wait.
		yield return new WaitForEndOfFrame();

		dissolveToFollow = meshRenderer.sharedMaterial;
		// Accessing renderer.material gives this renderer its own material instance, so setting
		// _Progress on it leaves other users of the shared asset alone.
		partiSysMaterial = particleSys.renderer.material;
		ResetParticles();
	}

	private IEnumerator Autodeactivate()
	{
		yield return new WaitForSeconds(autoDeactivateComponentTime);
		enabled = false;
	}

	void Update () 
	{
		if(refresh)
		{
			particleSys.Clear();
			StartCoroutine(Init());
			refresh = false;
		}

		if(dissolveToFollow != null)
		{
			Single actualProg = dissolveToFollow.GetFloat("_Progress");
			// Any value below 0.4 is always copied. Above that, the value is copied only once
			// progress exceeds 0.05, and with the lock only if it is larger. Example with the lock
			// on: progress 0.5 and actual 0.45 keeps 0.5; progress 0.0 and actual 0.6 keeps 0.0.
			if(!(lockProgressForOnlyGrowUp && progress >= actualProg) && progress > 0.05f || actualProg < 0.4f)
				progress = actualProg;

			partiSysMaterial.SetFloat("_Progress", progress);
		}		
	}

	public void Reenable()
	{
		enabled = true;

		// Below 35 fps the cached baked mesh is reused; otherwise Init bakes the mesh again.
		if(1.0f / Time.deltaTime < 35.0f)
			ResetParticles();
		else StartCoroutine(Init());

		if(autoDeactivateComponentTime != Mathf.Infinity)
			StartCoroutine(Autodeactivate());
	}

	public void ResetParticles()
	{
		dissolveToFollow = meshRenderer.sharedMaterial;
		progress = 0.0f;
		partiSysMaterial.SetFloat("_Progress", progress);

		// The system may hand back fewer particles than vertices, so the loop below runs only to
		// the count GetParticles returns.
		particleSys.Emit(mesh.vertexCount);
		particles = new ParticleSystem.Particle[mesh.vertexCount];
				
		// The same offset is used for every particle: 0.03 toward the camera plus 0.03 upward.
		Vector3 normalShift = (Singleton<CameraController>.instance.trans.position - meshTrans.position).normalized * 0.03f + Vector3.up * 0.03f;

		Int32 partiCount = particleSys.GetParticles(particles);

		for(Int32 vertexId = 0; vertexId < partiCount; vertexId++)
		{
			particles[vertexId].position = meshTrans.TransformPoint(vertices[vertexId]) + normalShift;
			particles[vertexId].color = new Color(uvs[vertexId].x, uvs[vertexId].y, 0, 0);
		}
		particleSys.SetParticles(particles, partiCount);
	}

	void OnDestroy()
	{
		if(Singleton<Assets.game.GameManager>.instance != null)
			Singleton<Assets.game.GameManager>.instance.onGameQuit -= OnGameQuit;
	}

	private void OnGameQuit()
	{
		// A Unity object that is already destroyed compares equal to null here, so Destroy is
		// skipped for it.
		if(this != null)
			Destroy(gameObject);
	}
}
