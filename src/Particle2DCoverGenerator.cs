/*
 * Emits particles in a screen-space grid over the spawn collider and colours each one from the
 * texture at the point where a camera ray hits the collider. Spawn sizes the grid with InitCalc,
 * emits that many particles and stops the system. A coroutine then waits for the end of the frame,
 * reads the particles back, moves and recolours them, and plays the system again. InitCalc also
 * estimates how much of the texture will be skipped, so fewer particles are emitted before
 * placement runs.
 */
using UnityEngine;
using System;
using System.Collections;

public class Particle2DCoverGenerator : MonoBehaviour 
{
	public Camera			camera;
	public Collider			spawnCollider;
	/// <summary>
	/// Screen pixels per grid cell: a collider spanning 200×100 pixels with resolution 2 gives a
	/// 100×50 grid, which is 5000 cells.
	/// </summary>
	public float 			resolution = 1.0f;

	private Vector2			screenLeftBot;
	private Vector2			screenRightTop;
	private Vector2			screenVec;
	private Vector2			particlesCount;
	private int				sumPartiCount;

	public Color			colorToIgnore = Color.black;
	public Texture2D 		texture;
	/// <summary>
	/// Fraction from 0 to 1 of texture pixels that are colorToIgnore or fully transparent; it keeps
	/// its last value when InitCalc is called with false.
	/// </summary>
	private float 			ignoredTexturePixels = 0;

	public ParticleSystem 	particleSys;

	public Vector2 ParticlesCount
	{
		get { return particlesCount; }
	}

	public int SumPartiCount
	{
		get { return sumPartiCount; }
	}

	public void Spawn()
	{
		InitCalc();
		particleSys.Clear();
		particleSys.Emit(sumPartiCount);
		particleSys.Stop();
		StartCoroutine(SetParticlesAfterFrame());
	}
	
	public void InitCalc(bool updateIgnoredTexturePixelsFactor = true)
	{
		if(camera == null)
			camera = Camera.main;

		screenLeftBot = camera.WorldToScreenPoint( spawnCollider.bounds.min );
		screenRightTop = camera.WorldToScreenPoint( spawnCollider.bounds.max );
		
		// Components can be negative depending on camera orientation, which is why their absolute
		// values are used below.
		screenVec = screenRightTop - screenLeftBot;
		
		particlesCount = new Vector2	( Mathf.Abs(screenVec.x) / resolution,
										  Mathf.Abs(screenVec.y) / resolution );
		
		particlesCount.x = Mathf.Ceil(particlesCount.x);
		particlesCount.y = Mathf.Ceil(particlesCount.y);
		
		sumPartiCount = (int)(particlesCount.x * particlesCount.y);

		if(updateIgnoredTexturePixelsFactor)
		{
			Int32 ignoredPixels = 0;
			// Visits every pixel, so the cost grows with width times height, and GetPixel needs a
			// readable texture.
			for(Int32 x = 0; x < texture.width; x++)
			{
				for(Int32 y = 0; y < texture.height; y++)
				{
					Color pixel = texture.GetPixel(x,y);
					if(pixel == this.colorToIgnore || pixel.a == 0)
						ignoredPixels++;
				}
			}
			ignoredTexturePixels = (Single)ignoredPixels / (Single)(texture.width * texture.height);
		}

		// Worked example: 5000 cells with 0.25 of the pixels ignored gives CeilToInt(3750) = 3750
		// particles to emit.
		sumPartiCount = Mathf.CeilToInt((Single)sumPartiCount * (1.0f - ignoredTexturePixels));
	}

	private IEnumerator SetParticlesAfterFrame()
	{
		// Emitted particles are read back only after this wait.
		yield return new WaitForEndOfFrame();

		ParticleSystem.Particle[] particles = new ParticleSystem.Particle[sumPartiCount];
		// Replaced by the number of particles actually returned, so the placement loops never
		// write past what exists.
		sumPartiCount = particleSys.GetParticles( particles );

		Int32 partiId = 0;
		// x and y step through 0 to 1 in increments of one cell, so the ray origins sweep the
		// projected rectangle column by column.
		for(float x = 0; x < 1; x += 1.0f / particlesCount.x)
		{
			for(float y = 0; y < 1; y += 1.0f / particlesCount.y)
			{
				Vector2 screenPos = screenLeftBot + new Vector2 (screenVec.x * x,
																 screenVec.y * y);

				Ray ray = camera.ScreenPointToRay( new Vector3( screenPos.x,
																screenPos.y,
																0));
				RaycastHit rayHit;
				// A ray that misses the collider within 1000 units places nothing, so partiId can
				// end below sumPartiCount.
				if(spawnCollider.Raycast( ray, out rayHit, 1000))
				{
					Vector3 particlePos = rayHit.point;
					Vector2 particleCoord = rayHit.textureCoord;

					Color color = texture.GetPixelBilinear(particleCoord.x, particleCoord.y);

					// Uses the same skip test as the estimate, applied to the bilinear sample at
					// the hit's UV.
					if(color == colorToIgnore || color.a == 0)
						continue;

					particles[partiId].position = particlePos;
					particles[partiId].color	= color;
					partiId++;
					if(partiId >= sumPartiCount)
						break;
				}						
			}
			if(partiId >= sumPartiCount)
				break;
		}
		Debug.Log("ParticlesCount: " + partiId);

		// Only the first partiId particles are kept.
		particleSys.SetParticles( particles , partiId );
		particleSys.Play();
	}
}
