using System.Web.UI;
using System.Web.UI.WebControls;

namespace Welririx.UI.Web.Controls
{
	/// <summary>
	/// The place of a swappable view (user control); VisualApplet.SwapView puts one view in it.
	/// </summary>
	[ParseChildren(false), PersistChildren(true)]
	public class UserControlContainer : WebControl
	{
		public UserControlContainer() : base(HtmlTextWriterTag.Div)
		{
		}

		/// <summary>The view shown, or null.</summary>
		public Control View
		{
			get { return Controls.Count > 0 ? Controls[0] : null; }
		}

		internal void ShowView(Control view, string id)
		{
			Controls.Clear();
			view.ID = id;
			Controls.Add(view);
		}
	}
}
