using Welririx.Core.Business;

namespace Welririx.Core.Attachments
{
	/// <summary>Catalogs (all of them for Load()).</summary>
	public class AttachmentsCatalogCollection : ComponentCollection<AttachmentsCatalog>, IAttachmentsCatalogCollection
	{
	}
}
