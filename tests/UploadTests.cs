/*
 * Exercises the new-attachment path through WebTestHost. A record's list opens the AddAttachment
 * dialog, and the upload frame's createEntries or Submit1 click then stores the file in the
 * catalog folder, adds the attachment row, links it to the record and scripts the list update.
 * Each test owns a fresh TestCatalog with unique file names on, which is disposed afterwards
 * together with its rows and folder. Results are read back from the database through Stored and
 * from disk through Files, so the asserts see both sides of each upload or refusal. Other tests
 * cover the catalog lookup, user rights, the pages that serve attachments and the metadata box.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Web;
using Welririx.Core;
using Welririx.Core.Attachments;
using Welririx.UI.Web.Controls;
using Xunit;
using static Welririx.Tests.WebTestHost;

namespace Welririx.Tests
{
	/// <summary>
	/// New attachments: the start page's record list, the AddAttachment dialog with its
	/// catalog lookup, the upload frame (SubmitFrame: form upload and dropped files) and the rules
	/// of an upload, run as the pages join them; each test makes its own catalog and record.
	/// </summary>
	public class UploadTests : IDisposable
	{
		/// <summary>
		/// The description "Upload test" is what the lookup test searches for as "Upload%"; unique
		/// names start on, so a repeated file name gets a numbered copy until a test switches it
		/// off.
		/// </summary>
		private readonly TestCatalog _catalog = new TestCatalog("U", "Upload test", true);
		private readonly WebTestHost _host = new WebTestHost("admin");

		public void Dispose()
		{
			_catalog.Dispose();
		}

		/// <summary>
		/// Gives this catalog's attachment IDs in key order, joined with '|' in SQL. With no rows
		/// string_agg yields NULL, which comes back as DBNull, and "as string" turns that into
		/// null, hence the empty array.
		/// </summary>
		private string[] Stored()
		{
			string ids = Sql("SELECT string_agg(attchmtid, '|' ORDER BY attchmtkey) FROM core_attachments.attchmt WHERE attchmtcatkey = @p0", _catalog.Key) as string;
			return ids == null ? new string[0] : ids.Split('|');
		}

		private string[] Files()
		{
			// File names are sorted by the default culture-aware string comparison, which sets the
			// order of the expected arrays.
			return Directory.GetFiles(_catalog.Folder).Select(Path.GetFileName).OrderBy(f => f).ToArray();
		}

		/// <summary>
		/// A blank 40x20 image encoded as PNG in memory, so an upload carries a real image that
		/// gets a graphic thumbnail.
		/// </summary>
		private static byte[] Png()
		{
			using (Bitmap image = new Bitmap(40, 20))
			using (MemoryStream stream = new MemoryStream())
			{
				image.Save(stream, ImageFormat.Png);
				return stream.ToArray();
			}
		}

		/// <summary>OK of the dialog through a new upload frame; the refusal's text or null.</summary>
		private string Submit(WebTestHost host, TestView dialog, string file, byte[] content, string attachmentName = "", string catalogId = null)
		{
			return host.Frame(dialog).Submit(dialog, file, content, attachmentName, catalogId);
		}

		[Fact]
		public void NewAttachmentIsUploadedWithThumbnailLinkedListedAndTheDialogCloses()
		{
			TestView list;
			// Passing the catalog ID types it into the dialog, which then shows the catalog's path
			// and scripts the file-provider mode.
			TestView dialog = _host.NewAttachment(_catalog.Record, _catalog.ID, out list);
			Assert.Equal(_catalog.Catalog.URIPath, dialog.GetControlValue("Catpath"));
			Assert.Contains("GetCurrentView().UpdateCatPath();GetCurrentView().SetCatalogIsFileProvider();", dialog.Scripts);

			TestSubmitFrame frame = _host.Frame(dialog);
			// One upload leaves the file and its thumbnail on disk (photo.png gives
			// photo_pngtng.png), plus one row and one link. The frame scripts an Append to
			// attRecord and writes CloseAndCallParent.
			Assert.Null(frame.Submit(dialog, "photo.png", Png()));
			Assert.Equal(new[] { "photo.png", "photo_pngtng.png" }, Files());
			Assert.Equal(new[] { "photo.png" }, Stored());
			Assert.Equal(1, _catalog.LinkCount());
			Assert.Contains(frame.Scripts, s => s.StartsWith("wxAttachmentsUpdate(") && s.Contains("\"attRecord\", \"Append\"") && s.Contains("photo.png"));
			Assert.Contains("\"CloseAndCallParent\"", frame.Written());

			// Raising the written rule closes the dialog. Back on the list, the link shows its
			// thumbnail under the catalog path and the description that the frame filled in.
			Assert.True(_host.Raise(dialog, "CloseAndCallParent").IsSuccess);
			Assert.True(_host.ReturnToParent(dialog, list).IsSuccess);
			CmdAttachmentItem item = AttachmentsCtl.Items((IEnumerable)list.Applet.CompList.GetByID("AttachmentLink"), ServerApplication.CurrentUser, 64, 64).Single();
			Assert.Equal("/" + _catalog.Catalog.URIPath + "/photo_pngtng.png", item.ThumbnailUrl);
			Assert.Equal("described", item.Description);
			Assert.True(_host.Raise(list, "OnOpenAttachment", "attRecord", "<PARAM name='key' val='" + item.AttachmentKey + "'/>").IsSuccess);
			// A graphic opens through ShowAttachment by its key, not through the download page.
			Assert.StartsWith("OpenAttachmentWindowGraphic('/Core/Attachments/ShowAttachment.aspx?AttachmentKey=" + item.AttachmentKey + "'", list.Scripts.Single());
		}

		[Fact]
		public void OpenedAttachmentIsWrittenByItsPageAndAFileGoneFromDiskIsTold()
		{
			byte[] png = Png();
			// AddFile writes "x" as content, so the image file is overwritten with real PNG bytes,
			// which ShowAttachment must return unchanged.
			int image = _catalog.AddFile("open.png", "open.png");
			File.WriteAllBytes(Path.Combine(_catalog.Folder, "open.png"), png);
			int text = _catalog.AddFile("open.txt", "open.txt");
			Assert.Equal(png, _host.Serve(new ShowAttachment(), "AttachmentKey=" + image));
			Assert.Equal("x", Encoding.UTF8.GetString(_host.Serve(new DownloadAttachment(), "AttachmentKey=" + text)));
			// DownloadAttachment also serves posted data as a named file; the umlauts check that
			// the body decodes as UTF-8 to the same text.
			Assert.Equal("Größe;Ü", Encoding.UTF8.GetString(_host.Serve(new DownloadAttachment(), "data=" + HttpUtility.UrlEncode("Größe;Ü") + "&filename=grid.csv")));

			// With the file removed, the row still exists, and the page writes a not-found text
			// naming the catalog's URL path.
			File.Delete(Path.Combine(_catalog.Folder, "open.txt"));
			Assert.StartsWith("Unable to find attachment. Url: /" + _catalog.Catalog.URIPath + "/open.txt",
				Encoding.UTF8.GetString(_host.Serve(new DownloadAttachment(), "AttachmentKey=" + text)));
		}

		[Fact]
		public void CatalogLookupSearchesAccessibleCatalogsAndTheChoiceIsPreselectedNextTime()
		{
			TestView list;
			TestView dialog = _host.NewAttachment(_catalog.Record, null, out list);
			Assert.True(_host.Raise(dialog, "CatalogPopupRule").IsSuccess);
			TestView popup = _host.OpenWindow(dialog);
			// A partial ID together with a % pattern must still find exactly this catalog.
			_host.Set(popup, "ebCatID", _catalog.ID.Substring(0, 8));
			_host.Set(popup, "ebDescript", "Upload%");
			Assert.True(_host.Raise(popup, "OnSearch").IsSuccess);
			Grid grid = (Grid)popup.FindControlDeep("gdSearch");
			Assert.Equal(new object[] { _catalog.ID }, grid.State.Rows.Select(r => r.Key).ToArray());
			Assert.True(_host.GridEvent(popup, "gdSearch", "OnSelect", _catalog.ID).IsSuccess);
			Assert.True(_host.ReturnToParent(popup, dialog).IsSuccess);
			Assert.Equal(_catalog.ID, dialog.GetControlValue("CatalogID"));
			// After the dialog is closed, reopening New Attachment shows the chosen catalog
			// preselected.
			Assert.True(_host.Raise(dialog, "DefaultCloseRule").IsSuccess);

			Assert.True(_host.Raise(list, "OnNewAttachment").IsSuccess);
			Assert.Equal(_catalog.ID, _host.OpenWindow(list).GetControlValue("CatalogID"));

			// The plain user has no right on the new catalog, so even the exact ID finds nothing.
			WebTestHost user = new WebTestHost("user");
			TestView userDialog = user.NewAttachment(_catalog.Record, null, out list);
			user.Raise(userDialog, "CatalogPopupRule");
			TestView userPopup = user.OpenWindow(userDialog);
			user.Set(userPopup, "ebCatID", _catalog.ID);
			user.Raise(userPopup, "OnSearch");
			Assert.Empty(((Grid)userPopup.FindControlDeep("gdSearch")).State.Rows);
		}

		[Fact]
		public void DroppedFilesUploadOneByOneAndEachReachesTheList()
		{
			TestView list;
			TestView dialog = _host.NewAttachment(_catalog.Record, _catalog.ID, out list);
			foreach (string name in new[] { "one.txt", "two words.txt" })
			{
				// Each dropped file is a POST request of its own. AjaxUpLoad gives the stored name
				// with spaces removed ("two words.txt" becomes "twowords.txt") and writes nothing
				// after the page.
				TestSubmitFrame frame = _host.Frame(dialog, name, Encoding.UTF8.GetBytes(name));
				Assert.Equal(name.Replace(" ", ""), frame.AjaxUpLoad());
				Assert.Contains(frame.Scripts, s => s.StartsWith("wxAttachmentsUpdate(") && s.Contains(name.Replace(" ", "")));
				Assert.Equal("", frame.Written());
				frame.EndRequest();
			}
			Assert.Equal(new[] { "one.txt", "twowords.txt" }, Stored());
			Assert.Equal(2, _catalog.LinkCount());
		}

		[Fact]
		public void SameFileNameIsMadeUniqueOrRefusedAsTheCatalogSays()
		{
			TestView list;
			TestView dialog = _host.NewAttachment(_catalog.Record, _catalog.ID, out list);
			// The form posts the file's name as the browser gives it, here with a folder.
			_host.Frame(dialog, "docs/a_b.txt", new byte[] { 1 }).Click(dialog);
			// With unique names on, a second a_b.txt becomes a_b_1.txt, and each copy gets its own
			// "_txtico.png" icon.
			Assert.Null(Submit(_host, dialog, "a_b.txt", new byte[] { 2 }));
			Assert.Equal(new[] { "a_b.txt", "a_b_1.txt", "a_b_1_txtico.png", "a_b_txtico.png" }, Files());
			Assert.Null(Submit(_host, dialog, "a.txt", new byte[] { 1 }));
			// The same holds for a.txt: the second copy becomes a_1.txt and holds the second
			// content, byte 2.
			Assert.Null(Submit(_host, dialog, "a.txt", new byte[] { 2 }));
			Assert.Equal(new[] { "a_b.txt", "a_b_1.txt", "a.txt", "a_1.txt" }, Stored());
			Assert.Equal(new byte[] { 2 }, File.ReadAllBytes(Path.Combine(_catalog.Folder, "a_1.txt")));
			TestSubmitFrame refused = _host.Frame(dialog, "a.txt", new byte[] { 3 });
			// A 101-character attachment name is over the limit of 100; the message is filled with
			// both numbers, and nothing more is stored.
			refused.Submit(dialog, "a.txt", new byte[] { 3 }, new string('n', 101));
			Assert.Contains(Text("MaxFileAttachmentLength", 101, 100), WebTestHost.Messages(refused).Single());
			Assert.Equal(new[] { "a_b.txt", "a_b_1.txt", "a.txt", "a_1.txt" }, Stored());

			// The catalog is reloaded into the dialog only when OnCatalogTextChanged is raised.
			// After that, an upload with the same name is refused, and the existing file keeps its
			// first content.
			Sql("UPDATE core_attachments.attchcat SET catunique = false WHERE catkey = @p0", _catalog.Key);
			_host.Raise(dialog, "OnCatalogTextChanged");
			Assert.Equal("A file with this name already exists", Submit(_host, dialog, "a.txt", new byte[] { 3 }));
			Assert.Equal(new[] { "a_b.txt", "a_b_1.txt", "a.txt", "a_1.txt" }, Stored());
			Assert.Equal(new byte[] { 1 }, File.ReadAllBytes(Path.Combine(_catalog.Folder, "a.txt")));

			// The record already links a.txt of this catalog: a new copy of the file gone from disk is refused.
			File.Delete(Path.Combine(_catalog.Folder, "a.txt"));
			// In a fresh dialog, a.txt is gone from disk but the record still links it, so the
			// duplicate rule refuses the upload instead of the name rule.
			dialog = _host.NewAttachment(_catalog.Record, _catalog.ID, out list);
			Assert.Equal(Text("DuplicateAttachments"), Submit(_host, dialog, "a.txt", new byte[] { 4 }));
			Assert.Equal(new[] { "a_b.txt", "a_b_1.txt", "a.txt", "a_1.txt" }, Stored());
		}

		[Fact]
		public void RefusalsStoreNothing()
		{
			TestView list;
			TestView dialog = _host.NewAttachment(_catalog.Record, _catalog.ID, out list);
			// Each refusal comes from a different check: the file type, the name length, an
			// unknown catalog and no file chosen. None of them leaves a row or a file.
			Assert.Equal("File type .exe is not supported.", Submit(_host, dialog, "tool.exe", new byte[] { 1 }));
			Assert.StartsWith(Text("MaxFileAttachmentLength", 101, 100), Submit(_host, dialog, "long.txt", new byte[] { 1 }, new string('n', 101)));
			Assert.Equal(Text("InvalidCatalog"), Submit(_host, dialog, _catalog.ID + ".txt", new byte[] { 1 }, catalogId: "NoSuch" + _catalog.ID));
			Assert.Equal("No File Selected", Submit(_host, dialog, null, null));
			Assert.Empty(Stored());
			Assert.Empty(Files());

			WebTestHost user = new WebTestHost("user");
			// With a view-only right on this catalog, both the frame upload and the AddNewDocument
			// rule are refused with InsufficientAccess. TestCatalog's Dispose deletes rights whose
			// path names the catalog.
			Sql("INSERT INTO core.userright (userid, resourcepath) VALUES ('user', @p0)", "Resource/Attachments Catalog/" + _catalog.ID + "/View Attachment");
			TestView userDialog = user.NewAttachment(_catalog.Record, _catalog.ID, out list);
			Assert.Equal(Text("InsufficientAccess"), Submit(user, userDialog, "mine.txt", new byte[] { 1 }));
			Assert.Equal(Text("InsufficientAccess"), user.Raise(userDialog, "AddNewDocument", null, "<PARAM name='attachmentName' val='mine'/><PARAM name='file' val='"
				+ Path.Combine(_catalog.Folder, "mine.txt") + "'/><PARAM name='Description' val=''/>").Description);
			Assert.Empty(Stored());
			Assert.Empty(Files());
			Assert.Equal(0, _catalog.LinkCount());
		}

		[Fact]
		public void CatalogGridAddPutsAFileIntoTheCatalogAndRefreshesTheGrid()
		{
			// Opens the catalog tree on this catalog's attachments; the grid's add rule then opens
			// the same dialog with the catalog already set.
			TestView catalogs = _catalog.OpenAttachments(_host, _host.Start("Welririx.Core.Attachments.CatalogApplet"));
			Grid grid = (Grid)catalogs.FindControlDeep("gAttachments");
			Assert.True(grid.CanAdd);
			Assert.Equal("OnAddAttachment", grid.AddRule);
			Assert.True(_host.Raise(catalogs, grid.AddRule, grid.UniqueID).IsSuccess);
			TestView dialog = _host.OpenWindow(catalogs);
			Assert.Equal(_catalog.ID, dialog.GetControlValue("CatalogID"));

			Assert.Null(Submit(_host, dialog, "report.pdf", new byte[] { 1 }));
			Assert.Equal(new[] { "report.pdf" }, Stored());
			// An attachment added from the catalog is stored but linked to no record.
			Assert.Equal(0, _catalog.LinkCount());
			Assert.True(_host.Raise(dialog, "CloseAndCallParent").IsSuccess);
			// Closing from this opener scripts CloseAttachment; returning to the catalogs view
			// refreshes the grid, whose third cell shows the new ID.
			Assert.Contains(dialog.Scripts, s => s.Contains("\"CloseAttachment\""));
			Assert.True(_host.ReturnToParent(dialog, catalogs).IsSuccess);
			Assert.Equal(new[] { "report.pdf" }, grid.State.Rows.Select(r => Convert.ToString(r.Cells[2].Value)).ToArray());
		}

		[Fact]
		public void AddCatAttachmentShowsMetadataOnlyForAnEdmsProvider()
		{
			// The metadata box must be visible only for "Some EDMS"; the fileserver provider and
			// an absent session value must both hide it.
			foreach (string provider in new[] { "Some EDMS", "Fileserver Provider", null })
			{
				_host.BeginRequest();
				// The key is removed first so that the null case does not inherit the provider set
				// on the previous pass of the loop.
				HttpContext.Current.Session.Remove("Applet.test.SelectedProvider");
				if (provider != null)
					HttpContext.Current.Session["Applet.test.SelectedProvider"] = provider;
				AddCatAttachment page = new AddCatAttachment();
				GroupBox metadata = new GroupBox();
				// The page is made without its markup, so the private group box is set by
				// reflection before the private method runs.
				typeof(AddCatAttachment).GetField("gbMetadata", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(page, metadata);
				typeof(AddCatAttachment).GetMethod("addMetadataControlsToForm", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(page, null);
				Assert.Equal(provider == "Some EDMS", metadata.Visible);
			}
			// The basic variant is checked through its markup only: it inherits its own class and
			// submits through wxUploadSubmit.
			string markup = File.ReadAllText(Path.Combine(ServerApplication.SiteRoot, "Core", "Attachments", "AddCatAttachmentBasic.aspx"));
			Assert.Contains("Inherits=\"Welririx.Core.Attachments.AddCatAttachmentBasic\"", markup);
			Assert.Contains("wxUploadSubmit", markup);
		}
	}
}
