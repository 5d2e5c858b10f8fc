/*
 * Declares two marker attributes for properties, each usable once per property and carrying no
 * data.
 */
using System;

namespace SYBEVAN.DependencyInjection
{
	[AttributeUsage(AttributeTargets.Property, AllowMultiple = false)]
	public class DelayInjectAttribute : Attribute
	{
		public DelayInjectAttribute() { }
	}

	[AttributeUsage(AttributeTargets.Property, AllowMultiple = false)]
	public class InjectAttribute : Attribute
	{
		public InjectAttribute() { }
		
	}
}
