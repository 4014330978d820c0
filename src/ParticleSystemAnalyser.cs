/*
 * While record is set, once every probeInterval seconds, records the live particle count of each
 * active ParticleSystem in a ProbeInfo. The counts are keyed by parent name and system name and
 * appended to probes. Systems that share a key are summed within one probe, and ParticleSystems
 * keeps the last system seen for each key.
 */
using UnityEngine;
using System;

using System.Collections.Generic;

using Assets._Others.Tools.Memory;

public class ParticleSystemAnalyser : MonoBehaviour 
{
	public Boolean record;
	public Single probeInterval = 1.0f;
	public List<ProbeInfo> probes;

	private Single lastProbeTime;

	private Dictionary<String, ParticleSystem> particleSystems;
	public Dictionary<String, ParticleSystem> ParticleSystems
	{
		get { return particleSystems; }
	}

	void Start()
	{
		probes = new List<ProbeInfo>();

		particleSystems = new Dictionary<String, ParticleSystem>();
	}

	void Update () 
	{
		// lastProbeTime starts at 0, so the first probe happens once Time.time reaches
		// probeInterval.
		if(!record || lastProbeTime + probeInterval > Time.time)
			return;

		lastProbeTime = Time.time;

		// probe

		ProbeInfo probe = new ProbeInfo();
		probe.probeTime = Time.time;
		probe.psInfo = new DictionaryIntValue<String>();

		ParticleSystem[] psArray = FindObjectsOfType<ParticleSystem>();
		foreach(ParticleSystem ps in psArray)
		{
			String keyName = ((ps.transform.parent) ? ps.transform.parent.name : "null") + "." + ps.name;
			Int32 sum = 0;
			// sum starts from the count already stored for this key in this probe, so systems with
			// the same parent name and name add up.
			probe.psInfo.TryGetValue(keyName, out sum);
			sum += ps.particleCount;
			probe.psInfo[keyName] = sum;

			particleSystems[keyName] = ps;
		}

		probes.Add(probe);
	}

	public class ProbeInfo
	{
		public Single probeTime;
		public DictionaryIntValue<String> psInfo;
	}
}
