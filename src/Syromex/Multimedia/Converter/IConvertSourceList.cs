/*
 * Indexed list of conversion sources; Add creates the source for a file and returns it.
 */
using System;

namespace Syromex.Multimedia.Converter
{
	public interface IConvertSourceList
	{
		int Count { get; }

		IConvertSource this[int index] { get; }

		IConvertSource Add(string fileName, DEC_MODEL decodeModel, double timeStart);

		void RemoveAt(int index);

		void Clear();
	}
}
