using System.Collections.Generic;
using System.Web.UI;
using System.Web.UI.WebControls;
using Welririx.Core.Attachments;
using Welririx.Core.Business;
using Welririx.Core.Data;
using Welririx.Core.Security;
using Welririx.Core.Web;

namespace Welririx.UI.Web.Controls
{
	/// <summary>
	/// The attachments control: the attachment list of one record. It shows the links of the link
	/// collection its page's applet keeps under DataSource (thumbnail, file name, description; a
	/// click raises OpenRule with the attachment key), offers the commands NewRule, CatalogRule and
	/// ExistingRule of the page's applet (a command whose rule the applet lacks is not shown), and in
	/// the browser takes the list updates of the dialogs started from it (wxAttachmentList).
	/// </summary>
	public class AttachmentsCtl : WebControl
	{
		public AttachmentsCtl() : base(HtmlTextWriterTag.Div)
		{
		}

		/// <summary>The CompList id of the record's link collection.</summary>
		public string DataSource { get; set; }

		/// <summary>The class of the link collection, e.g. "Welririx.Core.Attachments.AttachmentLinkCollection".</summary>
		public string Moniker { get; set; }

		/// <summary>The type of the record key: "System.String" or "System.Int32".</summary>
		public string KeyType { get; set; }

		public int ThumbnailWidth { get; set; }
		public int ThumbnailHeight { get; set; }

		public string NewRule { get; set; }
		public string CatalogRule { get; set; }
		public string ExistingRule { get; set; }
		public string OpenRule { get; set; }

		/// <summary>What the applets started from the list get: the record key, the link class, the list's id.</summary>
		public AttachmentInfo CreateInfo(object mainKey)
		{
			AttachmentInfo info = new AttachmentInfo();
			info.MainKey = mainKey;
			info.Moniker = Moniker;
			info.KeyType = KeyType;
			info.ThumbnailWidth = ThumbnailWidth;
			info.ThumbnailHeight = ThumbnailHeight;
			info.ID = ClientID;
			return info;
		}

		/// <summary>The list entries of the links whose catalog the user may view.</summary>
		public static List<CmdAttachmentItem> Items(System.Collections.IEnumerable links, IUserInfo user, int thumbnailWidth, int thumbnailHeight)
		{
			List<CmdAttachmentItem> items = new List<CmdAttachmentItem>();
			foreach (IAttachmentLink link in links)
			{
				IAttachment attachment = link.Attachment;
				IAttachmentsCatalog catalog = attachment.Catalog;
				string right = "Resource/Attachments Catalog/" + catalog.CatalogID;
				if (!user.HaveAccRight(right + "/View Attachment", right + "/View Attachment"))
					continue;
				// An EDMS attachment's AttachmentID is its document URI: it has no file here.
				bool edms = catalog.Provider != "Fileserver Provider";
				ImageUtility.CheckAndFixThumbnail(attachment, thumbnailWidth, thumbnailHeight);
				CmdAttachmentItem item = new CmdAttachmentItem();
				item.AttachmentKey = attachment.AttachmentKey;
				item.Filename = edms ? attachment.AttachmentName : attachment.AttachmentID;
				item.ThumbnailUrl = edms ? "" : string.Format("/{0}/{1}", catalog.ThumbnailPath, attachment.ThumbFile);
				// A catalog link has no file of its own: its folders.png is the site's.
				if (IsCatalogLink(attachment))
					item.ThumbnailUrl = "/Core/Attachments/folders.png";
				item.Description = attachment.Description;
				items.Add(item);
			}
			return items;
		}

		/// <summary>Whether the attachment is a link to a whole catalog (AddExistingCatalog), not a file.</summary>
		public static bool IsCatalogLink(IAttachment attachment)
		{
			return attachment.Description == "Linked Catalog" && attachment.ThumbFile == "folders.png";
		}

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

		protected override void AddAttributesToRender(HtmlTextWriter writer)
		{
			writer.AddAttribute(HtmlTextWriterAttribute.Class, "wxAttachments");
			writer.AddAttribute("data-open", OpenRule ?? "");
			base.AddAttributesToRender(writer);
		}

		protected override void RenderContents(HtmlTextWriter writer)
		{
			Page page = Page as Page;
			VisualApplet applet = page == null ? null : page.Applet;
			System.Collections.IEnumerable links = applet == null || applet.CompList == null || string.IsNullOrEmpty(DataSource) ? null
				: applet.CompList.GetByID(DataSource) as System.Collections.IEnumerable;
			if (links == null)
				return;
			writer.Write("<div class=\"wxAttachmentCommands\">");
			RenderCommand(writer, applet, NewRule, "New Attachment");
			RenderCommand(writer, applet, CatalogRule, "From catalog");
			RenderCommand(writer, applet, ExistingRule, "Existing attachment");
			writer.Write("</div><table class=\"wxAttachmentTable\">");
			List<CmdAttachmentItem> items = Items(links, applet.CurrentUser, ThumbnailWidth, ThumbnailHeight);
			foreach (CmdAttachmentItem item in items)
			{
				string open = Binding.Html("wxAttachmentOpen(" + JSUtils.Quote(ClientID) + ", " + item.AttachmentKey + ");");
				writer.Write("<tr data-key=\"" + item.AttachmentKey + "\"><td><a href=\"javascript:void(0)\" onclick=\"" + open + "\"><img src=\""
					+ (item.ThumbnailUrl.Length == 0 ? "" : Binding.Html(Welririx.Core.Web.HttpUtility.PrependApplicationPathToUrl(item.ThumbnailUrl))) + "\" alt=\"\" /></a></td>"
					+ "<td><a href=\"javascript:void(0)\" onclick=\"" + open + "\">" + Binding.Html(item.Filename) + "</a></td>"
					+ "<td>" + Binding.Html(item.Description) + "</td></tr>");
			}
			writer.Write("</table>");
			if (items.Count == 0)
				writer.Write("<div class=\"wxAttachmentsEmpty\">No attachments</div>");
			writer.Write("<script type=\"text/javascript\">window.wxAttachmentList = wxAttachmentListUpdate;</script>");
		}

		private void RenderCommand(HtmlTextWriter writer, VisualApplet applet, string rule, string text)
		{
			if (string.IsNullOrEmpty(rule) || !applet.HasRule(rule))
				return;
			writer.Write("<a href=\"javascript:void(0)\" class=\"wxAttachmentCommand\" onclick=\"" + Binding.Html(Binding.Fire(rule, UniqueID)) + "\">"
				+ Binding.Html(text) + "</a> ");
		}
	}
}
