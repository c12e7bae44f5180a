using Welririx.Core.Business;
using Welririx.Core.Data;

namespace Welririx.UI.Web.Controls
{
	/// <summary>
	/// Helpers of the attachments control (a record's attachment list).
	/// </summary>
	public static class AttachmentsCtl
	{
		/// <summary>
		/// The record key property of a link collection: the primary key column of its table that
		/// is not the attachment key, else "RecordKey".
		/// </summary>
		public static string GetPrimaryKeyName(IComponent linkCollection)
		{
			SchemaTable schema = linkCollection == null ? null : linkCollection.GetTheSchemaTable();
			if (schema != null)
				foreach (object name in schema.PrimaryKeyColl)
					if (name is string && (string)name != "AttachmentKey")
						return (string)name;
			return "RecordKey";
		}
	}
}
