/*
 * Holds this assembly's reference, which the notifier binding compares against to choose between
 * direct and superclass message sends.
 */
using System.Reflection;
using MonoMac.ObjCRuntime;
using MonoMac.Foundation;
using MonoMac.AppKit;

namespace USBBindNotifier
{
	public class Messaging
	{
		private const string LIBOBJC_DYLIB = "/usr/lib/libobjc.dylib";
		public Messaging()
		{
		}

		internal static Assembly this_assembly = typeof (Messaging).Assembly;

	}
}
