using Welririx.Core;
using Welririx.Core.Security;

namespace Welririx.UI.Web
{
	/// <summary>
	/// The name of an applet or component class.
	/// </summary>
	public class Moniker
	{
		public Moniker(string monikerName)
		{
			MonikerName = monikerName;
		}

		public string MonikerName { get; private set; }
	}

	/// <summary>
	/// Who runs an applet instance and which one it is.
	/// </summary>
	public class AppletContext
	{
		public AppletContext(string moniker, string instanceId)
		{
			Moniker = new Moniker(moniker);
			InstanceId = instanceId;
		}

		public IUserInfo CurrentUser
		{
			get { return ServerApplication.CurrentUser; }
		}

		public Moniker Moniker { get; private set; }
		public string InstanceId { get; private set; }
	}
}
