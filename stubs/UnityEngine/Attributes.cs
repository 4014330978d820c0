// Stand-in of the engine's API (no engine runs here): the attributes scripts put on their classes and
// fields. SerializeField marks what Instantiate copies; RequireComponent is honoured by AddComponent;
// the editor's attributes do nothing.
using System;

namespace UnityEngine {
	public sealed class SerializeField : Attribute { }

	[AttributeUsage(AttributeTargets.Field)]
	public sealed class HideInInspector : Attribute { }

	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public sealed class RequireComponent : Attribute {
		internal readonly Type m_Type0;
		public RequireComponent(Type requiredComponent) { m_Type0 = requiredComponent; }
	}

	[AttributeUsage(AttributeTargets.Class)]
	public sealed class ExecuteInEditMode : Attribute { }

	[AttributeUsage(AttributeTargets.Class)]
	public sealed class SelectionBaseAttribute : Attribute { }

	[AttributeUsage(AttributeTargets.Class)]
	public sealed class AddComponentMenu : Attribute {
		public AddComponentMenu(string menuName) { }
	}

	[AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
	public sealed class ContextMenuItemAttribute : PropertyAttribute {
		public ContextMenuItemAttribute(string name, string function) { }
	}

	[AttributeUsage(AttributeTargets.Field, Inherited = true, AllowMultiple = false)]
	public abstract class PropertyAttribute : Attribute {
	}

	public sealed class HeaderAttribute : PropertyAttribute {
		public HeaderAttribute(string header) { }
	}

	public sealed class RangeAttribute : PropertyAttribute {
		public RangeAttribute(float min, float max) { }
	}

	public sealed class TooltipAttribute : PropertyAttribute {
		public TooltipAttribute(string tooltip) { }
	}

	public sealed class MultilineAttribute : PropertyAttribute {
	}
}
