// Stand-in of the engine's API (no engine runs here, and nothing is animated): Animator keeping its
// parameters and current state, the legacy Animation with its states, and AnimationCurve evaluated for real.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine {
	public enum WrapMode { Loop = 2, PingPong = 4, Default = 0 }
	public enum PlayMode { StopSameLayer = 0 }

	public class RuntimeAnimatorController : Object { }

	public sealed class AnimationClip : Object {
		public WrapMode wrapMode { get; set; }
	}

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
		public bool GetBool(string name) => Get<bool>(StringToHash(name));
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
		public AnimationClip clip { get; internal set; }
		public float speed { get; set; } = 1f;
		public float weight { get; set; }
		public bool enabled { get; set; }
		public WrapMode wrapMode { get; set; }
		public float time { get => enabled ? (Time.time - m_Start) * speed : 0f; set => m_Start = Time.time - (speed != 0 ? value / speed : 0f); }
	}

	public sealed class Animation : Behaviour, IEnumerable {
		readonly List<AnimationState> states = new List<AnimationState>();

		public AnimationState this[string name] => states.FirstOrDefault(s => s.name == name);
		public void AddClip(AnimationClip clip, string newName) {
			RemoveClip(newName);
			states.Add(new AnimationState { name = newName, clip = clip, wrapMode = clip != null ? clip.wrapMode : WrapMode.Default });
		}
		public void RemoveClip(string clipName) => states.RemoveAll(s => s.name == clipName);
		AnimationState State(string name) {
			AnimationState s = this[name];
			if (s == null) { AddClip(null, name); s = this[name]; }
			return s;
		}
		public bool Play(string animation) => Play(animation, PlayMode.StopSameLayer);
		public bool Play(string animation, PlayMode mode) {
			foreach (AnimationState other in states) other.enabled = false;
			AnimationState s = State(animation);
			s.enabled = true;
			s.weight = 1f;
			s.time = 0f;
			return true;
		}
		public void CrossFade(string animation, float fadeLength) => Play(animation);
		public IEnumerator GetEnumerator() => states.ToList().GetEnumerator();
	}

	public struct Keyframe {
		public float time { get; set; }
		public float value { get; set; }
		public float inTangent { get; set; }
		public float outTangent { get; set; }
	}

	[Serializable]
	public class AnimationCurve {
		public Keyframe[] keys;
		public WrapMode preWrapMode, postWrapMode;
		public AnimationCurve(params Keyframe[] keys) { this.keys = keys ?? new Keyframe[0]; }
		public AnimationCurve() : this(new Keyframe[0]) { }

		// Cubic Hermite between the keys around time, with the keys' tangents; clamped outside them.
		public float Evaluate(float time) {
			if (keys.Length == 0) return 0f;
			Keyframe first = keys[0], last = keys[keys.Length - 1];
			float span = last.time - first.time;
			if (span > 0 && (time < first.time && preWrapMode == WrapMode.Loop || time > last.time && postWrapMode == WrapMode.Loop))
				time = first.time + Mathf.Repeat(time - first.time, span);
			else if (span > 0 && (time < first.time && preWrapMode == WrapMode.PingPong || time > last.time && postWrapMode == WrapMode.PingPong))
				time = first.time + Mathf.PingPong(time - first.time, span);
			if (time <= first.time) return first.value;
			if (time >= last.time) return last.value;
			int i = 0;
			while (keys[i + 1].time < time) i++;
			Keyframe a = keys[i], b = keys[i + 1];
			float dt = b.time - a.time, t = (time - a.time) / dt, t2 = t * t, t3 = t2 * t;
			return (2 * t3 - 3 * t2 + 1) * a.value + (t3 - 2 * t2 + t) * dt * a.outTangent + (-2 * t3 + 3 * t2) * b.value + (t3 - t2) * dt * b.inTangent;
		}
	}
}
