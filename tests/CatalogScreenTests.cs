using System;
using System.IO;
using System.Linq;
using System.Web;
using Welririx.Core;
using Welririx.Core.Attachments;
using System.Collections;
using System.Data;
using Welririx.UI.Web.Controls;
using Xunit;
using static Welririx.Tests.WebTestHost;

namespace Welririx.Tests
{
	/// <summary>
	/// The Attachments Catalog screen (CatalogApplet and its views) run as the pages run it, on the
	/// database; each test makes its own catalog with files and removes them.
	/// </summary>
	public class CatalogScreenTests : IDisposable
	{
		private const string Moniker = "Welririx.Core.Attachments.CatalogApplet";
		private readonly AttachmentsCatalog _catalog = new AttachmentsCatalog();
		private readonly string _folder;

		public CatalogScreenTests()
		{
			_catalog.CatalogID = "T" + Guid.NewGuid().ToString("N").Substring(0, 10);
			_catalog.URIPath = _catalog.ThumbnailPath = "Attachments/" + _catalog.CatalogID;
			_catalog.Provider = "Fileserver Provider";
			_catalog.Description = "first";
			Assert.True(_catalog.AddCatalog(_catalog, null, null).IsSuccess);
			_folder = Welririx.Core.Web.HttpUtility.MapPath("/" + _catalog.URIPath);
			Directory.CreateDirectory(_folder);
		}

		public void Dispose()
		{
			Sql("DELETE FROM core_attachments.attchlnk WHERE attchmtkey IN (SELECT attchmtkey FROM core_attachments.attchmt a JOIN core_attachments.attchcat c ON c.catkey = a.attchmtcatkey WHERE c.catid LIKE @p0)", _catalog.CatalogID + "%");
			Sql("DELETE FROM core_attachments.attchmt WHERE attchmtcatkey IN (SELECT catkey FROM core_attachments.attchcat WHERE catid LIKE @p0)", _catalog.CatalogID + "%");
			Sql("DELETE FROM core_attachments.attchcat WHERE catid LIKE @p0", _catalog.CatalogID + "%");
			Directory.Delete(_folder, true);
		}

		/// <summary>Runs the SQL with the values as @p0, @p1, ...; gives the first value it returns.</summary>

		private int AddFile(string file, string name, string description)
		{
			File.WriteAllText(Path.Combine(_folder, file), "x");
			File.WriteAllText(Path.Combine(_folder, file + ".thumb.png"), "x");
			return Convert.ToInt32(Sql("INSERT INTO core_attachments.attchmt (attchmtcatkey, attchmtid, attchmtname, attchmtdesc, thumbfile) VALUES (@p0, @p1, @p2, @p3, @p4) RETURNING attchmtkey",
				_catalog.AttachmentsCatalogKey, file, name, description, file + ".thumb.png"));
		}

		private string CatalogNode
		{
			get { return _catalog.CatalogID + "_" + _catalog.AttachmentsCatalogKey + "_CAT"; }
		}

		private static Tree Tree(TestView view)
		{
			return (Tree)view.FindControlDeep("Tree1");
		}

		private static T Control<T>(TestView view, string id) where T : class
		{
			return view.FindControlDeep(id) as T;
		}

		private static string Text(string key, params object[] args)
		{
			string text = "";
			ServerApplication.Strings.LoadLocalString(ref text, null, key, args);
			return text;
		}

		/// <summary>Opens the catalog screen and the attachments node of the test catalog.</summary>
		private TestView OpenAttachments(WebTestHost host)
		{
			TestView view = host.Start(Moniker);
			host.TreeEvent(view, "LoadChildrenRule", "Root");
			host.TreeEvent(view, "LoadChildrenRule", CatalogNode);
			host.TreeEvent(view, "OnClickNodeRule", _catalog.AttachmentsCatalogKey + "_ATTCHMT");
			return view;
		}

		private static string[] Files(TestView view)
		{
			return Control<Grid>(view, "gAttachments").State.Rows.Select(r => (string)r.Cells[2].Value).ToArray();
		}

		[Fact]
		public void RootListsTheCatalogsAndACatalogItsAttachmentCount()
		{
			WebTestHost host = new WebTestHost("admin");
			TestView view = host.Start(Moniker);
			Assert.Contains(Tree(view).Root.MenuCommands, m => m.Rule == "CreateCatalogRule");
			host.TreeEvent(view, "LoadChildrenRule", "Root");
			Assert.Equal(_catalog.CatalogID, Tree(view).FindNode(CatalogNode).Text);
			host.TreeEvent(view, "LoadChildrenRule", CatalogNode);
			Assert.Equal("No Attachments", Tree(view).FindNode(_catalog.AttachmentsCatalogKey + "_ATTCHMT").Text);
			AddFile("a.txt", "A", "");
			AddFile("b.txt", "B", "");
			host.TreeEvent(view, "LoadChildrenRule", CatalogNode);
			Assert.Equal("Attachments ( 2 )", Tree(view).FindNode(_catalog.AttachmentsCatalogKey + "_ATTCHMT").Text);
		}

