using System.Collections.Generic;

namespace Welririx.Core.SysConfig
{
	/// <summary>
	/// Attachment settings (appSettings "Attachments.*").
	/// </summary>
	public class AttachmentsConfig
	{
		/// <summary>Site-relative folder where uploads wait before they go into an EDMS.</summary>
		public string TemporaryEDMSUploadUrl
		{
			get { return ServerApplication.GetSetting("Attachments.TemporaryEDMSUploadUrl"); }
		}

		/// <summary>File extensions (without the dot) that may not be uploaded.</summary>
		public List<string> GetBlockedExtensions()
		{
			List<string> extensions = new List<string>();
			foreach (string item in (ServerApplication.GetSetting("Attachments.BlockedExtensions") ?? "").Split(','))
				if (item.Trim().Length > 0)
					extensions.Add(item.Trim().TrimStart('.'));
			return extensions;
		}
	}
}
