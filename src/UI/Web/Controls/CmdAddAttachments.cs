using System.Collections.Generic;
using Welririx.Core;
using Welririx.Core.Business;
using Welririx.Core.Web;

namespace Welririx.UI.Web.Controls
{
	/// <summary>
	/// Updates the attachment list (control id) of the window that holds it (this one or the
	/// opener of this dialog): appends the items, or reloads the list (FullRefresh).
	/// </summary>
	public class CmdAddAttachments : Command
	{
		public enum LoadMethods
		{
			Append,
			FullRefresh,
			NewRecordName
		}

		private readonly string _appletId;
		private readonly string _controlId;
		private readonly LoadMethods _method;
		private readonly CmdAttachmentItem[] _items;

		public CmdAddAttachments(string appletId, string controlId, LoadMethods method, params CmdAttachmentItem[] items)
		{
			_appletId = appletId;
			_controlId = controlId;
			_method = method;
			_items = items ?? new CmdAttachmentItem[0];
		}

		public CmdAddAttachments(string appletId, string controlId, CmdAttachmentItem[] items)
			: this(appletId, controlId, LoadMethods.Append, items)
		{
		}

		public bool RemoveAllAttachmentsFirst { get; set; }

		/// <summary>The link collection the list shows (for a full refresh).</summary>
		public IComponent BusinessObject { get; set; }

		public override Result Execute(Page page)
		{
			List<string> items = new List<string>();
			foreach (CmdAttachmentItem item in _items)
				items.Add(item.ToScript());
			page.AddScript(string.Format("wxAttachmentsUpdate({0}, {1}, {2}, {3}, [{4}]);", JSUtils.Quote(_appletId), JSUtils.Quote(_controlId),
				JSUtils.Quote(_method.ToString()), RemoveAllAttachmentsFirst ? "true" : "false", string.Join(", ", items.ToArray())));
			return Result.Success;
		}
	}
}
