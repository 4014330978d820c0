// Stand-in for the Daikon Forge GUI library's animation types: animated values (dfAnimatedValue<T>)
// and tween components (dfTweenPlayableBase, dfTweenFloat, dfTweenVector3, with the game's list of
// tween segments dfTweenComponentData<T>); the library is not served by any registry. A playing tween
// moves its value from StartValue to EndValue over Length seconds of game time (after StartDelay),
// writes it to its target member and raises TweenValueChanged each frame, and TweenCompleted at the
// end; with a list of segments it plays them one after another, TweenCompleted after each.
using System;
using System.Collections.Generic;
using Assets.Daikon_Forge.Tweening.Scripts;
using UnityEngine;

/// <summary>The base of an animated value (dfAnimatedFloat); nothing reads the value, so none is kept.</summary>
public abstract class dfAnimatedValue<T>
{
	protected dfAnimatedValue(T StartValue, T EndValue, float Time)
	{
	}

	protected abstract T Lerp(T startValue, T endValue, float time);
}

public abstract class dfTweenPlayableBase : MonoBehaviour
{
	public abstract bool IsPlaying { get; }
	public abstract void Play();
}

public abstract class dfTweenComponent<T> : dfTweenPlayableBase
{
	[SerializeField] protected T startValue;
	[SerializeField] protected T endValue;
	[SerializeField] protected float length = 1f;
	[SerializeField] protected float startDelay;
	/// <summary>The member the tween writes; by default the Value of a control on the same GameObject.</summary>
	public dfComponentMemberInfo Target;

	private bool isPlaying;
	private float elapsed;
	private int segment;
	private List<dfTweenComponentData<T>> segments = new List<dfTweenComponentData<T>>();

	public event TweenNotification TweenCompleted;
	public event Action<T> TweenValueChanged;

	public T StartValue
	{
		get { return startValue; }
		set { startValue = value; }
	}

	public T EndValue
	{
		get { return endValue; }
		set { endValue = value; }
	}

	public float Length
	{
		get { return length; }
		set { length = Mathf.Max(0f, value); }
	}

	public float StartDelay
	{
		get { return startDelay; }
		set { startDelay = Mathf.Max(0f, value); }
	}

	/// <summary>The seconds the value has been moving.</summary>
	public float ElapsedTime
	{
		get { return Mathf.Max(0f, elapsed - startDelay); }
	}

	public override bool IsPlaying
	{
		get { return isPlaying; }
	}

	/// <summary>Segments (start, end, length) to play in turn instead of StartValue to EndValue.</summary>
	public List<dfTweenComponentData<T>> TweenComponentDataList
	{
		get { return segments; }
		set { segments = value ?? new List<dfTweenComponentData<T>>(); }
	}

	public override void Play()
	{
		if (Target == null)
			Target = dfComponentMemberInfo.FindValueMember(gameObject, typeof(T));
		segment = 0;
		StartSegment();
	}

	private void StartSegment()
	{
		if (segment < segments.Count)
		{
			startValue = segments[segment].StartValue;
			endValue = segments[segment].EndValue;
			length = segments[segment].Length;
		}
		elapsed = 0f;
		isPlaying = true;
		Apply(startValue);
	}

	protected virtual void Update()
	{
		if (!isPlaying)
			return;
		elapsed += Time.deltaTime;
		if (elapsed < startDelay)
			return;
		float t = length > 0 ? Mathf.Clamp01(ElapsedTime / length) : 1f;
		Apply(Lerp(startValue, endValue, t));
		if (t < 1f)
			return;
		isPlaying = false;
		if (TweenCompleted != null)
			TweenCompleted(this);
		if (!isPlaying && ++segment < segments.Count)
			StartSegment();
	}

	private void Apply(T value)
	{
		if (Target != null)
			Target.SetValue(value);
		if (TweenValueChanged != null)
			TweenValueChanged(value);
	}

	protected abstract T Lerp(T startValue, T endValue, float time);
}

public class dfTweenFloat : dfTweenComponent<float>
{
	public dfTweenFloat()
	{
		endValue = 1f;
	}

	protected override float Lerp(float startValue, float endValue, float time)
	{
		return startValue + (endValue - startValue) * time;
	}
}

public class dfTweenVector3 : dfTweenComponent<Vector3>
{
	protected override Vector3 Lerp(Vector3 startValue, Vector3 endValue, float time)
	{
		return startValue + (endValue - startValue) * time;
	}
}

namespace Assets.Daikon_Forge.Tweening.Scripts
{
	/// <summary>One segment of a tween: from StartValue to EndValue in Length seconds.</summary>
	public class dfTweenComponentData<T>
	{
		public dfTweenComponentData(T startValue, T endValue, float length)
		{
			StartValue = startValue;
			EndValue = endValue;
			Length = length;
		}

		public T StartValue { get; private set; }
		public T EndValue { get; private set; }
		public float Length { get; private set; }
	}
}
