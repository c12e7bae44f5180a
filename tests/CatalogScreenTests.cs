/*
 * Runs the Attachments Catalog screen through the web test host, as the admin or a plain user. It
 * checks the tree, the catalog form, the attachments grid, scripts and messages against database
 * rows and the files in the catalog folder. Each test starts the screen by its moniker and loads
 * tree nodes with LoadChildrenRule before it acts on them with OnClickNodeRule or other rules. A
 * node only counts once its parent's children are loaded. The TestCatalog field gives each test
 * its own catalog, key, node ids, folder and record, and Dispose removes them.
 */
using System;
using System.IO;
using System.Linq;
using System.Web;
using Welririx.Core;
using Welririx.Core.Attachments;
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
		/// <summary>
		/// Made with the description 'first', which the edit test reads back before it changes it.
		/// </summary>
		private readonly TestCatalog _catalog = new TestCatalog("T", "first");

		public void Dispose()
		{
			_catalog.Dispose();
		}

		private static Tree Tree(TestView view)
		{
			return (Tree)view.FindControlDeep("Tree1");
		}

		private static T Control<T>(TestView view, string id) where T : class
		{
			return view.FindControlDeep(id) as T;
		}

		/// <summary>Opens the catalog screen and the attachments node of the test catalog.</summary>
		private TestView OpenAttachments(WebTestHost host)
		{
			// Starts the screen and opens the test catalog's attachments node, which fills the
			// gAttachments grid.
			return _catalog.OpenAttachments(host, host.Start(Moniker));
		}

		private static string[] Files(TestView view)
		{
			// Cell 2 of a grid row holds the file name. The edit test reads the description from
			// cell 3.
			return Control<Grid>(view, "gAttachments").State.Rows.Select(r => (string)r.Cells[2].Value).ToArray();
		}

		[Fact]
		public void RootListsTheCatalogsAndACatalogItsAttachmentCount()
		{
			WebTestHost host = new WebTestHost("admin");
			TestView view = host.Start(Moniker);
			// The admin gets a create command on the root. A user without rights gets no commands
			// at all.
			Assert.Contains(Tree(view).Root.MenuCommands, m => m.Rule == "CreateCatalogRule");
			host.TreeEvent(view, "LoadChildrenRule", "Root");
			Assert.Equal(_catalog.ID, Tree(view).FindNode(_catalog.CatalogNode).Text);
			host.TreeEvent(view, "LoadChildrenRule", _catalog.CatalogNode);
			// A catalog without attachments shows 'No Attachments'. After two files are added and
			// the catalog node is loaded again, the node reads 'Attachments ( 2 )'.
			Assert.Equal("No Attachments", Tree(view).FindNode(_catalog.AttachmentsNode).Text);
			_catalog.AddFile("a.txt", "A");
			_catalog.AddFile("b.txt", "B");
			host.TreeEvent(view, "LoadChildrenRule", _catalog.CatalogNode);
			Assert.Equal("Attachments ( 2 )", Tree(view).FindNode(_catalog.AttachmentsNode).Text);
		}

		[Fact]
		public void RootMenuCreatesACatalogAndRefusesADuplicateId()
		{
			WebTestHost host = new WebTestHost("admin");
			TestView view = host.Start(Moniker);
			host.TreeEvent(view, "CreateCatalogRule", "Root");
			// The use-as-attachment box is hidden while a new catalog is entered and shows once a
			// saved catalog is clicked.
			Assert.False(Control<Welririx.UI.Web.Controls.CheckBox>(view, "CBUseAsAttachment").Visible);
			DropDownBox providers = Control<DropDownBox>(view, "DDProviderType");
			Assert.Equal("Fileserver Provider", providers.Items[0].Value);
			// The file server provider comes first, followed by one entry for each EDMS provider
			// in the document provider configuration.
			Assert.Equal(ServerApplication.DocumentProviders.Config.List.DocumentProviders.Count(p => p.Type == "EDMS") + 1, providers.Items.Count);
			string id = _catalog.ID + "n";
			host.Set(view, "EBCatalogID", id);
			// The path is entered with a leading slash and saved without it: '/Attachments/' + id
			// is stored as 'Attachments/' + id.
			host.Set(view, "EBURIPath", "/Attachments/" + id);
			host.Set(view, "EBDescription", "new one");
			Assert.True(host.Raise(view, "SaveRule").IsSuccess);
			AttachmentsCatalog saved = new AttachmentsCatalog { CatalogID = id };
			Assert.False(saved.LoadByID().IsNoDataFound);
			Assert.Equal(new object[] { "Attachments/" + id, "new one", false, "Fileserver Provider" }, new object[] { saved.URIPath, saved.Description, saved.UseAsAttachment, saved.Provider });
			// The new node's id joins the catalog ID, the key and _CAT, so ID X with key 5 gives
			// X_5_CAT.
			Assert.NotNull(Tree(view).FindNode(id + "_" + saved.AttachmentsCatalogKey + "_CAT"));
			host.TreeEvent(view, "OnClickNodeRule", id + "_" + saved.AttachmentsCatalogKey + "_CAT");
			Assert.True(Control<Welririx.UI.Web.Controls.CheckBox>(view, "CBUseAsAttachment").Visible);

			// A second catalog with the same ID is refused even with another path. The
			// DuplicateAttachmentCatalog text goes on EBCatalogID, and only one row keeps that ID.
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
			host.TreeEvent(view, "OnClickNodeRule", _catalog.CatalogNode);
			Assert.Equal("first", (string)view.GetControlValue("EBDescription"));
			host.Set(view, "EBDescription", "second");
			Assert.True(host.Raise(view, "SaveRule").IsSuccess);
			AttachmentsCatalog saved = new AttachmentsCatalog { CatalogID = _catalog.ID };
			saved.LoadByID();
			Assert.Equal("second", saved.Description);
		}

		[Fact]
		public void CatalogMenusDeleteAnEmptyCatalogAndRefuseOneWithAttachments()
		{
			WebTestHost host = new WebTestHost("admin");
			TestView view = host.Start(Moniker);
			host.TreeEvent(view, "LoadChildrenRule", "Root");
			_catalog.AddFile("a.txt", "A");
			// Deleting a catalog that has attachments is refused with the LinkedAttachmentCatalog
			// text, and its node stays.
			host.TreeEvent(view, "DeleteCatalogRule", _catalog.CatalogNode);
			Assert.Equal(new[] { Text("LinkedAttachmentCatalog", _catalog.ID) }, WebTestHost.Messages(view));
			Assert.NotNull(Tree(view).FindNode(_catalog.CatalogNode));

			Sql("DELETE FROM core_attachments.attchmt WHERE attchmtcatkey = @p0", _catalog.Key);
			// The catalog node is loaded again so that its attachments node exists. Once the
			// attachment rows are gone, the delete rule given on that node removes the catalog row
			// and the catalog node.
			host.TreeEvent(view, "LoadChildrenRule", _catalog.CatalogNode);
			host.TreeEvent(view, "DeleteCatalogRule", _catalog.AttachmentsNode);
			Assert.Null(Tree(view).FindNode(_catalog.CatalogNode));
			Assert.True(new AttachmentsCatalog { CatalogID = _catalog.ID }.LoadByID().IsNoDataFound);
		}

		[Fact]
		public void AttachmentsNodeShowsTheGridAndSearchTakesWildcards()
		{
			_catalog.AddFile("photo.png", "Red photo", "A red picture");
			_catalog.AddFile("notes.txt", "Notes", "Meeting notes");
			WebTestHost host = new WebTestHost("admin");
			TestView view = OpenAttachments(host);
			// The test doesn't fix the grid order, so the names are sorted before they are
			// compared.
			Assert.Equal(new[] { "photo.png", "notes.txt" }, Files(view).OrderByDescending(f => f).ToArray());
			// Cell 0 holds the thumbnail's img markup.
			Assert.Contains("<img", (string)Control<Grid>(view, "gAttachments").State.Rows[0].Cells[0].Value);
			Assert.True(Control<Grid>(view, "gAttachments").CanDelete);

			// Each search box takes % wildcards, and a box set back to empty stops filtering. The
			// file name, the description and then the attachment name each narrow the grid to one
			// file.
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
		}

		[Fact]
		public void GridEditOpensEditAttachmentWhoseSaveRefreshesTheGrid()
		{
			int key = _catalog.AddFile("notes.txt", "Notes", "old");
			WebTestHost host = new WebTestHost("admin");
			TestView view = OpenAttachments(host);
			// The edit event opens the edit window in a child view, which shows the thumbnail and
			// the old description.
			host.GridEvent(view, "gAttachments", "OnChangeDescription", key);
			TestView child = host.OpenWindow(view);
			Assert.Contains("notes.txt.thumb.png", Control<Label>(child, "lAttachment").Text);
			Assert.Equal("old", (string)child.GetControlValue("ebDescription"));
			host.Set(child, "ebDescription", "new");
			// After the save and the return to the parent, both grid cell 3 and the database row
			// hold the new description.
			Assert.True(host.Raise(child, "DefaultSaveRule").IsSuccess);
			Assert.True(host.ReturnToParent(child, view).IsSuccess);
			Assert.Equal("new", (string)Control<Grid>(view, "gAttachments").State.Rows[0].Cells[3].Value);
			Assert.Equal("new", Sql("SELECT attchmtdesc FROM core_attachments.attchmt WHERE attchmtkey = @p0", key));
		}

		[Fact]
		public void GridDeleteRemovesRowAndFileButRefusesALinkedAttachment()
		{
			int plain = _catalog.AddFile("a.txt", "A");
			int linked = _catalog.AddFile("b.txt", "B");
			Sql("INSERT INTO core_attachments.attchlnk (reckey, attchmtkey) VALUES (@p0, @p1)", _catalog.Record, linked);
			WebTestHost host = new WebTestHost("admin");
			TestView view = OpenAttachments(host);

			// Deleting an unlinked attachment removes its grid row and its file in the catalog
			// folder, and the node count drops to 1.
			host.GridEvent(view, "gAttachments", "DeleteFileAttachment", plain, true);
			Assert.Equal(new[] { "b.txt" }, Files(view));
			Assert.False(File.Exists(Path.Combine(_catalog.Folder, "a.txt")));
			Assert.Equal("Attachments ( 1 )", Tree(view).FindNode(_catalog.AttachmentsNode).Text);

			// A linked attachment is refused with the LinkedAttachments text for the file plus the
			// linking record, and its row stays.
			host.GridEvent(view, "gAttachments", "DeleteFileAttachment", linked, true);
			string message = WebTestHost.Messages(view).Single();
			Assert.StartsWith(Text("LinkedAttachments", "b.txt"), message);
			Assert.Contains(_catalog.Record, message);
			Assert.Equal(new[] { "b.txt" }, Files(view));
		}

		[Fact]
		public void IconShowsAnImageAndDownloadsAnyOtherFile()
		{
			int image = _catalog.AddFile("photo.png", "P");
			int text = _catalog.AddFile("notes.txt", "N", "it's");
			WebTestHost host = new WebTestHost("admin");
			TestView view = OpenAttachments(host);
			// An image opens a graphic window through ShowAttachment.aspx. Any other file goes to
			// the download frame through DownloadAttachment.aspx. Both are addressed by attachment
			// key.
			host.GridEvent(view, "gAttachments", "OnClickIcon", image);
			Assert.Contains("GetView().OpenAttachmentWindowGraphic('/Core/Attachments/ShowAttachment.aspx?AttachmentKey=" + image + "'", view.Scripts.Single());
			host.GridEvent(view, "gAttachments", "OnClickIcon", text);
			Assert.StartsWith("RedirectToDownloadFrame('/Core/Attachments/DownloadAttachment.aspx?AttachmentKey=" + text + "', ''", view.Scripts.Single());
		}

		[Fact]
		public void UserWithoutCatalogRightsGetsNoCommandsNoSaveAndNoAttachments()
		{
			_catalog.AddFile("a.txt", "A");
			WebTestHost host = new WebTestHost("user");
			TestView view = OpenAttachments(host);
			// Without catalog rights the root and the catalog node carry no menu commands, and a
			// no-access label stands in for the attachments.
			Assert.Empty(Tree(view).Root.MenuCommands);
			Assert.Empty(Tree(view).FindNode(_catalog.CatalogNode).MenuCommands);
			Assert.StartsWith("User has insufficient access", Control<Label>(view, "labelNoAccess").Text);
			host.TreeEvent(view, "OnClickNodeRule", _catalog.CatalogNode);
			// On a clicked catalog the user gets a disabled save button and a disabled description
			// box.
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
			// An unknown rule name makes the raise fail.
			Assert.False(host.Raise(view, "NoSuchRule").IsSuccess);
			// A key that isn't an integer makes the rule fail with exactly one message.
			Assert.False(host.Raise(view, "OnChangeDescription", null, "<PARAM name='key' val='abc'/>").IsSuccess);
			Assert.Single(WebTestHost.Messages(view));
			// Cleared before the next step, whose message is checked with Single.
			view.Scripts.Clear();
			// Opening an unknown applet leaves the view with no applet and a message that the view
			// has ended.
			view.OpenApplet("gone");
			Assert.Null(view.Applet);
			Assert.Contains("view has ended", WebTestHost.Messages(view).Single());
		}
	}
}
