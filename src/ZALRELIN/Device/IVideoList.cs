using A;
using System.Collections;

namespace ZALRELIN.Device
{
	/// <summary>
	/// Collection of videos in which Add has overloads with and without a MediaCategoryType. Unlike
	/// IPhotoList, it declares no Find.
	/// </summary>
	public interface IVideoList : ICollection, IEnumerable
	{
		IVideo this[int index] { get; }

		IVideo Add(string destFileName);

		IVideo Add(string destFileName, MediaCategoryType category);

		void Clear();

		bool Remove(IVideo value);

		void RemoveAt(int index);
	}
}
