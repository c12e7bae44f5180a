using System.Collections.Generic;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Welririx.UI.Web.Controls
{
	/// <summary>
	/// The action bar of a view: its Items are Buttons. Commands disable, hide or set attributes of
	/// a button by its internal name (btnSave, ...); the bar keeps that in view state. A button whose
	/// rule the page's applet does not have is not shown (one view serves several applets).
	/// </summary>
	[ParseChildren(true, "Items"), PersistChildren(false)]
	public class NavigationBar : WebControl
	{
		private readonly List<Button> _items = new List<Button>();

		public NavigationBar() : base(HtmlTextWriterTag.Div)
		{
		}

		[PersistenceMode(PersistenceMode.InnerDefaultProperty)]
		public List<Button> Items
		{
			get { return _items; }
		}

		internal bool HasButton(string internalName)
		{
			return _items.Exists(b => b.InternalName == internalName);
		}

		internal void SetDisabled(string internalName, bool disabled)
		{
			ViewState["disabled:" + internalName] = disabled;
		}

		internal void SetVisible(string internalName, bool visible)
		{
			ViewState["visible:" + internalName] = visible;
		}

		/// <summary>A property of the button (Enabled, Visible: in any case) or else an HTML attribute.</summary>
		internal void SetAttribute(string internalName, string attribute, string value)
		{
			if (string.Equals(attribute, "Enabled", System.StringComparison.OrdinalIgnoreCase))
				SetDisabled(internalName, !Binding.ToBool(value));
			else if (string.Equals(attribute, "Visible", System.StringComparison.OrdinalIgnoreCase))
				SetVisible(internalName, Binding.ToBool(value));
			else
				ViewState["attr:" + internalName + ":" + attribute] = value;
		}

		/// <summary>Whether the button is disabled (by a command) or hidden (by a command or for lack of its rule).</summary>
		public bool IsButtonDisabled(string internalName)
		{
			return ViewState["disabled:" + internalName] as bool? ?? false;
		}

		internal bool IsRuleDisabled(string rule)
		{
			return _items.Exists(b => b.Rule == rule && IsButtonDisabled(b.InternalName));
		}

		public bool IsButtonShown(string internalName)
		{
			Button button = _items.Find(b => b.InternalName == internalName);
			Page page = Page as Page;
			if (button == null || !(ViewState["visible:" + internalName] as bool? ?? true))
				return false;
			return page == null || page.Applet == null || string.IsNullOrEmpty(button.Rule) || page.Applet.HasRule(button.Rule);
		}

		protected override void AddAttributesToRender(HtmlTextWriter writer)
		{
			writer.AddAttribute(HtmlTextWriterAttribute.Class, "wxNavBar");
			base.AddAttributesToRender(writer);
		}

		protected override void RenderContents(HtmlTextWriter writer)
		{
			foreach (Button button in _items)
			{
				string name = button.InternalName;
				if (!IsButtonShown(name))
					continue;
				Dictionary<string, string> attributes = new Dictionary<string, string>();
				string prefix = "attr:" + name + ":";
				foreach (string key in ViewState.Keys)
					if (key.StartsWith(prefix))
						attributes[key.Substring(prefix.Length)] = (string)ViewState[key];
				button.RenderItem(writer, ClientID + "_" + name, IsButtonDisabled(name), attributes);
			}
		}
	}
}
