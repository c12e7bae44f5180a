using System;
using System.Collections.Specialized;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Welririx.UI.Web.Controls
{
	/// <summary>
	/// A text box. Bind shows a component property and writes the posted text back; ChangeRule is
	/// raised when the user changes the text; a required box must not be empty on validation.
	/// </summary>
	public class EditBox : WebControl, IPostBackDataHandler, IBoundControl
	{
		public EditBox() : base(HtmlTextWriterTag.Input)
		{
		}

		public string Text
		{
			get { return (string)ViewState["Text"] ?? ""; }
			set { ViewState["Text"] = value ?? ""; }
		}

		public bool Required
		{
			get { return ViewState["Required"] as bool? ?? false; }
			set { ViewState["Required"] = value; }
		}

		public string Bind { get; set; }

		/// <summary>The rule raised when the text is changed in the browser.</summary>
		public string ChangeRule { get; set; }

		/// <summary>A message shown beside the box (validation); kept for this request only.</summary>
		public string ValidationMessage { get; set; }

		public event EventHandler TextChanged;

		public bool HasPostedValue { get; private set; }

		object IValueControl.Value
		{
			get { return Text; }
			set { Text = Binding.Text(value); }
		}

		protected override void AddAttributesToRender(HtmlTextWriter writer)
		{
			writer.AddAttribute(HtmlTextWriterAttribute.Type, "text");
			writer.AddAttribute(HtmlTextWriterAttribute.Name, UniqueID);
			writer.AddAttribute(HtmlTextWriterAttribute.Value, Text);
			if (!string.IsNullOrEmpty(ChangeRule))
				writer.AddAttribute(HtmlTextWriterAttribute.Onchange, Binding.Fire(ChangeRule, UniqueID));
			base.AddAttributesToRender(writer);
		}

		protected override void Render(HtmlTextWriter writer)
		{
			base.Render(writer);
			if (Required)
				writer.Write("<span class=\"wxRequired\">*</span>");
			if (!string.IsNullOrEmpty(ValidationMessage))
				writer.Write("<span class=\"wxValidation\">" + Binding.Html(ValidationMessage) + "</span>");
		}

		public bool LoadPostData(string postDataKey, NameValueCollection postCollection)
		{
			string posted = postCollection[postDataKey];
			if (posted == null)
				return false;
			HasPostedValue = true;
			if (posted == Text)
				return false;
			Text = posted;
			return true;
		}

		public void RaisePostDataChangedEvent()
		{
			if (TextChanged != null)
				TextChanged(this, EventArgs.Empty);
		}
	}
}
