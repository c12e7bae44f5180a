/*
 * Drives the popups that link catalog attachments to a record through the web test host, as the
 * admin or a plain user, and checks grids, tree nodes, scripts, messages and link rows in the
 * database. Most tests open a popup from the record list of the catalog's record through FromList,
 * which keeps the list view for the return. Others start LinkCaller, which opens a child applet by
 * moniker and keeps what the child returns in static fields. A test that uses LinkCaller sets
 * Child and Args before it starts it and reads Returned after the child returns.
 */
using System;
using System.Collections;
using System.IO;
using System.Linq;
using Welririx.Core;
using Welririx.Core.Attachments;
using Welririx.UI.Web;
using Welririx.UI.Web.Controls;
using Welririx.UI.Web.Events;
using Xunit;
using static Welririx.Tests.WebTestHost;

namespace Welririx.Tests
{
	/// <summary>
	/// A caller outside the record list: starts the applet Child with Args (its InitView gets them)
	/// and keeps what the child hands back.
	/// </summary>
	public class LinkCaller : VisualApplet
	{
		/// <summary>
		/// Static because LinkCaller is started by its moniker, so the test can't hand values to an
		/// instance. The values stay set from one test to the next, so each test that starts
		/// LinkCaller sets Child and Args first.
		/// </summary>
		public static string Child;
		public static object[] Args;
		public static object[] Returned;

		public override Result InitView()
		{
			// Opens the child as soon as this view initializes and passes Args on as the child's
			// arguments. The child's result comes back through Picked.
			return CallChildApplet(Child, new EventDelegate(Picked), Args);
		}

		public Result Picked(params object[] vals)
		{
			// Kept for the test to read once the child has returned to this caller.
			Returned = vals;
			return Result.Success;
		}
	}

	/// <summary>
	/// Linking attachments to a record from the catalog (CatalogPopupApplet,
	/// ExistingCatalogsPopupApplet) and the missing-file dialog (MissingFileApplet), started from the
	/// start page's record list; each test makes its own catalog and record and removes them.
	/// </summary>
	public class CatalogLinkTests : IDisposable
	{
		/// <summary>
		/// xUnit builds a new class instance for each test, so each test gets its own catalog, and
		/// Dispose removes it after that test.
		/// </summary>
		private readonly TestCatalog _catalog = new TestCatalog("L");

		public void Dispose()
		{
			_catalog.Dispose();
		}

		/// <summary>The record list's rule (with the attachment key of an opened one) and the window it opens.</summary>
		private TestView FromList(WebTestHost host, out TestView list, string rule, int key = 0)
		{
			// With key 0 the rule is raised with no control and no parameter. Any other key is
			// sent from the attRecord control as the key parameter, so key 42 gives <PARAM
			// name='key' val='42'/>.
			list = host.ShowRecord(_catalog.Record);
			Assert.True(host.Raise(list, rule, key == 0 ? null : "attRecord", key == 0 ? null : "<PARAM name='key' val='" + key + "'/>").IsSuccess);
			// Returns the popup window the rule opened, while list keeps the record list so a test
			// can return to it.
			return host.OpenWindow(list);
		}

		private static Grid Grid(TestView view)
		{
			return (Grid)view.FindControlDeep("gAttachments");
		}

		private static Tree Tree(TestView view)
		{
			return (Tree)view.FindControlDeep("Tree1");
		}

		private static bool SelectDisabled(TestView view)
		{
			return ((NavigationBar)view.FindControlDeep("nbCatalog")).IsButtonDisabled("btnSelect");
		}

		private static string Box(TestView view, string id)
		{
			return ((EditBox)view.FindControlDeep(id)).Text;
		}

		private void Link(int key)
		{
			// Adds the link row between the test record and the attachment directly, so a test can
			// start with an attachment that is already linked.
			Sql("INSERT INTO core_attachments.attchlnk (reckey, attchmtkey) VALUES (@p0, @p1)", _catalog.Record, key);
		}

