// Stand-in for the React behaviour-tree library: the results a node gives, the node kinds the
// game's nodes derive from, the root of a tree, and the leaf that calls the game's action methods
// (IEnumerator<NodeResult>) on the reactor's behaviours.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

namespace React {
	public enum NodeResult {
		Success,
		Failure,
		Continue
	}

	public enum MutationPolicy {
		Prepend
	}

	public abstract class BaseNode {
		/// <summary>A node switched off is left out of its parent's ActiveChildren.</summary>
		public bool enabled = true;
		public GameObject gameObject;
		protected Reactor reactor;

		public virtual void Init(Reactor reactor) {
			this.reactor = reactor;
		}

		/// <summary>Yields Continue while the node runs on, then its Success or Failure.</summary>
		public abstract IEnumerator<NodeResult> NodeTask();

		public IEnumerator<NodeResult> GetNodeTask() => NodeTask();
	}

	public abstract class BranchNode : BaseNode {
		public List<BaseNode> children = new List<BaseNode>();

		public IEnumerable<BaseNode> ActiveChildren() {
			foreach (BaseNode child in children)
				if (child != null && child.enabled) yield return child;
		}
	}

	public abstract class DecoratorNode : BaseNode {
		public BaseNode child;

		public BaseNode Child => child;
	}

	public abstract class LeafNode : BaseNode {
		/// <summary>A public method of one of the reactor's behaviours that Reactable accepts as an action.</summary>
		protected Delegate FindMethod(string name, Type delegateType, Type returnType) {
			foreach (MonoBehaviour behaviour in reactor.GetComponents<MonoBehaviour>()) {
				MethodInfo method = behaviour.GetType().GetMethod(name, BindingFlags.Public | BindingFlags.Instance, null, Type.EmptyTypes, null);
				if (method != null && method.ReturnType == returnType && Reactable.CanBeUsedAsAction(method, true))
					return Delegate.CreateDelegate(delegateType, behaviour, method);
			}
			Debug.LogError("[React] No behaviour of " + reactor.name + " has a method " + returnType.Name + " " + name + "()");
			return null;
		}
	}

	/// <summary>The top of a tree; it runs its first child.</summary>
	public class Root : BranchNode {
		public override IEnumerator<NodeResult> NodeTask() {
			if (children.Count == 0 || children[0] == null) {
				yield return NodeResult.Failure;
				yield break;
			}
			IEnumerator<NodeResult> task = children[0].GetNodeTask();
			while (task.MoveNext()) yield return task.Current;
		}

		/// <summary>Gives every node of the tree its game object, then lets it initialise.</summary>
		public void PreProcess(GameObject gameObject, Reactor reactor) {
			Prepare(this, gameObject, reactor);
		}

		static void Prepare(BaseNode node, GameObject gameObject, Reactor reactor) {
			if (node == null) return;
			node.gameObject = gameObject;
			node.Init(reactor);
			if (node is BranchNode branch)
				foreach (BaseNode child in branch.children.ToArray()) Prepare(child, gameObject, reactor);
			else if (node is DecoratorNode decorator)
				Prepare(decorator.child, gameObject, reactor);
		}
	}

	/// <summary>Runs an action method and passes its results on; Failure when there is no such method.</summary>
	[ReactNode]
	public class ActionNode : LeafNode {
		[ReactVar]
		public string method;

		Func<IEnumerator<NodeResult>> action;

		public override void Init(Reactor reactor) {
			base.Init(reactor);
			action = (Func<IEnumerator<NodeResult>>)FindMethod(method, typeof(Func<IEnumerator<NodeResult>>), typeof(IEnumerator<NodeResult>));
		}

		public override IEnumerator<NodeResult> NodeTask() {
			if (action == null) {
				yield return NodeResult.Failure;
				yield break;
			}
			IEnumerator<NodeResult> task = action();
			while (task.MoveNext()) yield return task.Current;
		}
	}
}
