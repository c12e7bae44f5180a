/*
 * Declares what an attachment component offers: its row values and catalog, the EDMS upload file
 * and record, one-transaction row changes, and add, copy and delete helpers, which Attachment
 * implements over core_attachments.attchmt.
 */
using System.Collections.Generic;
using Welririx.Core.Business;

namespace Welririx.Core.Attachments
{
	/// <summary>A file of a catalog.</summary>
	public interface IAttachment : IComponent
	{
		int AttachmentKey { get; set; }
		string AttachmentID { get; set; }
		string AttachmentName { get; set; }
		string Description { get; set; }
		string ThumbFile { get; set; }
		string ThumbnailImageScript { get; set; }
		IAttachmentsCatalog Catalog { get; set; }
		/// <summary>
		/// For an EDMS catalog, this is the local file EDMSAttachment.Add uploads and then deletes;
		/// the document URI it gets back becomes AttachmentID.
		/// </summary>
		string EDMSFilename { get; set; }
		IComponent BusinessObject { get; set; }
		bool AutoLoad { get; set; }

		Result Update();
		Result BeginTransaction();
		Result BeginTransaction(string name);
		Result CommitTransaction();
		Result CommitTransaction(string name);
		Result RollBackTransaction();
		Result RollBackTransaction(string name);
		void CopyFrom(IAttachment source, bool arg2);
		Result AddAttachment(IAttachmentsCatalog catalog, IAttachment attachment, string path, Dictionary<string, string> metadata, object arg5);
		Result DeleteAttachment(IAttachmentsCatalog catalog, IAttachment attachment);
	}
}
