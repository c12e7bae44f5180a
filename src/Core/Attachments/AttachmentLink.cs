using Welririx.Core.Business;

namespace Welririx.Core.Attachments
{
	/// <summary>
	/// The link of a record to an attachment (core_attachments.attchlnk, primary key RecordKey and
	/// Attachment). The link's PrimaryKey is the record key.
	/// </summary>
	public class AttachmentLink : Component, IAttachmentLink
	{
		public AttachmentLink()
			: base("core_attachments", "attchlnk")
		{
			RecordKey = new LinkedRecord();
			Attachment = new Attachment();
		}

		/// <summary>The record; its PrimaryKey is the record key.</summary>
		public LinkedRecord RecordKey { get; set; }

		public IAttachment Attachment { get; set; }

		public override object PrimaryKey
		{
			get { return RecordKey.PrimaryKey; }
			set { RecordKey.PrimaryKey = value; }
		}

		/// <summary>Nothing is held back: Add and AddAttachmentLink write the row.</summary>
		public void SetDirty()
		{
		}

		public Result AddAttachmentLink()
		{
			return Add();
		}
	}

	/// <summary>A record that attachments are linked to, known only by its key (PrimaryKey).</summary>
	public class LinkedRecord : Component
	{
	}
}
