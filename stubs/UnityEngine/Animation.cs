// Stand-in of the engine's API (no engine runs here, and nothing is animated): Animator keeping its
// parameters and current state, the legacy Animation with its states, and AnimationCurve, which holds no
// keys here.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine {
	public class RuntimeAnimatorController : Object { }

	public struct AnimatorStateInfo {
		internal int m_Name;
		public float normalizedTime { get; internal set; }
		public float length { get; internal set; }
	}

	public sealed class Animator : Behaviour {
		readonly Dictionary<int, object> parameters = new Dictionary<int, object>();
		int m_State;
		float m_StateTime;
		public RuntimeAnimatorController runtimeAnimatorController;
		public float speed = 1f;

		public static int StringToHash(string name) {
			unchecked {
				int h = (int)2166136261;
				foreach (char c in name ?? "") h = (h ^ c) * 16777619;
				return h;
			}
		}
		T Get<T>(int id) => parameters.TryGetValue(id, out object v) && v is T t ? t : default(T);
		public void SetBool(string name, bool value) => parameters[StringToHash(name)] = value;
		public void SetInteger(string name, int value) => parameters[StringToHash(name)] = value;
		public int GetInteger(string name) => Get<int>(StringToHash(name));
		public void SetFloat(string name, float value) => parameters[StringToHash(name)] = value;
		public float GetFloat(string name) => Get<float>(StringToHash(name));
		public void SetTrigger(string name) => parameters[StringToHash(name)] = true;

		public void Play(string stateName, int layer, float normalizedTime) => Play(StringToHash(stateName), layer, normalizedTime);
		public void Play(int stateNameHash, int layer, float normalizedTime) { m_State = stateNameHash; m_StateTime = Time.time - Math.Max(0f, normalizedTime); }
		// The state's time counts in seconds of a one-second state, at this animator's speed.
		public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) => new AnimatorStateInfo { m_Name = m_State, normalizedTime = (Time.time - m_StateTime) * speed, length = 1f };
		public void Update(float deltaTime) => m_StateTime -= deltaTime;
	}

	public sealed class AnimationState {
		internal float m_Start;
		public string name { get; internal set; }
		public float speed { get; set; } = 1f;
		public bool enabled { get; set; }
		public float time { get => enabled ? (Time.time - m_Start) * speed : 0f; set => m_Start = Time.time - (speed != 0 ? value / speed : 0f); }
	}

	public sealed class Animation : Behaviour {
		readonly List<AnimationState> states = new List<AnimationState>();

		public AnimationState this[string name] => states.FirstOrDefault(s => s.name == name);
		AnimationState State(string name) {
			AnimationState s = this[name];
			if (s == null) states.Add(s = new AnimationState { name = name });
			return s;
		}
		// Plays the state at once: nothing is blended here.
		public void CrossFade(string animation, float fadeLength) {
			foreach (AnimationState other in states) other.enabled = false;
			AnimationState s = State(animation);
			s.enabled = true;
			s.time = 0f;
		}
	}

	// No curve here is given keys, so each evaluates to 0, as an empty curve does.
	[Serializable]
	public class AnimationCurve {
		public float Evaluate(float time) => 0f;
	}
}
