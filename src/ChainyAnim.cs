/*
 * Lays a trail of particles from an emitter position toward a moving target, emitting one particle
 * every stepSpawn units each frame. SetTheFollowTarget must run first: it parents this object to
 * the target and creates the particle list. Every refreshInterval seconds Update wipes the trail
 * and restarts it from the emitter.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using Assets._Controllable.BasicEntity;

public class ChainyAnim : MonoBehaviour {
	public ParticleSystem partiSys;
	private List<ParticleSystem.Particle> particles;
	
	public float stepSpawn = 1f;
	public float randomMoveFactor = 1f;
	public int randomChance = 10;
	public float refreshInterval = 1000f;
	public int maxPartsPerFrame = 50;

	private Vector3 lastPos;
	private Transform targetTrans;
	private Transform emitterTransfrom;
	private Transform trans;

	float lastRefreshTime;
	bool afterRefresh;
	
	void Awake(){
		trans = transform;
	}

	public void SetTheFollowTarget(Transform target, Transform emitionTransform){
		emitterTransfrom = emitionTransform;
		particles = new List<ParticleSystem.Particle>();
		targetTrans = transform.parent = target;
		transform.localPosition = Vector3.zero;
		lastPos = emitionTransform.position;
		partiSys.startRotation = targetTrans.rotation.eulerAngles.y * Mathf.Deg2Rad;
		SpawnParticle(lastPos);
		lastRefreshTime = Time.time;
	}

	void Update () {
		if(refreshInterval + lastRefreshTime < Time.time){
			partiSys.Clear();
			lastPos = emitterTransfrom.position;
			lastRefreshTime = Time.time;
			particles.Clear();
			afterRefresh = true;
		}

		Vector3 step = targetTrans.position - lastPos;
		step.Normalize();
		step *= stepSpawn;
		bool spawn = false;
		int count = 0;
		// Caps emission at maxPartsPerFrame per frame, except in a frame where lastRefreshTime
		// equals Time.time, when the whole gap is filled. With stepSpawn 1 and a gap of 5.5, five
		// particles are emitted and 0.5 remains.
		while ((lastPos - targetTrans.position).sqrMagnitude > stepSpawn * stepSpawn && (count++ < maxPartsPerFrame || lastRefreshTime == Time.time)){
			spawn = true;
			
			//обновление координаты дальнейшего спавна
			lastPos = step + lastPos;
			trans.position = lastPos;

			if(afterRefresh){
				trans.LookAt(targetTrans);
				partiSys.startRotation = trans.rotation.eulerAngles.y * Mathf.Deg2Rad;
			} else {
				partiSys.startRotation = targetTrans.rotation.eulerAngles.y * Mathf.Deg2Rad;
			}

			partiSys.Emit(1);
		}
		
		if(spawn){
			// Returns to the target and drops the leftover part-step, so the next frame measures
			// its gap from the target's current position.
			trans.localPosition = Vector3.zero;
			lastPos = targetTrans.position;
		}
	}

	private void SpawnParticle(Vector3 pos){
		ParticleSystem.Particle curPart;
		curPart = particles.Count == 0 ? new ParticleSystem.Particle() : particles[0];
		
		curPart.position = pos;
		curPart.lifetime = refreshInterval;
		
		particles.Add(curPart);

		partiSys.Emit(curPart);
	}
}
