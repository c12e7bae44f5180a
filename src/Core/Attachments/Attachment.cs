using System.Collections.Generic;
using System.IO;
using Welririx.Core.Business;
using Welririx.Core.Data;

namespace Welririx.Core.Attachments
{
	/// <summary>
	/// An attachment (core_attachments.attchmt, LoadByID by AttachmentID): the file AttachmentID
	/// in the folder of its Catalog, shown as AttachmentName, with the thumbnail ThumbFile in the
	/// catalog's ThumbnailPath.
	/// </summary>
	public class Attachment : Component, IAttachment
	{
		public Attachment()
			: base("core_attachments", "attchmt")
		{
			Catalog = new AttachmentsCatalog();
			AttachmentID = "";
			AttachmentName = "";
			Description = "";
			ThumbFile = "";
			AutoLoad = true;
		}

		public int AttachmentKey { get; set; }
		public IAttachmentsCatalog Catalog { get; set; }
		public string AttachmentID { get; set; }
		public string AttachmentName { get; set; }
		public string Description { get; set; }
		public string ThumbFile { get; set; }
		public string ThumbnailImageScript { get; set; }
		public string EDMSFilename { get; set; }
		public IComponent BusinessObject { get; set; }
		public bool AutoLoad { get; set; }

		protected override string IdProperty
		{
			get { return "AttachmentID"; }
		}

		/// <summary>Takes the row values (and the catalog) of source.</summary>
		public void CopyFrom(IAttachment source, bool arg2)
		{
			AttachmentKey = source.AttachmentKey;
			Catalog = source.Catalog;
			AttachmentID = source.AttachmentID;
			AttachmentName = source.AttachmentName;
			Description = source.Description;
			ThumbFile = source.ThumbFile;
		}

		/// <summary>Writes the attachment's row into the catalog.</summary>
		public Result AddAttachment(IAttachmentsCatalog catalog, IAttachment attachment, string path, Dictionary<string, string> metadata, object arg5)
		{
			attachment.Catalog = catalog;
			return attachment.Add();
		}

		/// <summary>
		/// Deletes the attachment's row, then its file and thumbnail unless another row of the
		/// catalog names them. A row still linked to a record is not deleted (Code 6012).
		/// </summary>
		public Result DeleteAttachment(IAttachmentsCatalog catalog, IAttachment attachment)
		{
			Result result = ((Component)attachment).Delete();
			if (result.IsSuccess && !result.IsNoDataFound)
			{
				DeleteUnusedFile(catalog, "attchmtid", attachment.AttachmentID, catalog.URIPath);
				DeleteUnusedFile(catalog, "thumbfile", attachment.ThumbFile, catalog.ThumbnailPath);
			}
			return result;
		}

		private static void DeleteUnusedFile(IAttachmentsCatalog catalog, string column, string file, string folder)
		{
			if (string.IsNullOrEmpty(file)
				|| (long)Db.Scalar(null, "SELECT COUNT(*) FROM core_attachments.attchmt WHERE attchmtcatkey = @p0 AND " + column + " = @p1",
					catalog.AttachmentsCatalogKey, file) > 0)
				return;
			string path = Welririx.Core.Web.HttpUtility.MapPath("/" + folder + "/" + file);
			if (File.Exists(path))
				File.Delete(path);
		}
	}
}
