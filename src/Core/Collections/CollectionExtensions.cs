using System.Collections.Generic;

namespace Welririx.Core.Collections
{
	/// <summary>
	/// Helpers on collection interfaces.
	/// </summary>
	public static class CollectionExtensions
	{
		public static T[] ToArray<T>(this IList<T> list)
		{
			T[] items = new T[list.Count];
			list.CopyTo(items, 0);
			return items;
		}
	}
}
