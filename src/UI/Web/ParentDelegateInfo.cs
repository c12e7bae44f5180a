using System;

namespace Welririx.UI.Web
{
	/// <summary>
	/// The rule of the parent applet that a child applet calls when it closes. It is kept by name
	/// (applet instance, moniker, method) because applet objects are created afresh per request.
	/// </summary>
	[Serializable]
	public class ParentDelegateInfo
	{
		public ParentDelegateInfo(string appletId, string moniker, string method)
		{
			AppletID = appletId;
			Moniker = moniker;
			Method = method;
		}

		public string AppletID { get; private set; }
		public string Moniker { get; private set; }
		public string Method { get; private set; }
	}
}
