// Stand-in for the Daikon Forge GUI library's data binding (dfPropertyBinding, dfComponentMemberInfo);
// the library is not served by any registry. While bound, the binding copies the value of its source
// member to its target member each frame.
using System;
using System.Linq;
using System.Reflection;
using UnityEngine;

/// <summary>A field or property of a component, named by MemberName.</summary>
[Serializable]
public class dfComponentMemberInfo
{
	public Component Component;
	public string MemberName;

	private MemberInfo Member
	{
		get
		{
			if (Component == null || string.IsNullOrEmpty(MemberName))
				return null;
			const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
			return (MemberInfo)Component.GetType().GetProperty(MemberName, flags) ?? Component.GetType().GetField(MemberName, flags);
		}
	}

	public object GetValue()
	{
		var member = Member;
		if (member is PropertyInfo)
			return ((PropertyInfo)member).GetValue(Component, null);
		if (member is FieldInfo)
			return ((FieldInfo)member).GetValue(Component);
		return null;
	}

	public void SetValue(object value)
	{
		var member = Member;
		if (member is PropertyInfo && ((PropertyInfo)member).CanWrite)
			((PropertyInfo)member).SetValue(Component, value, null);
		else if (member is FieldInfo)
			((FieldInfo)member).SetValue(Component, value);
	}

	/// <summary>The writable Value of that type of a control on the GameObject, or null.</summary>
	internal static dfComponentMemberInfo FindValueMember(GameObject gameObject, Type type)
	{
		var control = gameObject.GetComponents<dfControl>().FirstOrDefault(c =>
		{
			var property = c.GetType().GetProperty("Value");
			return property != null && property.CanWrite && property.PropertyType == type;
		});
		return control != null ? new dfComponentMemberInfo { Component = control, MemberName = "Value" } : null;
	}
}

public class dfPropertyBinding : MonoBehaviour, IDataBindingComponent
{
	public dfComponentMemberInfo DataSource;
	public dfComponentMemberInfo DataTarget;

	public bool IsBound { get; private set; }

	public void Bind()
	{
		IsBound = DataSource != null && DataTarget != null;
		Copy();
	}

	public void Unbind()
	{
		IsBound = false;
	}

	private void Update()
	{
		Copy();
	}

	private void Copy()
	{
		if (!IsBound)
			return;
		var value = DataSource.GetValue();
		if (!Equals(value, DataTarget.GetValue()))
			DataTarget.SetValue(value);
	}
}
