/*
 * Attribute that attaches a help address to a class, method, property or field, read through
 * HelpURL.
 */
using System;

[AttributeUsage(AttributeTargets.Class | AttributeTargets.Method | AttributeTargets.Property | AttributeTargets.Field)]
public class dfHelpAttribute : Attribute
{
	public dfHelpAttribute(string url)
	{
		this.HelpURL = url;
	}

	public string HelpURL { get; private set; }
}
