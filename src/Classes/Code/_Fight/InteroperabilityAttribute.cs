using System;

// Names the behaviors a behavior is made to work with
[AttributeUsage(AttributeTargets.Class, Inherited = true)]
public class InteroperabilityAttribute : Attribute
{
	public Type[] types;

	public InteroperabilityAttribute(Type[] types)
	{
		this.types = types;
	}
}
