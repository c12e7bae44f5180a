using Welririx.Core.Business;

namespace Welririx.Core.Attachments
{
	/// <summary>The link of a record to an attachment.</summary>
	public interface IAttachmentLink : IComponent
	{
		IAttachment Attachment { get; set; }

		void SetDirty();
		Result SetDataValue(string name, object value);
		Result AddAttachmentLink();
	}
}
