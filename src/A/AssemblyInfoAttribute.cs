/*
 * Declares an attribute whose constructor accepts a string and stores nothing.
 */
using System;

namespace A
{
	#region AssemblyInfoAttribute

	internal class AssemblyInfoAttribute : Attribute
	{
		public AssemblyInfoAttribute(string str)
		{
		}
	}

	#endregion
}
