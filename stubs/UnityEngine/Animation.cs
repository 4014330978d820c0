// Stand-in of the engine's API (no engine runs here, and nothing is animated): Animator keeping its
// parameters and current state, the legacy Animation with its states, and AnimationCurve evaluated for real.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine {
	public enum WrapMode { Once = 1, Loop = 2, PingPong = 4, Default = 0, ClampForever = 8, Clamp = 1 }
	public enum PlayMode { StopSameLayer = 0, StopAll = 4 }

	public class RuntimeAnimatorController : Object { }

	public sealed class AnimationClip : Object {
		public float length { get; set; } = 1f;
		public float frameRate { get; set; } = 30f;
		public WrapMode wrapMode { get; set; }
	}

	public struct AnimatorStateInfo {
		internal int m_Name;
		public float normalizedTime { get; internal set; }
		public float length { get; internal set; }
		public int nameHash => m_Name;
		public bool loop { get; internal set; }
		public bool IsName(string name) => Animator.StringToHash(name) == m_Name;
	}

	public sealed class Animator : Behaviour {
		readonly Dictionary<int, object> parameters = new Dictionary<int, object>();
		int m_State;
		float m_StateTime;
		public RuntimeAnimatorController runtimeAnimatorController;
		public float speed = 1f;
		public bool applyRootMotion;

		public static int StringToHash(string name) {
			unchecked {
				int h = (int)2166136261;
				foreach (char c in name ?? "") h = (h ^ c) * 16777619;
				return h;
			}
		}
		T Get<T>(int id) => parameters.TryGetValue(id, out object v) && v is T t ? t : default(T);
		public void SetBool(string name, bool value) => parameters[StringToHash(name)] = value;
		public void SetBool(int id, bool value) => parameters[id] = value;
		public bool GetBool(string name) => Get<bool>(StringToHash(name));
		public bool GetBool(int id) => Get<bool>(id);
		public void SetInteger(string name, int value) => parameters[StringToHash(name)] = value;
		public void SetInteger(int id, int value) => parameters[id] = value;
		public int GetInteger(string name) => Get<int>(StringToHash(name));
		public int GetInteger(int id) => Get<int>(id);
		public void SetFloat(string name, float value) => parameters[StringToHash(name)] = value;
		public void SetFloat(int id, float value) => parameters[id] = value;
		public void SetFloat(string name, float value, float dampTime, float deltaTime) => SetFloat(name, value);
		public float GetFloat(string name) => Get<float>(StringToHash(name));
		public float GetFloat(int id) => Get<float>(id);
		public void SetTrigger(string name) => parameters[StringToHash(name)] = true;
		public void SetTrigger(int id) => parameters[id] = true;
		public void ResetTrigger(string name) => parameters[StringToHash(name)] = false;
		public void ResetTrigger(int id) => parameters[id] = false;

		public void Play(string stateName) => Play(stateName, -1, 0f);
		public void Play(string stateName, int layer) => Play(stateName, layer, 0f);
		public void Play(string stateName, int layer, float normalizedTime) => Play(StringToHash(stateName), layer, normalizedTime);
		public void Play(int stateNameHash, int layer, float normalizedTime) { m_State = stateNameHash; m_StateTime = Time.time - Math.Max(0f, normalizedTime); }
		public void CrossFade(string stateName, float transitionDuration) => Play(stateName);
		public void CrossFade(string stateName, float transitionDuration, int layer) => Play(stateName, layer);
		// The state's time counts in seconds of a one-second state, at this animator's speed.
		public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) => new AnimatorStateInfo { m_Name = m_State, normalizedTime = (Time.time - m_StateTime) * speed, length = 1f };
		public AnimatorStateInfo GetNextAnimatorStateInfo(int layerIndex) => new AnimatorStateInfo();
		public bool IsInTransition(int layerIndex) => false;
		public void Update(float deltaTime) => m_StateTime -= deltaTime;
		public void Rebind() { parameters.Clear(); m_State = 0; }
		public int layerCount => 1;
		public void SetLayerWeight(int layerIndex, float weight) { }
		public float GetLayerWeight(int layerIndex) => layerIndex == 0 ? 1f : 0f;
	}

	public sealed class AnimationState {
		internal float m_Start;
		public string name { get; internal set; }
		public AnimationClip clip { get; internal set; }
		public float speed { get; set; } = 1f;
		public float weight { get; set; }
		public bool enabled { get; set; }
		public WrapMode wrapMode { get; set; }
		public int layer { get; set; }
		public float length => clip != null ? clip.length : 1f;
		public float time { get => enabled ? (Time.time - m_Start) * speed : 0f; set => m_Start = Time.time - (speed != 0 ? value / speed : 0f); }
		public float normalizedTime { get => time / length; set => time = value * length; }
	}

	public sealed class Animation : Behaviour, IEnumerable {
		readonly List<AnimationState> states = new List<AnimationState>();
		public AnimationClip clip;
		public bool playAutomatically = true;
		public WrapMode wrapMode;

		public AnimationState this[string name] => states.FirstOrDefault(s => s.name == name);
		public void AddClip(AnimationClip clip, string newName) {
			RemoveClip(newName);
			states.Add(new AnimationState { name = newName, clip = clip, wrapMode = clip != null ? clip.wrapMode : WrapMode.Default });
		}
		public void RemoveClip(string clipName) => states.RemoveAll(s => s.name == clipName);
		public int GetClipCount() => states.Count;
		AnimationState State(string name) {
			AnimationState s = this[name];
			if (s == null) { AddClip(null, name); s = this[name]; }
			return s;
		}
		bool Running(AnimationState s) => s.enabled && (s.wrapMode == WrapMode.Loop || s.wrapMode == WrapMode.PingPong || s.wrapMode == WrapMode.ClampForever || s.time < s.length);
		public bool isPlaying => states.Any(Running);
		public bool IsPlaying(string name) { AnimationState s = this[name]; return s != null && Running(s); }
		public bool Play() => clip != null ? Play(clip.name) : states.Count > 0 && Play(states[0].name);
		public bool Play(string animation) => Play(animation, PlayMode.StopSameLayer);
		public bool Play(string animation, PlayMode mode) {
			foreach (AnimationState other in states) other.enabled = false;
			AnimationState s = State(animation);
			s.enabled = true;
			s.weight = 1f;
			s.time = 0f;
			return true;
		}
		public void CrossFade(string animation) => Play(animation);
		public void CrossFade(string animation, float fadeLength) => Play(animation);
		public void CrossFade(string animation, float fadeLength, PlayMode mode) => Play(animation, mode);
		public void Blend(string animation, float targetWeight = 1f, float fadeLength = 0.3f) { AnimationState s = State(animation); s.enabled = true; s.weight = targetWeight; }
		public void Stop() { foreach (AnimationState s in states) s.enabled = false; }
		public void Stop(string name) { AnimationState s = this[name]; if (s != null) s.enabled = false; }
		public void Sample() { }
		public IEnumerator GetEnumerator() => states.ToList().GetEnumerator();
	}

	public struct Keyframe {
		public Keyframe(float time, float value) : this(time, value, 0, 0) { }
		public Keyframe(float time, float value, float inTangent, float outTangent) { this.time = time; this.value = value; this.inTangent = inTangent; this.outTangent = outTangent; tangentMode = 0; }
		public float time { get; set; }
		public float value { get; set; }
		public float inTangent { get; set; }
		public float outTangent { get; set; }
		public int tangentMode { get; set; }
	}

	[Serializable]
	public class AnimationCurve {
		public Keyframe[] keys;
		public WrapMode preWrapMode, postWrapMode;
		public AnimationCurve(params Keyframe[] keys) { this.keys = keys ?? new Keyframe[0]; }
		public AnimationCurve() : this(new Keyframe[0]) { }

		public int length => keys.Length;
		public Keyframe this[int index] => keys[index];
		public int AddKey(float time, float value) => AddKey(new Keyframe(time, value));
		public int AddKey(Keyframe key) {
			var list = keys.ToList();
			int i = list.FindIndex(k => k.time > key.time);
			if (i < 0) i = list.Count;
			list.Insert(i, key);
			keys = list.ToArray();
			return i;
		}
		public static AnimationCurve Linear(float timeStart, float valueStart, float timeEnd, float valueEnd) {
			float t = (valueEnd - valueStart) / (timeEnd - timeStart);
			return new AnimationCurve(new Keyframe(timeStart, valueStart, 0, t), new Keyframe(timeEnd, valueEnd, t, 0));
		}
		public static AnimationCurve EaseInOut(float timeStart, float valueStart, float timeEnd, float valueEnd) =>
			new AnimationCurve(new Keyframe(timeStart, valueStart), new Keyframe(timeEnd, valueEnd));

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
