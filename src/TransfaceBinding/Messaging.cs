/*
 * Holds the binding assembly, which the delegate constructors compare against to set
 * IsDirectBinding.
 */
using System.Reflection;
using System.Runtime.CompilerServices;

namespace TransfaceBinding
{
	public class Messaging
	{
		public Messaging()
		{
		}

		private const string LIBOBJC_DYLIB = "/usr/lib/libobjc.dylib";

		internal static Assembly this_assembly = typeof(Messaging).Assembly;
	}
}
