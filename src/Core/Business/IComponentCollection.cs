using System.Collections;

namespace Welririx.Core.Business
{
	/// <summary>
	/// A collection of business components of one kind, loaded with a filter.
	/// </summary>
	public interface IComponentCollection : IComponent, IEnumerable
	{
		int Count { get; }
		Result Load();
		Result Load(DBOperativeCollection operatives);
	}
}