		[Fact]
		public void RootMenuCreatesACatalogAndRefusesADuplicateId()
		{
			WebTestHost host = new WebTestHost("admin");
			TestView view = host.Start(Moniker);
			host.TreeEvent(view, "CreateCatalogRule", "Root");
			DropDownBox providers = Control<DropDownBox>(view, "DDProviderType");
			Assert.Equal("Fileserver Provider", providers.Items[0].Value);
			Assert.Equal(ServerApplication.DocumentProviders.Config.List.DocumentProviders.Count(p => p.Type == "EDMS") + 1, providers.Items.Count);
			string id = _catalog.CatalogID + "n";
			host.Set(view, "EBCatalogID", id);
			host.Set(view, "EBURIPath", "/Attachments/" + id);
			host.Set(view, "EBDescription", "new one");
			host.Set(view, "CBUseAsAttachment", "true");
			Assert.True(host.Raise(view, "SaveRule").IsSuccess);
			AttachmentsCatalog saved = new AttachmentsCatalog { CatalogID = id };
			Assert.False(saved.LoadByID().IsNoDataFound);
			Assert.Equal(new object[] { "Attachments/" + id, "new one", true, "Fileserver Provider" }, new object[] { saved.URIPath, saved.Description, saved.UseAsAttachment, saved.Provider });
			Assert.NotNull(Tree(view).FindNode(id + "_" + saved.AttachmentsCatalogKey + "_CAT"));

			host.TreeEvent(view, "CreateCatalogRule", "Root");
			host.Set(view, "EBCatalogID", id);
			host.Set(view, "EBURIPath", "/Attachments/other");
			host.Raise(view, "SaveRule");
			Assert.Equal(Text("DuplicateAttachmentCatalog"), Control<EditBox>(view, "EBCatalogID").ValidationMessage);
			Assert.Equal(1L, Sql("SELECT COUNT(*) FROM core_attachments.attchcat WHERE catid = @p0", id));
		}

		[Fact]
		public void ClickedCatalogIsEditedAndSaved()
		{
			WebTestHost host = new WebTestHost("admin");
			TestView view = host.Start(Moniker);
			host.TreeEvent(view, "LoadChildrenRule", "Root");
			host.TreeEvent(view, "OnClickNodeRule", CatalogNode);
			Assert.Equal("first", (string)view.GetControlValue("EBDescription"));
			host.Set(view, "EBDescription", "second");
			Assert.True(host.Raise(view, "SaveRule").IsSuccess);
			AttachmentsCatalog saved = new AttachmentsCatalog { CatalogID = _catalog.CatalogID };
			saved.LoadByID();
			Assert.Equal("second", saved.Description);
		}

		[Fact]
		public void CatalogMenuDeletesAnEmptyCatalogAndRefusesOneWithAttachments()
		{
			WebTestHost host = new WebTestHost("admin");
			TestView view = host.Start(Moniker);
			host.TreeEvent(view, "LoadChildrenRule", "Root");
			AddFile("a.txt", "A", "");
			host.TreeEvent(view, "DeleteCatalogRule", CatalogNode);
			Assert.Equal(new[] { Text("LinkedAttachmentCatalog", _catalog.CatalogID) }, WebTestHost.Messages(view));
			Assert.NotNull(Tree(view).FindNode(CatalogNode));

			Sql("DELETE FROM core_attachments.attchmt WHERE attchmtcatkey = @p0", _catalog.AttachmentsCatalogKey);
			host.TreeEvent(view, "DeleteCatalogRule", CatalogNode);
			Assert.Null(Tree(view).FindNode(CatalogNode));
			Assert.True(new AttachmentsCatalog { CatalogID = _catalog.CatalogID }.LoadByID().IsNoDataFound);
		}

		[Fact]
		public void AttachmentsNodeShowsTheGridAndSearchTakesWildcards()
		{
			AddFile("photo.png", "Red photo", "A red picture");
			AddFile("notes.txt", "Notes", "Meeting notes");
			WebTestHost host = new WebTestHost("admin");
			TestView view = OpenAttachments(host);
			Assert.Equal(new[] { "photo.png", "notes.txt" }, Files(view).OrderByDescending(f => f).ToArray());
			Assert.Contains("<img", (string)Control<Grid>(view, "gAttachments").State.Rows[0].Cells[0].Value);
			Assert.True(Control<Grid>(view, "gAttachments").CanDelete);

			host.Set(view, "ebFileName", "%.png");
			host.Raise(view, "OnSearch");
			Assert.Equal(new[] { "photo.png" }, Files(view));
			host.Set(view, "ebFileName", "");
			host.Set(view, "ebFileDesc", "Meeting%");
			host.Raise(view, "OnSearch");
			Assert.Equal(new[] { "notes.txt" }, Files(view));
			host.Set(view, "ebFileDesc", "");
			host.Set(view, "ebAttachmentName", "Red%");
			host.Raise(view, "OnSearch");
			Assert.Equal(new[] { "photo.png" }, Files(view));
			host.Set(view, "ebAttachmentName", "nothing%");
			host.Raise(view, "OnSearch");
			Assert.Empty(Files(view));
		}

