using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Data;
using System.Web.UI;
using System.Web.UI.WebControls;
using Welririx.Core;
using Welririx.Core.Web;

namespace Welririx.UI.Web.Controls
{
	/// <summary>
	/// A result grid. Its rows come from the component collection named by DataSource (a CompList
	/// id; key: the KeyField property) when its state is refreshed, or from DataTables (AddData;
	/// key: the KeyField column, else the first; cells read the rows when shown), and are kept in
	/// view state. Row actions raise the grid's rules with the row key posted
	/// (GridState.SelectedKey; a delete also in DeletedKeys): SelectRule (click), DblClickRule,
	/// IconClickRule (icon column), EditRule (with a PARAM key), DeleteRule (the row is dropped when
	/// the rule succeeds without a message: a refused delete says why), AddRule. Edit, delete and add are offered as CanEdit/CanDelete/CanAdd allow.
	/// </summary>
	[ParseChildren(true, "Columns"), PersistChildren(false)]
	public class Grid : WebControl, IPostBackDataHandler, IValueControl, IRuleSource
	{
		private readonly List<GridColumn> _columns = new List<GridColumn>();
		private GridState _state;

		public Grid() : base(HtmlTextWriterTag.Div)
		{
		}

		[PersistenceMode(PersistenceMode.InnerDefaultProperty)]
		public List<GridColumn> Columns
		{
			get { return _columns; }
		}

		public string DataSource { get; set; }
		public string KeyField { get; set; }
		public string SelectRule { get; set; }
		public string DblClickRule { get; set; }
		public string IconClickRule { get; set; }
		public string EditRule { get; set; }
		public string DeleteRule { get; set; }
		public string AddRule { get; set; }

		public GridState State
		{
			get
			{
				if (_state == null)
					_state = new GridState(this);
				return _state;
			}
		}

		public bool CanAdd
		{
			get { return State.CanAdd; }
			set { State.CanAdd = value; }
		}

		public bool CanEdit
		{
			get { return State.CanEdit; }
			set { State.CanEdit = value; }
		}

		public bool CanDelete
		{
			get { return State.CanDelete; }
			set { State.CanDelete = value; }
		}

		object IValueControl.Value
		{
			get { return State; }
			set { }
		}

		/// <summary>Shows the table's rows in place of the grid's rows.</summary>
		public Result AddData(DataTable data)
		{
			return AddData(data, false);
		}

		/// <summary>Adds the table's rows; without append the grid is emptied first.</summary>
		public Result AddData(DataTable data, bool append)
		{
			if (!append)
				State.ClearData();
			return State.AddData(data);
		}

		internal void Reload()
		{
			Page page = Page as Page;
			if (string.IsNullOrEmpty(DataSource) || page == null || page.Applet == null || page.Applet.CompList == null)
				return;
			IEnumerable source = page.Applet.CompList.GetByID(DataSource) as IEnumerable;
			if (source == null)
				return;
			State.ClearData();
			foreach (object item in source)
				State.Rows.Add(MakeRow(item));
		}

		internal GridState.GridRow MakeRow(object item)
		{
			object key;
			DataRow row = item as DataRow;
			if (row != null)
				key = !string.IsNullOrEmpty(KeyField) && row.Table.Columns.Contains(KeyField) ? row[KeyField]
					: row.Table.Columns.Count > 0 ? row[0] : null;
			else
				key = string.IsNullOrEmpty(KeyField) ? null : Binding.Read(item, KeyField);
			GridState.GridRow gridRow = new GridState.GridRow(key);
			foreach (GridColumn column in _columns)
				gridRow.Cells.Add(row != null ? new GridState.GridCell(column, row, column.Field)
					: new GridState.GridCell(column, Binding.Read(item, column.Property)));
			return gridRow;
		}

		void IRuleSource.RuleDone(string method, Result result)
		{
			Page page = Page as Page;
			if (method == DeleteRule && result.IsSuccess && (page == null || !page.MessageShown))
				State.Rows.RemoveAll(r => State.DeletedKeys.Exists(k => GridState.KeyText(k) == GridState.KeyText(r.Key)));
		}

		protected override object SaveViewState()
		{
			ArrayList rows = new ArrayList();
			foreach (GridState.GridRow row in State.Rows)
			{
				object[] values = new object[row.Cells.Count + 1];
				values[0] = row.Key is int ? row.Key : (object)GridState.KeyText(row.Key);
				for (int i = 0; i < row.Cells.Count; i++)
					values[i + 1] = Binding.Text(row.Cells[i].Value);
				rows.Add(values);
			}
			bool[] flags = new bool[] { CanAdd, CanEdit, CanDelete };
			return new Triplet(base.SaveViewState(), rows, flags);
		}

		protected override void LoadViewState(object savedState)
		{
			Triplet state = (Triplet)savedState;
			base.LoadViewState(state.First);
			State.ClearData();
			foreach (object[] values in (ArrayList)state.Second)
			{
				GridState.GridRow row = new GridState.GridRow(values[0]);
				for (int i = 1; i < values.Length && i <= _columns.Count; i++)
					row.Cells.Add(new GridState.GridCell(_columns[i - 1], values[i]));
				State.Rows.Add(row);
			}
			bool[] flags = (bool[])state.Third;
			CanAdd = flags[0];
			CanEdit = flags[1];
			CanDelete = flags[2];
		}

