using Welririx.Core.Business;
using Welririx.Core.Data;

namespace Welririx.Core.Attachments
{
	/// <summary>
	/// A catalog (core_attachments.attchcat, LoadByID by CatalogID). URIPath is the site-relative
	/// folder of a file server catalog's files; ATTCHMT are its attachments.
	/// </summary>
	public class AttachmentsCatalog : Component, IAttachmentsCatalog
	{
		public AttachmentsCatalog()
			: base("core_attachments", "attchcat")
		{
			CatalogID = "";
			URIPath = "";
			ThumbnailPath = "";
			Provider = "";
			Description = "";
		}

		public int AttachmentsCatalogKey { get; set; }
		public string CatalogID { get; set; }
		public string URIPath { get; set; }
		public string ThumbnailPath { get; set; }
		public string Provider { get; set; }
		public string Description { get; set; }
		public bool UseAsAttachment { get; set; }
		public bool IsEnsureUniqueFileName { get; set; }
		public object ExtraInfo { get; set; }
		public bool ProcessCollectionsRecursively { get; set; }

		protected override string IdProperty
		{
			get { return "CatalogID"; }
		}

		/// <summary>The physical folder of URIPath.</summary>
		public string PhysicalPath
		{
			get { return Welririx.Core.Web.HttpUtility.MapPath("/" + URIPath); }
		}

		/// <summary>The catalog's attachments, read on each use.</summary>
		public IAttachmentCollection ATTCHMT
		{
			get
			{
				AttachmentCollection attachments = new AttachmentCollection();
				attachments.UserInfo = UserInfo;
				attachments.Parent = this;
				DBOperativeCollection operatives = new DBOperativeCollection();
				operatives.Add(new IDOperativeByCommonID("Core.Attachments", "Attachment.Catalog", ComparisonOperator.Equal, AttachmentsCatalogKey));
				attachments.Load(operatives);
				return attachments;
			}
		}

		public Result AddCatalog(IAttachmentsCatalog catalog, object arg2, object arg3)
		{
			return catalog.Add();
		}

		public Result UpdateCatalog(IAttachmentsCatalog catalog, object arg2, object arg3)
		{
			return ((Component)catalog).Update();
		}

		/// <summary>Deletes the catalog; refused (Code 6012) while it holds attachments.</summary>
		public Result DeleteCatalog(IAttachmentsCatalog catalog)
		{
			return ((Component)catalog).Delete();
		}
	}
}
