using System;
using System.Diagnostics;

namespace MobileTrans
{
	/// <summary>
	/// Writes one line of the transfer's trace to the program's log (the Trace listeners InitLog sets up).
	/// </summary>
	public static class PhoneTransferTrace
	{
		public static void Log(string message)
		{
			Trace.WriteLine(String.Format("{0:yyyy-MM-dd HH:mm:ss.fff} {1}", DateTime.Now, message));
		}
	}
}
