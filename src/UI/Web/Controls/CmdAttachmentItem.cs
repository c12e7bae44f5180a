/*
 * Holds one attachment list entry; ToScript turns it into the JavaScript object literal that
 * CmdAddAttachments puts into wxAttachmentsUpdate.
 */
using Welririx.Core.Web;

namespace Welririx.UI.Web.Controls
{
	/// <summary>
	/// One attachment as an attachment list shows it.
	/// </summary>
	public class CmdAttachmentItem
	{
		public int AttachmentKey { get; set; }
		public int CatalogKey { get; set; }
		public string Filename { get; set; }
		public string ThumbnailUrl { get; set; }
		public string Description { get; set; }
		public bool IsGraphic { get; set; }
		public string Moniker { get; set; }
		public bool ShowDeleteCommand { get; set; }

		internal string ToScript()
		{
			// Strings go through JSUtils.Quote, numbers are written as they are and booleans as
			// true or false; for example, AttachmentKey 5 gives attachmentKey: 5.
			return "{ attachmentKey: " + AttachmentKey + ", catalogKey: " + CatalogKey
				+ ", filename: " + JSUtils.Quote(Filename) + ", thumbnailUrl: " + JSUtils.Quote(ThumbnailUrl)
				+ ", description: " + JSUtils.Quote(Description) + ", isGraphic: " + (IsGraphic ? "true" : "false")
				+ ", moniker: " + JSUtils.Quote(Moniker) + ", showDelete: " + (ShowDeleteCommand ? "true" : "false") + " }";
		}
	}
}
