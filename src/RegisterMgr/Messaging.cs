/*
 * Caches its own assembly, which IMRegisterMgr compares against to pick direct or superclass
 * dispatch.
 */
using MonoMac.Foundation;
using MonoMac.ObjCRuntime;
using System.Reflection;

namespace RegisterMgr {
public class Messaging {

	const string LIBOBJC_DYLIB = "/usr/lib/libobjc.dylib";
	static internal System.Reflection.Assembly this_assembly = typeof (Messaging).Assembly;
}
}
