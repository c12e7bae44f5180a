using System;
using System.IO;
using System.Web;
using Welririx.Core;
using Welririx.Core.Attachments;
using Welririx.Core.Business;
using Welririx.UI.Web;
using Welririx.UI.Web.Controls;
using Welririx.UI.Web.Events;

namespace Welririx
{
	/// <summary>
	/// The start page: signs in the user named by ?user= (else appSettings DefaultUser) and starts
	/// the screens. It is the view of a RecordApplet (started on the first visit): a record key
	/// typed by the user and that record's attachment list.
	/// </summary>
	public class Default : Welririx.UI.Web.Controls.Page
	{
		public const string RecordAppletMoniker = "Welririx.RecordApplet";

		protected System.Web.UI.WebControls.Label lblUser;

		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);
			string userId = Request.QueryString["user"];
			if (userId != null || ServerApplication.CurrentUser == null)
				Session[ServerApplication.CurrentUserSessionKey] = Welririx.Core.Security.User.Load(userId ?? ServerApplication.GetSetting("DefaultUser"));
			Welririx.Core.Security.User user = ServerApplication.CurrentUser as Welririx.Core.Security.User;
			lblUser.Text = user == null ? "nobody (unknown user " + Server.HtmlEncode(userId) + ")" : Server.HtmlEncode(user.UserName + " (" + user.UserID + ")");
			if (user != null && !(Applet is RecordApplet))
				Start(RecordAppletMoniker);
		}

		protected void StartCatalog(object sender, EventArgs e)
		{
			Start("Welririx.Core.Attachments.CatalogApplet");
		}

		protected void StartEdmsProviders(object sender, EventArgs e)
		{
			Start("Welririx.Core.Attachments.EDMSProvider_LookupApplet");
		}

		private void Start(string moniker)
		{
			Result r = VisualApplet.StartApplet(moniker, this);
			if (!r.IsSuccess)
				AddCommand(new CmdShowMessageBox(r.Message));
		}
	}

	/// <summary>
	/// The record of the start page: a key typed by the user (ebRecordKey) and its attachment list
	/// (the AttachmentsCtl attRecord over the record's link collection, CompList id
	/// "AttachmentLink"). The list's commands start the record-bound applets with
	/// InitView(object[] { AttachmentInfo, link collection }); when one of them closes, its
	/// delegate AttachmentsChanged reads the list again.
	/// </summary>
	public class RecordApplet : ContainedVisualApplet
	{
		private const string LinksId = "AttachmentLink";
		private const string ListId = "attRecord";
		private const string RecordKeyState = "RecordKey";
		private const string FileProvider = "Fileserver Provider";

		private string RecordKey
		{
			get { return GetStateValue(RecordKeyState) as string ?? ""; }
		}

		public override Result InitView()
		{
			return SetViewPage(Welririx.Core.Web.HttpUtility.PrependApplicationPathToUrl("/Default.aspx"));
		}

		protected override Result InitialLoad()
		{
			SetControlValue("ebRecordKey", RecordKey);
			return LoadLinks();
		}

		/// <summary>Shows the attachments of the record whose key is typed.</summary>
		public Result OnShowRecord()
		{
			SaveStateValue(RecordKeyState, (GetControlValue("ebRecordKey") as string ?? "").Trim());
			return LoadLinks();
		}

		public Result OnNewAttachment()
		{
			return StartRecordApplet("Welririx.Core.Attachments.AttachmentApplet");
		}

		public Result OnAttachFromCatalog()
		{
			return StartRecordApplet("Welririx.Core.Attachments.CatalogPopupApplet");
		}

		public Result OnAttachExisting()
		{
			return StartRecordApplet("Welririx.Core.Attachments.ExistingCatalogsPopupApplet");
		}

		/// <summary>
		/// Opens the attachment as the catalog screen does: an image in a window (ShowAttachment),
		/// any other file through the download frame (DownloadAttachment); EDMS documents by
		/// reference. A file server attachment whose file is gone starts MissingFileApplet.
		/// </summary>
		public Result OnOpenAttachment(int key)
		{
			IAttachment attachment = (IAttachment)NewComponent("Welririx.Core.Attachments.Attachment");
			attachment.AttachmentKey = key;
			Result r = attachment.LoadByKey();
			if (!r.IsSuccess || r.IsNoDataFound)
				return r;
			// A catalog link has no file: it opens that catalog alone to browse.
			if (AttachmentsCtl.IsCatalogLink(attachment))
				return StartRecordApplet("Welririx.Core.Attachments.ExistingCatalogsPopupApplet", attachment.Catalog.AttachmentsCatalogKey);
			string query = "AttachmentKey=" + key;
			if (attachment.Catalog.Provider == FileProvider)
			{
				if (!File.Exists(Welririx.Core.Web.HttpUtility.MapPath("/" + attachment.Catalog.URIPath + "/" + attachment.AttachmentID)))
					return CallChildApplet("Welririx.Core.Attachments.MissingFileApplet", new EventDelegate(AttachmentsChanged), key);
			}
			else
			{
				// The name the user gave may have no extension: the document URI then tells the type.
				string mime = MimeMapping.GetMimeMapping(attachment.AttachmentName);
				query = new CmdAttachmentsIdToUriMap(VContext.InstanceId).Add(attachment.AttachmentID, attachment.AttachmentName,
					mime == "application/octet-stream" ? MimeMapping.GetMimeMapping(attachment.AttachmentID) : mime);
			}
			string description = HttpUtility.JavaScriptStringEncode(attachment.Description, false);
			string script = ImageUtility.IsKnownGraphicType(attachment.AttachmentID) || ImageUtility.IsKnownGraphicType(attachment.AttachmentName)
				? "OpenAttachmentWindowGraphic('" + Welririx.Core.Web.HttpUtility.PrependApplicationPathToUrl("/Core/Attachments/ShowAttachment.aspx?" + query) + "', '', '" + description + "');"
				: "RedirectToDownloadFrame('" + Welririx.Core.Web.HttpUtility.PrependApplicationPathToUrl("/Core/Attachments/DownloadAttachment.aspx?" + query) + "', '', '" + description + "');";
			return Page.AddCommand(new CmdRenderScript(script));
		}

		/// <summary>The delegate of the applets started from the list: the list is read again.</summary>
		public Result AttachmentsChanged(params object[] vals)
		{
			return LoadLinks();
		}

		private Result StartRecordApplet(string moniker, params object[] more)
		{
			if (RecordKey.Length == 0)
				return OpenMessageBox("Type a record key first.");
			AttachmentsCtl list = FindControl<AttachmentsCtl>(ListId);
			object[] vals = new object[2 + more.Length];
			vals[0] = list.CreateInfo(RecordKey);
			vals[1] = CompList.GetByID(LinksId);
			more.CopyTo(vals, 2);
			return CallChildApplet(moniker, new EventDelegate(AttachmentsChanged), vals);
		}

		/// <summary>Reads the links of the record into the link collection the list shows.</summary>
		private Result LoadLinks()
		{
			IAttachmentLinkCollection links = (IAttachmentLinkCollection)CompList.GetByID(LinksId);
			if (links == null)
			{
				links = (IAttachmentLinkCollection)NewComponent(FindControl<AttachmentsCtl>(ListId).Moniker);
				CompList.Add(links, LinksId);
			}
			links.PrimaryKey = RecordKey;
			((Component)links).Parent = new LinkedRecord { PrimaryKey = RecordKey };
			Result r = RecordKey.Length == 0 ? links.Clear() : links.Load();
			if (!r.IsSuccess)
				OpenMessageBox(r.Message);
			return r;
		}
	}
}
