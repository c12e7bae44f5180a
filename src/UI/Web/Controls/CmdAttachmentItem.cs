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
			return "{ attachmentKey: " + AttachmentKey + ", catalogKey: " + CatalogKey
				+ ", filename: " + Binding.Js(Filename) + ", thumbnailUrl: " + Binding.Js(ThumbnailUrl)
				+ ", description: " + Binding.Js(Description) + ", isGraphic: " + (IsGraphic ? "true" : "false")
				+ ", moniker: " + Binding.Js(Moniker) + ", showDelete: " + (ShowDeleteCommand ? "true" : "false") + " }";
		}
	}
}
