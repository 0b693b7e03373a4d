/*
 * Marker attributes read by reflection in SaveSettings: Skip excludes a field, DefaultValue
 * supplies a fallback when loading.
 */
using System;

[AttributeUsage(AttributeTargets.Field, AllowMultiple = false)]
public class NeedsApplyAttribute : Attribute
{
}
[AttributeUsage(AttributeTargets.Field, AllowMultiple = false)]
public class SkipAttribute : Attribute
{
}
[AttributeUsage(AttributeTargets.Field, AllowMultiple = false)]
public class DefaultValueAttribute : Attribute
{
	public object Value;
}
