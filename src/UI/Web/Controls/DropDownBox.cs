/*
 * A select control whose items live in a plain field rather than in ViewState. SaveViewState and
 * LoadViewState therefore carry them as alternating text and value strings beside the base state.
 * On postback, LoadPostData maps the posted option value back to an index and records that a value
 * arrived. The page's binding reads and writes the selection through IValueControl as the selected
 * item's value.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Welririx.UI.Web.Controls
{
	/// <summary>
	/// One choice of a DropDownBox.
	/// </summary>
	public class DropDownItem : WebControl
	{
		public DropDownItem()
		{
		}

		public DropDownItem(string text, string value)
		{
			Text = text;
			Value = value;
		}

		public string Text { get; set; }
		public string Value { get; set; }
	}

	/// <summary>
	/// A drop-down list. Its items and selection are kept in view state; SelectRule is raised when
	/// the user picks an item; Bind as for EditBox (the value is the selected item's value).
	/// </summary>
	[ParseChildren(true, "Items"), PersistChildren(false)]
	public class DropDownBox : WebControl, IPostBackDataHandler, IBoundControl
	{
		private List<DropDownItem> _items = new List<DropDownItem>();

		public DropDownBox() : base(HtmlTextWriterTag.Select)
		{
		}

		[PersistenceMode(PersistenceMode.InnerDefaultProperty)]
		public List<DropDownItem> Items
		{
			get { return _items; }
		}

		public int SelectedIndex
		{
			// With nothing stored, the first item counts as selected, or -1 when the list is
			// empty.
			get { return ViewState["SelectedIndex"] as int? ?? (_items.Count > 0 ? 0 : -1); }
			set { ViewState["SelectedIndex"] = value; }
		}

		public string SelectedValue
		{
			get { return SelectedIndex >= 0 && SelectedIndex < _items.Count ? _items[SelectedIndex].Value : null; }
			set
			{
				// Takes the first item whose value is equal by ordinal comparison. A value no item
				// has leaves the selection as it was.
				int index = _items.FindIndex(i => i.Value == value);
				if (index >= 0)
					SelectedIndex = index;
			}
		}

		public string Bind { get; set; }

		/// <summary>The rule raised when the user picks an item.</summary>
		public string SelectRule { get; set; }

		public bool HasPostedValue { get; private set; }

		object IValueControl.Value
		{
			get { return SelectedValue; }
			set { SelectedValue = Binding.Text(value); }
		}

		protected override object SaveViewState()
		{
			List<string> items = new List<string>();
			foreach (DropDownItem item in _items)
			{
				items.Add(item.Text);
				items.Add(item.Value);
			}
			// Example: items (A,1) and (B,2) are saved as [A,1,B,2].
			return new Pair(base.SaveViewState(), items.ToArray());
		}

		protected override void LoadViewState(object savedState)
		{
			Pair state = (Pair)savedState;
			base.LoadViewState(state.First);
			string[] items = (string[])state.Second;
			_items = new List<DropDownItem>();
			// Reads the strings in pairs, so a trailing odd string is ignored: [A,1,B] gives one
			// item. The list is replaced, so items added earlier in the request are dropped.
			for (int i = 0; i + 1 < items.Length; i += 2)
				_items.Add(new DropDownItem(items[i], items[i + 1]));
		}

		protected override void AddAttributesToRender(HtmlTextWriter writer)
		{
			writer.AddAttribute(HtmlTextWriterAttribute.Name, UniqueID);
			if (!string.IsNullOrEmpty(SelectRule))
				writer.AddAttribute(HtmlTextWriterAttribute.Onchange, Binding.Fire(SelectRule, UniqueID));
			base.AddAttributesToRender(writer);
		}

		protected override void RenderContents(HtmlTextWriter writer)
		{
			for (int i = 0; i < _items.Count; i++)
				writer.Write("<option value=\"" + Binding.Html(_items[i].Value) + "\"" + (i == SelectedIndex ? " selected=\"selected\"" : "")
					+ ">" + Binding.Html(_items[i].Text) + "</option>");
		}

		public bool LoadPostData(string postDataKey, NameValueCollection postCollection)
		{
			// A missing key means nothing was posted. HasPostedValue stays false, so the page does
			// not write this box's value into its component.
			string posted = postCollection[postDataKey];
			if (posted == null)
				return false;
			HasPostedValue = true;
			int before = SelectedIndex;
			SelectedValue = posted;
			// True only when the posted value moved the selection to another index.
			return before != SelectedIndex;
		}

		public void RaisePostDataChangedEvent()
		{
		}
	}
}
