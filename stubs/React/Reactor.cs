// Stand-in for the React behaviour-tree library's Reactor component: it builds the tree of its
// Reactable from the reactable's JSON and, while enabled, runs it one step a frame: a node that
// yields Continue resumes on the next frame, and a finished tree starts again from its root.
using System;
using System.Collections;
using System.Collections.Generic;
using React;
using UnityEngine;

public class Reactor : MonoBehaviour {
	public Reactable reactable;

	Root root;
	IEnumerator running;

	/// <summary>Adds the behaviours the tree calls, builds the tree and, when enabled, starts it.</summary>
	public void Initialize() {
		if (reactable == null) {
			Debug.LogError("[Reactor] No reactable on " + name, this);
			return;
		}
		AddComponentsIfMissing(reactable);
		root = (Root)JsonSerializer.Decode(reactable.json);
		root.PreProcess(gameObject, this);
		if (enabled) Run();
	}

	void OnEnable() {
		if (root != null) Run();
	}

	void OnDisable() {
		if (running != null) StopCoroutine(running);
		running = null;
	}

	void Run() {
		if (running != null) StopCoroutine(running);
		running = Tick();
		StartCoroutine(running);
	}

	IEnumerator Tick() {
		while (true) {
			IEnumerator<NodeResult> task = root.GetNodeTask();
			while (task.MoveNext() && task.Current == NodeResult.Continue) yield return null;
			yield return null;
		}
	}

	/// <summary>Adds each behaviour the reactable names that this game object lacks.</summary>
	public void AddComponentsIfMissing(Reactable reactable) {
		foreach (string typeName in reactable.behaviourTypes) {
			Type type = Type.GetType(typeName) ?? typeof(Reactor).Assembly.GetType(typeName);
			if (type == null) Debug.LogError("[Reactor] Unknown behaviour " + typeName, this);
			else if (GetComponent(type) == null) gameObject.AddComponent(type);
		}
	}
}
