/*
 * A check box whose state travels in a hidden field. RenderContents writes a visible box whose
 * click copies its state into the hidden field named UniqueID, and LoadPostData reads that field
 * back into Checked. The binding interface exposes Checked as the control's value.
 */
using System;
using System.Collections.Specialized;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Welririx.UI.Web.Controls
{
	/// <summary>
	/// A check box. Its state is posted as "true"/"false" in a hidden field (so an unchecked box is
	/// posted too, and a disabled one is not); Bind as for EditBox.
	/// </summary>
	public class CheckBox : WebControl, IPostBackDataHandler, IBoundControl
	{
		public CheckBox() : base(HtmlTextWriterTag.Span)
		{
		}

		public bool Checked
		{
			// Kept in ViewState so it survives postbacks; false until set.
			get { return ViewState["Checked"] as bool? ?? false; }
			set { ViewState["Checked"] = value; }
		}

		public string Text { get; set; }

		public string Bind { get; set; }

		public bool HasPostedValue { get; private set; }

		object IValueControl.Value
		{
			get { return Checked; }
			set { Checked = Binding.ToBool(value); }
		}

		protected override void RenderContents(HtmlTextWriter writer)
		{
			string disabled = IsEnabled ? "" : " disabled=\"disabled\"";
			writer.Write("<input type=\"checkbox\" id=\"" + ClientID + "_box\"" + (Checked ? " checked=\"checked\"" : "") + disabled
				+ " onclick=\"document.getElementById('" + ClientID + "_value').value = this.checked ? 'true' : 'false';\" />");
			writer.Write("<input type=\"hidden\" id=\"" + ClientID + "_value\" name=\"" + UniqueID + "\" value=\"" + (Checked ? "true" : "false") + "\"" + disabled + " />");
			if (!string.IsNullOrEmpty(Text))
				writer.Write("<label for=\"" + ClientID + "_box\">" + Binding.Html(Text) + "</label>");
		}

		public bool LoadPostData(string postDataKey, NameValueCollection postCollection)
		{
			string posted = postCollection[postDataKey];
			// No field means nothing was posted (a disabled hidden field is not sent), so Checked
			// stays as it was and HasPostedValue stays false.
			if (posted == null)
				return false;
			HasPostedValue = true;
			// Anything other than exactly "true" reads as unchecked.
			bool value = posted == "true";
			bool changed = value != Checked;
			Checked = value;
			return changed;
		}

		public void RaisePostDataChangedEvent()
		{
		}
	}
}