		[Fact]
		public void FromCatalogShowsViewableCatalogsSearchesLinksAndRefusesADuplicate()
		{
			// Gives the plain user the View Attachment right on this catalog only. The tree then
			// shows this catalog, while General, for which no right is granted here, stays hidden.
			Sql("INSERT INTO core.userright (userid, resourcepath) VALUES ('user', @p0)", "Resource/Attachments Catalog/" + _catalog.ID + "/View Attachment");
			int key = _catalog.AddFile("photo.png", "Red photo");
			_catalog.AddFile("notes.txt", "Notes");
			WebTestHost host = new WebTestHost("user");
			TestView list;
			TestView view = FromList(host, out list, "OnAttachFromCatalog");
			host.TreeEvent(view, "LoadChildrenRule", "Root");
			Assert.NotNull(Tree(view).FindNode(_catalog.CatalogNode));
			Assert.DoesNotContain(Tree(view).Root.Nodes, n => n.Text == "General");
			host.TreeEvent(view, "OnClickNodeRule", _catalog.CatalogNode);
			// Clicking the catalog node fills EBCatalogID with the catalog's ID.
			Assert.Equal(_catalog.ID, (string)view.GetControlValue("EBCatalogID"));

			_catalog.OpenAttachments(host, view);
			Assert.Equal(2, Grid(view).State.Rows.Count);
			// Each row carries a script that opens the attachment by its URI path. Row 1 is
			// notes.txt here.
			Assert.Contains("OpenAttachmentWindow('/Attachments/" + _catalog.ID + "/notes.txt')", (string)Grid(view).State.Rows[1].Cells[0].Value);
			// The name search takes % as a wildcard, so Red% matches only the description 'Red
			// photo'.
			host.Set(view, "ebAttachmentName", "Red%");
			host.Raise(view, "OnSearch");
			Assert.Equal(new object[] { key }, Grid(view).State.Rows.Select(r => r.Key).ToArray());

			// Selecting a row adds one link row and sends a wxAttachmentsUpdate script that names
			// the file back to the record list.
			host.GridEvent(view, "gAttachments", "OnSelect", key);
			Assert.Equal(1L, _catalog.LinkCount());
			Assert.Contains(view.Scripts, s => s.StartsWith("wxAttachmentsUpdate(") && s.Contains("\"photo.png\""));
			Assert.True(host.ReturnToParent(view, list).IsSuccess);

			// Opening the popup again and selecting the same file is refused with the
			// AttachmentExists text, and the link count stays at one.
			view = _catalog.OpenAttachments(host, FromList(host, out list, "OnAttachFromCatalog"));
			host.GridEvent(view, "gAttachments", "OnSelect", key);
			Assert.Equal(new[] { Text("CatalogPopupApplet_AttachmentExists") }, WebTestHost.Messages(view));
			Assert.Equal(1L, _catalog.LinkCount());
		}

		[Fact]
		public void ExistingAttachmentLinksTheSelectedFileOrAUseAsAttachmentCatalog()
		{
			int key = _catalog.AddFile("notes.txt", "Notes");
			WebTestHost host = new WebTestHost("admin");
			TestView list;
			TestView view = _catalog.OpenAttachments(host, FromList(host, out list, "OnAttachExisting"));
			Assert.Equal(new object[] { key }, Grid(view).State.Rows.Select(r => r.Key).ToArray());
			// The grid value is set to the key as text before OnSelect. The attachment is then
			// linked and a wxCloseView script closes the popup.
			host.Set(view, "gAttachments", key.ToString());
			host.Raise(view, "OnSelect");
			Assert.Equal(1L, _catalog.LinkCount());
			Assert.Contains(view.Scripts, s => s.StartsWith("wxCloseView("));

			// Once the catalog is marked to be used as an attachment, its node can be selected.
			// OnSelect then creates an attachment whose ID is the catalog ID, described 'Linked
			// Catalog' with the folders.png thumbnail, and links it, which gives two links.
			Sql("UPDATE core_attachments.attchcat SET catuseasatt = true WHERE catkey = @p0", _catalog.Key);
			view = FromList(host, out list, "OnAttachExisting");
			host.TreeEvent(view, "LoadChildrenRule", "Root");
			host.TreeEvent(view, "OnClickNodeRule", _catalog.CatalogNode);
			Assert.False(SelectDisabled(view));
			host.Raise(view, "OnSelect");
			Attachment linked = new Attachment { AttachmentID = _catalog.ID };
			Assert.False(linked.LoadByID().IsNoDataFound);
			Assert.Equal(new[] { "Linked Catalog", "folders.png" }, new[] { linked.Description, linked.ThumbFile });
			Assert.Equal(2L, _catalog.LinkCount());
		}

