using System;

namespace Welririx.UI.Web.Controls
{
	/// <summary>
	/// What an attachments control tells the applets it starts: its record (MainKey, of KeyType),
	/// its link collection class (Moniker, "...Collection"), its id and thumbnail size.
	/// </summary>
	[Serializable]
	public class AttachmentInfo
	{
		public string AppID { get; set; }
		public object MainKey { get; set; }
		public string Moniker { get; set; }
		public string KeyType { get; set; }
		public int ThumbnailWidth { get; set; }
		public int ThumbnailHeight { get; set; }
		public string ID { get; set; }
	}
}
