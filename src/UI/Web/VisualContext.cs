namespace Welririx.UI.Web
{
	/// <summary>
	/// An applet instance together with the page of the current request that shows or serves it.
	/// </summary>
	public class VisualContext
	{
		public VisualContext(string frameName, System.Web.UI.Page page, object owner, string instanceId, string moniker, string viewPath)
		{
			Page = page;
			InstanceId = instanceId;
			Moniker = moniker;
		}

		public System.Web.UI.Page Page { get; private set; }
		public string InstanceId { get; private set; }
		public string Moniker { get; private set; }
	}
}
