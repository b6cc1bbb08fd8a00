/*
 * Collection of playable media with lookup by path or by object id, a membership test, and removal
 * by value or index. Add needs a MediaCategoryType besides the destination file name.
 */
using A;
using System.Collections;

namespace ZALRELIN.Device
{
	public interface IPlayableMediaList : ICollection, IEnumerable
	{
		IPlayableMedia this[int index] { get; }

		IPlayableMedia Add(string destFileName, MediaCategoryType category);

		IPlayableMedia Find(string path);

		IPlayableMedia Find(object id);

        bool Contains(IPlayableMedia value);

		void Clear();

		bool Remove(IPlayableMedia value);

		void RemoveAt(int index);
	}
}
