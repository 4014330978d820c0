// Stand-in for the React behaviour-tree library: the attributes that mark node classes, the node
// fields a tree's JSON sets, and action methods that take parameters.
using System;

namespace React {
	[AttributeUsage(AttributeTargets.Class)]
	public class ReactNodeAttribute : Attribute {
	}

	[AttributeUsage(AttributeTargets.Field)]
	public class ReactVarAttribute : Attribute {
		public string name;

		public ReactVarAttribute() {
		}

		public ReactVarAttribute(string name) {
			this.name = name;
		}
	}

	[AttributeUsage(AttributeTargets.Method)]
	public class ReactActionAttribute : Attribute {
	}
}
