using System.Web.UI;
using System.Web.UI.WebControls;

namespace Welririx.UI.Web.Controls
{
	/// <summary>
	/// A button that raises its Rule on the page's applet. In a NavigationBar a predefined button
	/// is known by the internal name "btn" + its type (btnSave, btnSearch, btnSelect, btnClose).
	/// </summary>
	public class Button : WebControl
	{
		public enum PredefinedButtons
		{
			None,
			Select,
			Search,
			Save,
			Close
		}

		public Button() : base(HtmlTextWriterTag.Input)
		{
		}

		public PredefinedButtons PredefinedType { get; set; }

		public string Text { get; set; }

		/// <summary>The applet rule the button raises.</summary>
		public string Rule { get; set; }

		internal string InternalName
		{
			get { return PredefinedType == PredefinedButtons.None ? ID : "btn" + PredefinedType; }
		}

		protected override void AddAttributesToRender(HtmlTextWriter writer)
		{
			writer.AddAttribute(HtmlTextWriterAttribute.Type, "button");
			writer.AddAttribute(HtmlTextWriterAttribute.Value, Text ?? PredefinedType.ToString());
			if (!string.IsNullOrEmpty(Rule))
				writer.AddAttribute(HtmlTextWriterAttribute.Onclick, Binding.Fire(Rule, UniqueID));
			base.AddAttributesToRender(writer);
		}

		/// <summary>Writes the button as an item of a navigation bar, with the bar's state for it.</summary>
		internal void RenderItem(HtmlTextWriter writer, string clientId, bool disabled, System.Collections.Generic.IDictionary<string, string> attributes)
		{
			writer.Write("<input type=\"button\" id=\"" + clientId + "\" name=\"" + InternalName + "\" value=\"" + Binding.Html(Text ?? PredefinedType.ToString()) + "\"");
			if (!string.IsNullOrEmpty(Rule))
				writer.Write(" onclick=\"" + Binding.Html(Binding.Fire(Rule, InternalName)) + "\"");
			if (disabled)
				writer.Write(" disabled=\"disabled\"");
			foreach (System.Collections.Generic.KeyValuePair<string, string> a in attributes)
				writer.Write(" " + a.Key + "=\"" + Binding.Html(a.Value) + "\"");
			writer.Write(" />");
		}
	}
}
