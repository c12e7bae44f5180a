using Welririx.Core;
using Welririx.UI.Web;
using Welririx.UI.Web.Controls;

namespace Welririx.EventMaintenance
{
	/// <summary>
	/// The formula popup: lists the event handlers (formulas) of a business object moniker and
	/// method signature; Select closes it and hands (int handler key, string display name) to the
	/// caller, Close hands nothing.
	/// </summary>
	public class FormulaPopupApplet : ChildVisualApplet
	{
		private const string _PAGE_POPUP = "/FormulaPopup.aspx";
		private const string _COMPLIST_HANDLERS = "EventHandlers";
		private const string _GRID_HANDLERS = "gFormulas";
		private const string _STATE_MONIKER = "BusinessObjectMoniker";
		private const string _STATE_METHOD_SIGNATURE = "MethodSignature";
		private const string _STATE_TITLE = "Title";

		/// <summary>
		/// Opens the popup for the handlers of the moniker and method signature. The event type
		/// key (-1: any) and the position are not used; a height of 0 means the default.
		/// </summary>
		public Result InitView(bool modal, string businessObjectMoniker, string methodSignature, int eventTypeKey, string title, int left, int top, int height)
		{
			SaveStateValue(_STATE_MONIKER, businessObjectMoniker);
			SaveStateValue(_STATE_METHOD_SIGNATURE, methodSignature);
			SaveStateValue(_STATE_TITLE, title);
			CompList.Add((EventHandlerCollection)NewComponent("Welririx.Core.EventHandlerCollection"), _COMPLIST_HANDLERS);
			string url = PagePath + _PAGE_POPUP;
			if (modal)
				return OpenModalWindow(url, 520, height > 0 ? height : 400, title);
			return OpenWindow(url, 520, height > 0 ? height : 400);
		}

		/// <summary>Loads the handlers into the grid.</summary>
		protected override Result InitialLoad()
		{
			Page.HeaderTitle = (string)GetStateValue(_STATE_TITLE);
			EventHandlerCollection handlers = (EventHandlerCollection)CompList.GetByID(_COMPLIST_HANDLERS);
			Result result = handlers.Load((string)GetStateValue(_STATE_MONIKER), (string)GetStateValue(_STATE_METHOD_SIGNATURE));
			Grid grid = FindControl<Grid>(_GRID_HANDLERS);
			if (grid != null)
				grid.State.Refresh(true);
			return result;
		}

		/// <summary>Closes the popup with the key and display name of the selected handler.</summary>
		public Result OnSelect()
		{
			GridState state = GetControlValue(GetDecoratedName(_GRID_HANDLERS)) as GridState;
			if (state != null && state.SelectedKey != null)
			{
				foreach (EventHandler handler in (EventHandlerCollection)CompList.GetByID(_COMPLIST_HANDLERS))
				{
					if (handler.HandlerKey.ToString() == state.SelectedKey.ToString())
						return CloseModalView(handler.HandlerKey, handler.HandlerDisplayName);
				}
			}
			return OpenMessageBox("Select a formula.");
		}
	}
}
