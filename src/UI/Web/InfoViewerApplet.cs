namespace Welririx.UI.Web
{
	/// <summary>
	/// A child applet that shows and edits one item in its own window.
	/// </summary>
	public class InfoViewerApplet : ChildVisualApplet
	{
	}
}
