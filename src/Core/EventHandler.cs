using Welririx.Core.Business;
using Welririx.Core.Data;

namespace Welririx.Core
{
	/// <summary>
	/// An event handler row (core.eventhandler): MethodName is "Full.Type.Method", called for
	/// events of the business object BusinessObjectMoniker whose signature is MethodSignature.
	/// LoadByID finds it by HandlerDisplayName.
	/// </summary>
	public class EventHandler : Component, IEventHandler
	{
		public EventHandler()
			: base("core", "eventhandler")
		{
			HandlerDisplayName = "";
			BusinessObjectMoniker = "";
			MethodSignature = "";
			MethodName = "";
		}

		public int HandlerKey { get; set; }
		public string HandlerDisplayName { get; set; }
		public string BusinessObjectMoniker { get; set; }
		public string MethodSignature { get; set; }
		public string MethodName { get; set; }

		protected override string IdProperty
		{
			get { return "HandlerDisplayName"; }
		}
	}

	/// <summary>Event handlers, e.g. those of one business object and method signature.</summary>
	public class EventHandlerCollection : ComponentCollection<EventHandler>
	{
		public Result Load(string businessObjectMoniker, string methodSignature)
		{
			DBOperativeCollection operatives = new DBOperativeCollection();
			operatives.Add(new IDOperativeByCommonID("Core", "EventHandler.BusinessObjectMoniker", ComparisonOperator.Equal, businessObjectMoniker));
			operatives.Add(new IDOperativeByCommonID("Core", "EventHandler.MethodSignature", ComparisonOperator.Equal, methodSignature));
			return Load(operatives);
		}
	}
}
