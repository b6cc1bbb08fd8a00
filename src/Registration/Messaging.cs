/*
 * Exposes this class's own assembly, which the binding constructors compare against to choose
 * direct or super message sends.
 */
using MonoMac.AppKit;
using MonoMac.ObjCRuntime;
using MonoMac.Foundation;

namespace Registration
{
	public class Messaging
	{
		
		
		private const string LIBOBJC_DYLIB = "/usr/lib/libobjc.dylib";
		
		
		internal static System.Reflection.Assembly this_assembly = typeof (Messaging).Assembly;
		
	}
}
