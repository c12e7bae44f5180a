/*
 * Queues a browser script that opens a message box once the page has loaded, and flags the page as
 * having shown a message. A Yes/No box also passes the callback's applet id, moniker, method and
 * default button name to the script.
 */
using Welririx.Core;
using Welririx.Core.Web;

namespace Welririx.UI.Web.Controls
{
	/// <summary>
	/// Shows a message. A Yes/No box posts the answer (the MessageBoxButton name) to the rule given
	/// as its callback.
	/// </summary>
	public class CmdShowMessageBox : Command
	{
		public enum MessageBoxType
		{
			OK,
			YesNo
		}

		public enum MessageBoxButton
		{
			OK,
			Yes,
			No
		}

		/// <summary>
		/// Only the six-argument constructor sets the callback fields and the default button. The
		/// one-argument form leaves them null and OK.
		/// </summary>
		private readonly MessageBoxType _type;
		private readonly string _appletId;
		private readonly string _moniker;
		private readonly string _method;
		private readonly MessageBoxButton _defaultButton;

		public CmdShowMessageBox(string message)
		{
			Message = message;
			_type = MessageBoxType.OK;
		}

		public CmdShowMessageBox(string message, MessageBoxType type, string appletId, string moniker, string method, MessageBoxButton defaultButton)
		{
			Message = message;
			_type = type;
			_appletId = appletId;
			_moniker = moniker;
			_method = method;
			_defaultButton = defaultButton;
		}

		public string Message { get; private set; }

		public override Result Execute(Page page)
		{
			// Page.RaiseEvent reads this flag so a failing rule's message does not open a second
			// box, and Grid keeps rows whose delete produced a message.
			page.MessageShown = true;
			if (_type == MessageBoxType.YesNo)
				page.AddScript(string.Format("wxConfirm({0}, {1}, {2}, {3}, {4});", JSUtils.Quote(Message), JSUtils.Quote(_appletId),
					JSUtils.Quote(_moniker), JSUtils.Quote(_method), JSUtils.Quote(_defaultButton.ToString())));
			else
				page.AddScript("wxMessage(" + JSUtils.Quote(Message) + ");");
			return Result.Success;
		}
	}
}