		[Fact]
		public void ALinkedCatalogShowsAFolderAndOpensThatCatalogAloneWithSelectAndDoubleClickOff()
		{
			Sql("UPDATE core_attachments.attchcat SET catuseasatt = true WHERE catkey = @p0", _catalog.Key);
			// Builds the same attachment row that selecting a use-as-attachment catalog created in
			// the test above, then links it to the record.
			int key = Convert.ToInt32(Sql("INSERT INTO core_attachments.attchmt (attchmtcatkey, attchmtid, attchmtdesc, thumbfile) VALUES (@p0, @p1, 'Linked Catalog', 'folders.png') RETURNING attchmtkey",
				_catalog.Key, _catalog.ID));
			Link(key);
			WebTestHost host = new WebTestHost("admin");
			TestView list;
			TestView view = FromList(host, out list, "OnOpenAttachment", key);
			IEnumerable links = (IEnumerable)list.Applet.CompList.GetByID("AttachmentLink");
			// The record list's attachment control shows this link with the folders.png thumbnail.
			Assert.Equal("/Core/Attachments/folders.png", AttachmentsCtl.Items(links, ServerApplication.CurrentUser, 64, 64).Single().ThumbnailUrl);
			host.TreeEvent(view, "LoadChildrenRule", "Root");
			// Opening the linked catalog lists that catalog alone. Select stays disabled both on
			// its node and after its attachments are opened.
			Assert.Equal(new[] { _catalog.CatalogNode }, Tree(view).Root.Nodes.Select(n => n.Id).ToArray());
			host.TreeEvent(view, "OnClickNodeRule", _catalog.CatalogNode);
			Assert.True(SelectDisabled(view));
			_catalog.AddFile("notes.txt", "Notes");
			_catalog.OpenAttachments(host, view);
			Assert.True(SelectDisabled(view));
			StringWriter html = new StringWriter();
			// The grid is rendered to HTML to check that it lists the file but carries no
			// ondblclick handler.
			Grid(view).RenderControl(new System.Web.UI.HtmlTextWriter(html));
			Assert.Contains("notes.txt", html.ToString());
			Assert.DoesNotContain("ondblclick", html.ToString());
		}

		[Fact]
		public void ExistingAttachmentWithoutArgumentsHandsTheSelectedKeyBack()
		{
			int key = _catalog.AddFile("notes.txt", "Notes");
			WebTestHost host = new WebTestHost("admin");
			// Started with an empty argument list, the popup links nothing.
			LinkCaller.Child = "Welririx.Core.Attachments.ExistingCatalogsPopupApplet";
			LinkCaller.Args = new object[0];
			TestView view = _catalog.OpenAttachments(host, host.Start("Welririx.Tests.LinkCaller"));
			host.Set(view, "gAttachments", key.ToString());
			host.Raise(view, "OnSelect");
			// After the return, LinkCaller's Picked has received the selected key, and no link row
			// was added.
			Assert.True(host.ReturnToParent(view, new TestView(null)).IsSuccess);
			Assert.Equal(new object[] { key }, LinkCaller.Returned);
			Assert.Equal(0L, _catalog.LinkCount());
		}

		[Fact]
		public void MissingFileTellsWhyTheFileCannotBeOpened()
		{
			int key = _catalog.AddFile("notes.txt", "Notes");
			Link(key);
			WebTestHost host = new WebTestHost("admin");
			// a file that is there: only a caller other than the record list opens the dialog for it
			LinkCaller.Child = "Welririx.Core.Attachments.MissingFileApplet";
			// MissingFileApplet takes the attachment key as its only argument. While the file is
			// still there, it shows the UnknownError text.
			LinkCaller.Args = new object[] { key };
			Assert.Equal(Text("UnknownError"), Box(host.Start("Welririx.Tests.LinkCaller"), "ebError"));

			TestView list;
			// Once the file is deleted, opening it from the list opens the dialog. The dialog
			// fills the error, folder, file name, description and ~/ URL boxes, and the error is
			// the FileExists text.
			File.Delete(Path.Combine(_catalog.Folder, "notes.txt"));
			TestView missing = FromList(host, out list, "OnOpenAttachment", key);
			Assert.Equal(new[] { Text("FileExists"), _catalog.Folder, "notes.txt", "Notes", "~/Attachments/" + _catalog.ID + "/notes.txt" },
				new[] { "ebError", "ebPath", "ebFile", "ebAttachmentName", "ebURL" }.Select(id => Box(missing, id)));
			// Removing the whole catalog folder changes the error to the DirectoryExists text.
			Directory.Delete(_catalog.Folder, true);
			Assert.Equal(Text("DirectoryExists"), Box(FromList(host, out list, "OnOpenAttachment", key), "ebError"));
		}
	}
}
