namespace ZALRELIN.Device.Android.Common.Apk.util
{
	/// <summary>
	/// A simple container of two elements
	/// </summary>
	public class Duo<T1, T2>
    {
		/// <summary>
		/// Both fields are public and writable after construction.
		/// </summary>
		public T1 First;
		public T2 Second;

		public Duo(T1 t1, T2 t2)
		{
			this.First = t1;
			this.Second = t2;
		}
    }
}
