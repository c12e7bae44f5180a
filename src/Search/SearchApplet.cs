using System.Collections.Generic;
using Welririx.Core;
using Welririx.Core.Data;
using Welririx.Core.Data.Paging;
using Welririx.UI.Web;
using Welririx.UI.Web.Controls;

namespace Welririx.Search
{
	/// <summary>
	/// A search screen: the generic search page (/Search/SearchPage.aspx) with the applet's search
	/// view (criteria and a result grid) in its container "SearchContainer". Search raises
	/// PerformSearch; Select closes the screen and hands the result grid's state (GridState, its
	/// selected row) to the caller.
	/// </summary>
	public class SearchApplet : VisualApplet
	{
		public const string SearchContainerId = "SearchContainer";
		private const string SearchPageUrl = "/Search/SearchPage.aspx";

		public string DefaultTitle { get; set; }

		public Result InitView(bool modal, string viewPath)
		{
			return InitView(modal, true, viewPath);
		}

		/// <summary>Shows the search page with the view: in a new window when modal, else in the current window.</summary>
		public Result InitView(bool modal, bool showSearch, string viewPath)
		{
			RecordView(SearchContainerId, viewPath);
			string url = Welririx.Core.Web.HttpUtility.PrependApplicationPathToUrl(SearchPageUrl);
			if (modal)
				return OpenModal(url, 800, 600, DefaultTitle);
			return ShowViewPage(url);
		}

		/// <summary>Puts the rows of the search result into the grid.</summary>
		protected virtual Result LoadGridData(DataTablePager table, GridState gridState)
		{
			gridState.ClearData();
			Result r = gridState.AddData(table);
			gridState.Refresh(false);
			return r;
		}

		/// <summary>
		/// The search of the view's criteria: the result grid gets the columns its columns are
		/// bound to ("AttachmentsCatalog.CatalogID", a table of the applet's product family: its
		/// namespace without "Welririx."), and each edit box bound to a column that holds text keeps
		/// the rows whose column starts with it (a text with % is a pattern as it is). A screen
		/// may do its own search instead.
		/// </summary>
		public virtual Result PerformSearch()
		{
			List<Grid> grids = Page == null ? new List<Grid>() : Page.FindAll<Grid>();
			if (grids.Count == 0)
				return Result.Success;
			string family = GetType().Namespace.Substring("Welririx.".Length);
			SqlBuilder query = new SqlBuilder(CurrentUser.UsersDefaultProvider);
			bool hasTable = false;
			foreach (GridColumn column in grids[0].Columns)
			{
				if (string.IsNullOrEmpty(column.Bind))
					continue;
				if (!hasTable)
					query.AddTableToQuery(family, column.Bind.Substring(0, column.Bind.IndexOf('.')));
				hasTable = true;
				query.AddSelectColumn(family, column.Bind);
			}
			DBOperativeCollection criteria = new DBOperativeCollection();
			foreach (EditBox box in Page.FindAll<EditBox>())
			{
				string text = box.Text.Trim();
				if (!string.IsNullOrEmpty(box.Bind) && text.Length > 0)
					criteria.Add(new IDOperativeByCommonID(family, box.Bind, ComparisonOperator.Like, text.Contains("%") ? text : text + "%"));
			}
			query.SetAllWhereOperatives(criteria);
			DataSetPager results;
			Result r = query.ExecuteSql(out results);
			if (!r.IsSuccess)
				return r;
			return r + LoadGridData(results.Tables[0], grids[0].State);
		}

		public Result OnSearch()
		{
			return PerformSearch();
		}

		/// <summary>Closes the screen; the caller's delegate gets the state of the result grid.</summary>
		public Result OnSelect()
		{
			foreach (Grid grid in Page.FindAll<Grid>())
				return Close(new object[] { grid.State });
			return Close(new object[0]);
		}
	}
}