		[Fact]
		public void GridEditOpensEditAttachmentWhoseSaveRefreshesTheGrid()
		{
			int key = AddFile("notes.txt", "Notes", "old");
			WebTestHost host = new WebTestHost("admin");
			TestView view = OpenAttachments(host);
			host.GridEvent(view, "gAttachments", "OnChangeDescription", key);
			TestView child = host.OpenWindow(view);
			Assert.Contains("notes.txt.thumb.png", Control<Label>(child, "lAttachment").Text);
			Assert.Equal("old", (string)child.GetControlValue("ebDescription"));
			host.Set(child, "ebDescription", "new");
			Assert.True(host.Raise(child, "DefaultSaveRule").IsSuccess);
			Assert.True(host.ReturnToParent(child, view).IsSuccess);
			Assert.Equal("new", (string)Control<Grid>(view, "gAttachments").State.Rows[0].Cells[3].Value);
			Assert.Equal("new", Sql("SELECT attchmtdesc FROM core_attachments.attchmt WHERE attchmtkey = @p0", key));
		}

		[Fact]
		public void GridDeleteRemovesRowAndFileButRefusesALinkedAttachment()
		{
			int plain = AddFile("a.txt", "A", "");
			int linked = AddFile("b.txt", "B", "");
			Sql("INSERT INTO core_attachments.attchlnk (reckey, attchmtkey) VALUES (@p0, @p1)", "REC-" + _catalog.CatalogID, linked);
			WebTestHost host = new WebTestHost("admin");
			TestView view = OpenAttachments(host);

			host.GridEvent(view, "gAttachments", "DeleteFileAttachment", plain, true);
			Assert.Equal(new[] { "b.txt" }, Files(view));
			Assert.False(File.Exists(Path.Combine(_folder, "a.txt")));
			Assert.Equal("Attachments ( 1 )", Tree(view).FindNode(_catalog.AttachmentsCatalogKey + "_ATTCHMT").Text);

			host.GridEvent(view, "gAttachments", "DeleteFileAttachment", linked, true);
			string message = WebTestHost.Messages(view).Single();
			Assert.StartsWith(Text("LinkedAttachments", "b.txt"), message);
			Assert.Contains("REC-" + _catalog.CatalogID, message);
			Assert.Equal(new[] { "b.txt" }, Files(view));
		}

		[Fact]
		public void IconShowsAnImageAndDownloadsAnyOtherFile()
		{
			int image = AddFile("photo.png", "P", "");
			int text = AddFile("notes.txt", "N", "it's");
			WebTestHost host = new WebTestHost("admin");
			TestView view = OpenAttachments(host);
			host.GridEvent(view, "gAttachments", "OnClickIcon", image);
			Assert.Contains("GetView().OpenAttachmentWindowGraphic('/Core/Attachments/ShowAttachment.aspx?AttachmentKey=" + image + "'", view.Scripts.Single());
			host.GridEvent(view, "gAttachments", "OnClickIcon", text);
			Assert.StartsWith("RedirectToDownloadFrame('/Core/Attachments/DownloadAttachment.aspx?AttachmentKey=" + text + "', ''", view.Scripts.Single());
		}

		[Fact]
		public void UserWithoutCatalogRightsGetsNoCommandsNoSaveAndNoAttachments()
		{
			AddFile("a.txt", "A", "");
			WebTestHost host = new WebTestHost("user");
			TestView view = OpenAttachments(host);
			Assert.Empty(Tree(view).Root.MenuCommands);
			Assert.Empty(Tree(view).FindNode(CatalogNode).MenuCommands);
			Assert.StartsWith("User has insufficient access", Control<Label>(view, "labelNoAccess").Text);
			host.TreeEvent(view, "OnClickNodeRule", CatalogNode);
			Assert.True(Control<NavigationBar>(view, "nbCatalog").IsButtonDisabled("btnSave"));
			Assert.False(Control<EditBox>(view, "EBDescription").Enabled);
		}

		[Fact]
		public void RuleArgumentsStateKeysAndErrorPaths()
		{
			WebTestHost host = new WebTestHost("admin");
			TestView view = OpenAttachments(host);
			// state values are session entries named by instance and value (AddCatAttachment scans for SelectedProvider)
			Assert.Contains(HttpContext.Current.Session.Keys.Cast<string>(), k => k == "Applet." + view.AppletId + ".SelectedProvider");
			Assert.False(host.Raise(view, "NoSuchRule").IsSuccess);
			Assert.False(host.Raise(view, "OnChangeDescription", null, "<PARAM name='key' val='abc'/>").IsSuccess);
			Assert.Single(WebTestHost.Messages(view));
			view.Scripts.Clear();
			view.OpenApplet("gone");
			Assert.Null(view.Applet);
			Assert.Contains("view has ended", WebTestHost.Messages(view).Single());
		}
	}
}
