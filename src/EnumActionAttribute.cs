using System;
using UnityEngine;

/// <summary>
/// Marks a method taking an int as taking a member of enumType, so the inspector offers the
/// enum's names for a button event calling it.
/// </summary>
[AttributeUsage (AttributeTargets.Method)]
public class EnumActionAttribute : PropertyAttribute {
	public Type enumType;

	public EnumActionAttribute (Type enumType) {
		this.enumType = enumType;
	}
}
