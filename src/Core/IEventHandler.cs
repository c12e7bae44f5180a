using Welririx.Core.Business;

namespace Welririx.Core
{
	/// <summary>A formula: a named .NET method that is called for a business object's event.</summary>
	public interface IEventHandler : IComponent
	{
		string HandlerDisplayName { get; set; }
		int HandlerKey { get; }
	}
}
