/*
 * Declares a catalog component: its key, ID, site-relative file and thumbnail folders, provider,
 * mapped PhysicalPath, and add, update and delete calls, which AttachmentsCatalog implements over
 * core_attachments.attchcat.
 */
using Welririx.Core.Business;

namespace Welririx.Core.Attachments
{
	/// <summary>A catalog: a folder of a provider that holds attachments.</summary>
	public interface IAttachmentsCatalog : IComponent
	{
		int AttachmentsCatalogKey { get; set; }
		string CatalogID { get; set; }
		string URIPath { get; set; }
		string ThumbnailPath { get; set; }
		string Provider { get; }
		bool UseAsAttachment { get; }
		bool IsEnsureUniqueFileName { get; }
		string PhysicalPath { get; }
		bool IsLoaded { get; }
		object ExtraInfo { get; set; }
		bool ProcessCollectionsRecursively { get; set; }
		/// <summary>
		/// Each get queries the catalog's attachment rows again.
		/// </summary>
		IAttachmentCollection ATTCHMT { get; }

		Result AddCatalog(IAttachmentsCatalog catalog, object arg2, object arg3);
		Result UpdateCatalog(IAttachmentsCatalog catalog, object arg2, object arg3);
		Result DeleteCatalog(IAttachmentsCatalog catalog);
	}
}
