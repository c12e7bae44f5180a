using Welririx.Core;
using Welririx.UI.Web.Controls;
using Welririx.UI.Web.Events;

namespace Welririx.UI.Web
{
	/// <summary>
	/// A top applet whose view fills the current window and swaps user controls into its containers.
	/// </summary>
	public class ContainedVisualApplet : VisualApplet
	{
		/// <summary>The catalog lookup of the attachments module, the generic search of this site.</summary>
		private const string GenericSearchApplet = "Welririx.Core.Attachments.AttachmentCatalogPopupApplet";

		public Result SetViewPage(string path)
		{
			return ShowViewPage(path);
		}

		/// <summary>Opens the search window; its selection (a GridState) comes back to the callback.</summary>
		public void OpenGenericSearchWindow(EventDelegate callback, bool modal, bool multiSelect)
		{
			CallChildApplet(GenericSearchApplet, callback, modal);
		}

		/// <summary>Shows the message beside the edit box (any other control: in a message box).</summary>
		public void SetValidationMessage(string controlName, string message)
		{
			EditBox box = FindControl(controlName) as EditBox;
			if (box != null)
				box.ValidationMessage = message;
			else
				OpenMessageBox(message);
		}

		/// <summary>The prefix that the current view puts before the names of its controls.</summary>
		public string ControlDecorator
		{
			get { return Page == null ? "" : Page.ControlDecorator; }
		}
	}
}
