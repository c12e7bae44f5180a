using Welririx.Core;

namespace Welririx.UI.Web.Events
{
	/// <summary>
	/// A rule that another applet calls back: a child applet's return values, a message box answer.
	/// </summary>
	public delegate Result EventDelegate(params object[] vals);
}
