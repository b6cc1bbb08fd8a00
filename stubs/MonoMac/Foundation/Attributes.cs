// Stands in for MonoMac's attributes and exceptions that tie managed classes to Objective-C classes.
using System;

namespace MonoMac.Foundation {

	public delegate void NSAction ();

	[AttributeUsage (AttributeTargets.Class)]
	public class RegisterAttribute : Attribute {
		public RegisterAttribute ()
		{
		}

		public RegisterAttribute (string name)
		{
			Name = name;
		}

		public RegisterAttribute (string name, bool isWrapper)
		{
			Name = name;
			IsWrapper = isWrapper;
		}

		public string Name { get; set; }
		public bool IsWrapper { get; set; }
	}

	[AttributeUsage (AttributeTargets.Method | AttributeTargets.Constructor | AttributeTargets.Property)]
	public class ExportAttribute : Attribute {
		public ExportAttribute (string selector)
		{
			Selector = selector;
		}

		public ExportAttribute (string selector, MonoMac.ObjCRuntime.ArgumentSemantic semantic)
		{
			Selector = selector;
			ArgumentSemantic = semantic;
		}

		public string Selector { get; set; }
		public MonoMac.ObjCRuntime.ArgumentSemantic ArgumentSemantic { get; set; }
	}

	[AttributeUsage (AttributeTargets.Method)]
	public class ActionAttribute : ExportAttribute {
		public ActionAttribute (string selector) : base (selector)
		{
		}
	}

	[AttributeUsage (AttributeTargets.Class)]
	public class ModelAttribute : Attribute {
	}

	[AttributeUsage (AttributeTargets.Class | AttributeTargets.Interface)]
	public class ProtocolAttribute : Attribute {
	}

	public class ModelNotImplementedException : Exception {
		public ModelNotImplementedException () : base ("The model's method is not implemented")
		{
		}
	}

	public class You_Should_Not_Call_base_In_This_Method : Exception {
		public You_Should_Not_Call_base_In_This_Method () : base ("You should not call base in this method")
		{
		}
	}
}

namespace MonoMac.ObjCRuntime {
	public enum ArgumentSemantic {
		None = -1,
		Assign = 0,
		Copy = 1,
		Retain = 2,
	}
}

// Namespaces the program imports without using a type of them.
namespace MonoMac.CoreGraphics {
	static class Placeholder {
	}
}

namespace MonoMac.CoreImage {
	static class Placeholder {
	}
}

namespace MonoMac.CoreAnimation {
	static class Placeholder {
	}
}
