// Stand-in for Java.Interop.ExportAttribute: names a method the Java side (e.g. a web page's JavaScript) may call.
using System;

namespace Java.Interop
{
	[AttributeUsage(AttributeTargets.Method)]
	public sealed class ExportAttribute : Attribute
	{
		public ExportAttribute() { }
		public ExportAttribute(string name) { Name = name; }
		public string Name { get; }
	}
}
