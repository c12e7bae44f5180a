using System.Web.UI;
using System.Web.UI.WebControls;

namespace Welririx.UI.Web.Controls
{
	/// <summary>
	/// A text shown as it is (it may hold HTML, e.g. a thumbnail image).
	/// </summary>
	public class Label : WebControl, IValueControl
	{
		public Label() : base(HtmlTextWriterTag.Span)
		{
		}

		public string Text
		{
			get { return (string)ViewState["Text"] ?? ""; }
			set { ViewState["Text"] = value; }
		}

		object IValueControl.Value
		{
			get { return Text; }
			set { Text = Binding.Text(value); }
		}

		protected override void RenderContents(HtmlTextWriter writer)
		{
			writer.Write(Text);
		}
	}
}
