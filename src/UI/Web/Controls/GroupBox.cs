/*
 * Renders its child controls inside a fieldset, preceded by an HTML-encoded legend when Text is
 * set.
 */
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Welririx.UI.Web.Controls
{
	/// <summary>
	/// A framed group of controls with a caption.
	/// </summary>
	[ParseChildren(false), PersistChildren(true)]
	public class GroupBox : WebControl
	{
		public GroupBox() : base(HtmlTextWriterTag.Fieldset)
		{
		}

		public string Text { get; set; }

		protected override void RenderContents(HtmlTextWriter writer)
		{
			// A null or empty caption writes no legend element at all.
			if (!string.IsNullOrEmpty(Text))
				writer.Write("<legend>" + Binding.Html(Text) + "</legend>");
			base.RenderContents(writer);
		}
	}
}
