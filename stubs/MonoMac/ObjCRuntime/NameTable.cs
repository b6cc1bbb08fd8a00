// Part of the Objective-C runtime stand-in: the handles given to names (classes, selectors), one
// handle per name, and the name back from a handle.
using System;
using System.Collections.Generic;

namespace MonoMac.ObjCRuntime {

	class NameTable {
		readonly Dictionary<string, IntPtr> byName = new Dictionary<string, IntPtr> ();
		readonly Dictionary<IntPtr, string> byHandle = new Dictionary<IntPtr, string> ();
		readonly long first;
		readonly long step;

		public NameTable (long first, long step)
		{
			this.first = first;
			this.step = step;
		}

		public IntPtr GetHandle (string name)
		{
			lock (byName) {
				if (!byName.TryGetValue (name, out var handle)) {
					handle = (IntPtr) (first + step * byName.Count);
					byName [name] = handle;
					byHandle [handle] = name;
				}
				return handle;
			}
		}

		public string NameOf (IntPtr handle)
		{
			lock (byName)
				return byHandle.TryGetValue (handle, out var name) ? name : null;
		}
	}
}
