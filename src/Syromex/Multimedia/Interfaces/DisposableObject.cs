using System;

namespace Syromex.Multimedia.Interfaces
{
	/// <summary>
	/// Base of the converter's objects that free resources: Dispose runs Dispose(true) once.
	/// </summary>
	public abstract class DisposableObject : IDisposable
	{
		private bool disposed;

		public void Dispose()
		{
			if (!disposed)
			{
				disposed = true;
				Dispose(true);
			}
		}

		protected virtual void Dispose(bool disposing)
		{
		}
	}
}
