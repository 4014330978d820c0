/*
 * Attribute that tags a class, method, property or field with a category name, read back through
 * Category.
 */
using System;

[AttributeUsage(AttributeTargets.Class | AttributeTargets.Method | AttributeTargets.Property | AttributeTargets.Field)]
public class dfCategoryAttribute : Attribute
{	
	public dfCategoryAttribute(string category)
	{
		this.Category = category;
	}

	public string Category { get; private set; }
}
