using System;
using Welririx.Core.Data;

namespace Welririx.Core.Attachments
{
	/// <summary>
	/// Search and thumbnail helpers shared by the catalog applets.
	/// </summary>
	[Serializable]
	public partial class AttachmentCatalogAppletBase
	{
		/// <summary>
		/// The filter of an attachment search in the attachment's catalog: each text that is not
		/// empty must match its column, with LIKE when it holds '%', else exactly; catalog links are left out.
		/// </summary>
		public DBOperativeCollection BuildSearchRequest(string attachmentName, string fileName, string description, IAttachment attachment)
		{
			DBOperativeCollection operatives = new DBOperativeCollection();
			operatives.Add(new IDOperativeByCommonID("Core.Attachments", "Attachment.Catalog", ComparisonOperator.Equal, attachment.Catalog.AttachmentsCatalogKey));
			// A catalog link's row (AddExistingCatalog) is no file: left out as in the catalog counts.
			operatives.Add(new IDOperativeByCommonID("Core.Attachments", "Attachment.Description", ComparisonOperator.NotEqualTo, "Linked Catalog"));
			AddTextFilter(operatives, "Attachment.AttachmentName", attachmentName);
			AddTextFilter(operatives, "Attachment.AttachmentID", fileName);
			AddTextFilter(operatives, "Attachment.Description", description);
			return operatives;
		}

		private static void AddTextFilter(DBOperativeCollection operatives, string commonId, string text)
		{
			if (!string.IsNullOrEmpty(text))
				operatives.Add(new IDOperativeByCommonID("Core.Attachments", commonId,
					text.IndexOf('%') >= 0 ? ComparisonOperator.Like : ComparisonOperator.Equal, text));
		}
	}
}
