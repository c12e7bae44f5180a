using Welririx.Core;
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

		/// <summary>The search of the view's criteria; the applet of each screen does it.</summary>
		public virtual Result PerformSearch()
		{
			return Result.Success;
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