		/// <summary>Posted: the selected key, then the deleted keys separated by commas.</summary>
		public bool LoadPostData(string postDataKey, NameValueCollection postCollection)
		{
			string posted = postCollection[postDataKey];
			if (posted == null)
				return false;
			string[] parts = posted.Replace("\r", "").Split('\n');
			State.SelectedKey = GridState.ParseKey(parts[0]);
			State.DeletedKeys.Clear();
			if (parts.Length > 1)
				foreach (string key in parts[1].Split(','))
					if (key.Length > 0)
						State.DeletedKeys.Add(GridState.ParseKey(key));
			return false;
		}

		public void RaisePostDataChangedEvent()
		{
		}

		/// <summary>A bound grid whose collection holds nothing (a search that found nothing) shows no rows.</summary>
		internal void DisplayEmptySource()
		{
			Page page = Page as Page;
			Welririx.Core.Business.IComponentCollection source = string.IsNullOrEmpty(DataSource) || page == null || page.Applet == null || page.Applet.CompList == null ? null
				: page.Applet.CompList.GetByID(DataSource) as Welririx.Core.Business.IComponentCollection;
			if (source != null && source.Count == 0)
				State.ClearData();
		}

		protected override void AddAttributesToRender(HtmlTextWriter writer)
		{
			writer.AddAttribute(HtmlTextWriterAttribute.Class, "wxGrid");
			base.AddAttributesToRender(writer);
		}

		protected override void RenderContents(HtmlTextWriter writer)
		{
			string grid = JSUtils.Quote(ClientID);
			string selected = State.SelectedKey == null ? "" : GridState.KeyText(State.SelectedKey);
			writer.Write("<input type=\"hidden\" id=\"" + ClientID + "_state\" name=\"" + UniqueID + "\" value=\"" + Binding.Html(selected) + "\" />");
			writer.Write("<table class=\"wxGridTable\"><tr>");
			foreach (GridColumn column in _columns)
				writer.Write("<th>" + Binding.Html(column.HeaderText) + "</th>");
			// As a navigation bar does with its buttons, the icon click is offered only when the
			// page's applet has the rule (one view serves several applets).
			Page page = Page as Page;
			bool iconClick = !string.IsNullOrEmpty(IconClickRule) && (page == null || page.Applet == null || page.Applet.HasRule(IconClickRule));
			// A double-click does what the bar's button of the same rule (Select) does: nothing while it is disabled.
			bool dblClick = !string.IsNullOrEmpty(DblClickRule) && (page == null || !page.FindAll<NavigationBar>().Exists(bar => bar.IsRuleDisabled(DblClickRule)));
			bool edit = CanEdit && !string.IsNullOrEmpty(EditRule);
			bool delete = CanDelete && !string.IsNullOrEmpty(DeleteRule);
			if (edit || delete)
				writer.Write("<th></th>");
			writer.Write("</tr>");
			foreach (GridState.GridRow row in State.Rows)
			{
				string key = JSUtils.Quote(GridState.KeyText(row.Key));
				writer.Write("<tr data-key=\"" + Binding.Html(GridState.KeyText(row.Key)) + "\"" + (GridState.KeyText(row.Key) == selected ? " class=\"wxSelected\"" : ""));
				writer.Write(" onclick=\"" + Binding.Html("wxGridSelect(this, " + grid + ", " + key + ", " + JSUtils.Quote(SelectRule) + ");") + "\"");
				if (dblClick)
					writer.Write(" ondblclick=\"" + Binding.Html("wxGridAction(event, " + grid + ", " + key + ", " + JSUtils.Quote(DblClickRule) + ", false);") + "\"");
				writer.Write(">");
				foreach (GridState.GridCell cell in row.Cells)
				{
					string text = cell.Column.Html ? Binding.Text(cell.Value) : Binding.Html(Binding.Text(cell.Value));
					if (cell.Column.Icon && iconClick)
						text = "<a href=\"javascript:void(0)\" class=\"wxGridIcon\" onclick=\"" + Binding.Html("wxGridAction(event, " + grid + ", " + key + ", " + JSUtils.Quote(IconClickRule) + ", false);") + "\">" + text + "</a>";
					writer.Write("<td>" + text + "</td>");
				}
				if (edit || delete)
				{
					writer.Write("<td class=\"wxGridActions\">");
					if (edit)
						writer.Write("<a href=\"javascript:void(0)\" class=\"wxGridEdit\" onclick=\"" + Binding.Html("wxGridAction(event, " + grid + ", " + key + ", " + JSUtils.Quote(EditRule) + ", false);") + "\">Edit</a> ");
					if (delete)
						writer.Write("<a href=\"javascript:void(0)\" class=\"wxGridDelete\" onclick=\"" + Binding.Html("wxGridAction(event, " + grid + ", " + key + ", " + JSUtils.Quote(DeleteRule) + ", true);") + "\">Delete</a>");
					writer.Write("</td>");
				}
				writer.Write("</tr>");
			}
			if (State.Rows.Count == 0)
				writer.Write("<tr><td class=\"wxGridEmpty\" colspan=\"" + (_columns.Count + 1) + "\">No rows</td></tr>");
			writer.Write("</table>");
			if (CanAdd && !string.IsNullOrEmpty(AddRule))
				writer.Write("<a href=\"javascript:void(0)\" class=\"wxGridAdd\" onclick=\"" + Binding.Html(Binding.Fire(AddRule, UniqueID)) + "\">Add</a>");
		}
	}
}
