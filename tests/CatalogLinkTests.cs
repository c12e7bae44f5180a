using System;
using System.Collections;
using System.Data;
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
	/// Plays a record's attachment list: starts the applet Child with Args (its InitView gets them)
	/// and keeps what the child hands back.
	/// </summary>
	public class LinkCaller : VisualApplet
	{
		public static string Child;
		public static object[] Args;
		public static object[] Returned;

		public override Result InitView()
		{
			return CallChildApplet(Child, new EventDelegate(Picked), Args);
		}

		public Result Picked(params object[] vals)
		{
			Returned = vals;
			return Result.Success;
		}
	}

	/// <summary>
	/// Linking attachments to a record from the catalog (CatalogPopupApplet,
	/// ExistingCatalogsPopupApplet) and the missing-file dialog (MissingFileApplet), started as the
	/// record list starts them; each test makes its own catalog and record and removes them.
	/// </summary>
	public class CatalogLinkTests : IDisposable
	{
		private const string Links = "Welririx.Core.Attachments.AttachmentLinkCollection";
		private readonly AttachmentsCatalog _catalog = new AttachmentsCatalog();
		private readonly string _folder;
		private readonly string _record;

		public CatalogLinkTests()
		{
			_catalog.CatalogID = "L" + Guid.NewGuid().ToString("N").Substring(0, 10);
			_catalog.URIPath = _catalog.ThumbnailPath = "Attachments/" + _catalog.CatalogID;
			_catalog.Provider = "Fileserver Provider";
			Assert.True(_catalog.AddCatalog(_catalog, null, null).IsSuccess);
			_folder = Welririx.Core.Web.HttpUtility.MapPath("/" + _catalog.URIPath);
			Directory.CreateDirectory(_folder);
			_record = "REC-" + _catalog.CatalogID;
		}

		public void Dispose()
		{
			Sql("DELETE FROM core_attachments.attchlnk WHERE reckey = @p0", _record);
			Sql("DELETE FROM core_attachments.attchmt WHERE attchmtcatkey = @p0", _catalog.AttachmentsCatalogKey);
			Sql("DELETE FROM core_attachments.attchcat WHERE catkey = @p0", _catalog.AttachmentsCatalogKey);
			Sql("DELETE FROM core.userright WHERE resourcepath LIKE @p0", "%/" + _catalog.CatalogID + "/%");
			if (Directory.Exists(_folder))
				Directory.Delete(_folder, true);
		}


		private int AddFile(string file, string name)
		{
			File.WriteAllText(Path.Combine(_folder, file), "x");
			return Convert.ToInt32(Sql("INSERT INTO core_attachments.attchmt (attchmtcatkey, attchmtid, attchmtname, thumbfile) VALUES (@p0, @p1, @p2, @p3) RETURNING attchmtkey",
				_catalog.AttachmentsCatalogKey, file, name, file + ".thumb.png"));
		}

		private long LinkCount()
		{
			return (long)Sql("SELECT COUNT(*) FROM core_attachments.attchlnk WHERE reckey = @p0", _record);
		}

		private string CatalogNode
		{
			get { return _catalog.CatalogID + "_" + _catalog.AttachmentsCatalogKey + "_CAT"; }
		}

		private static string Text(string key)
		{
			return ServerApplication.Strings.LoadLocalString(key);
		}

		/// <summary>Opens the applet's window as the record list does: InitView(info, the record's loaded links[, more]).</summary>
		private TestView Open(WebTestHost host, string moniker, params object[] more)
		{
			AttachmentLinkCollection links = new AttachmentLinkCollection { RecordKey = _record };
			links.Load();
			AttachmentInfo info = new AttachmentInfo { MainKey = _record, KeyType = "System.String", Moniker = Links, ID = "attachments1", ThumbnailWidth = 32, ThumbnailHeight = 32 };
			LinkCaller.Child = moniker;
			LinkCaller.Args = new object[] { info, links }.Concat(more).ToArray();
			return host.Start("Welririx.Tests.LinkCaller");
		}

		/// <summary>Expands the root and the catalog and clicks its attachments node.</summary>
		private TestView Search(WebTestHost host, TestView view)
		{
			host.TreeEvent(view, "LoadChildrenRule", "Root");
			host.TreeEvent(view, "LoadChildrenRule", CatalogNode);
			host.TreeEvent(view, "OnClickNodeRule", _catalog.AttachmentsCatalogKey + "_ATTCHMT");
			return view;
		}

		private static Grid Grid(TestView view)
		{
			return (Grid)view.FindControlDeep("gAttachments");
		}

		[Fact]
		public void FromCatalogShowsViewableCatalogsSearchesLinksAndRefusesADuplicate()
		{
			Sql("INSERT INTO core.userright (userid, resourcepath) VALUES ('user', @p0)", "Resource/Attachments Catalog/" + _catalog.CatalogID + "/View Attachment");
			int key = AddFile("photo.png", "Red photo");
			AddFile("notes.txt", "Notes");
			WebTestHost host = new WebTestHost("user");
			TestView view = Open(host, "Welririx.Core.Attachments.CatalogPopupApplet");
			host.TreeEvent(view, "LoadChildrenRule", "Root");
			Tree tree = (Tree)view.FindControlDeep("Tree1");
			Assert.NotNull(tree.FindNode(CatalogNode));
			Assert.DoesNotContain(tree.Root.Nodes, n => n.Text == "General");
			host.TreeEvent(view, "OnClickNodeRule", CatalogNode);
			Assert.Equal(_catalog.CatalogID, (string)view.GetControlValue("EBCatalogID"));

			Search(host, view);
			Assert.Equal(2, Grid(view).State.Rows.Count);
			Assert.Contains("OpenAttachmentWindow('/Attachments/" + _catalog.CatalogID + "/notes.txt')", (string)Grid(view).State.Rows[1].Cells[0].Value);
			host.Set(view, "ebAttachmentName", "Red%");
			host.Raise(view, "OnSearch");
			Assert.Equal(new object[] { key }, Grid(view).State.Rows.Select(r => r.Key).ToArray());

			host.GridEvent(view, "gAttachments", "OnSelect", key);
			Assert.Equal(1L, LinkCount());
			Assert.Contains(view.Scripts, s => s.StartsWith("wxAttachmentsUpdate(") && s.Contains("\"photo.png\""));
			Assert.Contains(view.Scripts, s => s.StartsWith("wxCloseView("));

			view = Search(host, Open(host, "Welririx.Core.Attachments.CatalogPopupApplet"));
			host.GridEvent(view, "gAttachments", "OnSelect", key);
			Assert.Equal(new[] { Text("CatalogPopupApplet_AttachmentExists") }, WebTestHost.Messages(view));
			Assert.Equal(1L, LinkCount());
		}

		[Fact]
		public void ExistingAttachmentLinksTheSelectedFileOrAUseAsAttachmentCatalog()
		{
			int key = AddFile("notes.txt", "Notes");
			WebTestHost host = new WebTestHost("admin");
			TestView view = Search(host, Open(host, "Welririx.Core.Attachments.ExistingCatalogsPopupApplet"));
			Assert.Equal(new object[] { key }, Grid(view).State.Rows.Select(r => r.Key).ToArray());
			host.Set(view, "gAttachments", key.ToString());
			host.Raise(view, "OnSelect");
			Assert.Equal(1L, LinkCount());
			Assert.Contains(view.Scripts, s => s.StartsWith("wxCloseView("));

			Sql("UPDATE core_attachments.attchcat SET catuseasatt = true WHERE catkey = @p0", _catalog.AttachmentsCatalogKey);
			view = Open(host, "Welririx.Core.Attachments.ExistingCatalogsPopupApplet");
			host.TreeEvent(view, "LoadChildrenRule", "Root");
			host.TreeEvent(view, "OnClickNodeRule", CatalogNode);
			Assert.False(((NavigationBar)view.FindControlDeep("nbCatalog")).IsButtonDisabled("btnSelect"));
			host.Raise(view, "OnSelect");
			Attachment linked = new Attachment { AttachmentID = _catalog.CatalogID };
			Assert.False(linked.LoadByID().IsNoDataFound);
			Assert.Equal(new[] { "Linked Catalog", "folders.png" }, new[] { linked.Description, linked.ThumbFile });
			Assert.Equal(2L, LinkCount());
		}

		[Fact]
		public void ExistingAttachmentWithACatalogKeyShowsOnlyThatCatalogAndDisablesSelectOnIt()
		{
			Sql("UPDATE core_attachments.attchcat SET catuseasatt = true WHERE catkey = @p0", _catalog.AttachmentsCatalogKey);
			WebTestHost host = new WebTestHost("admin");
			TestView view = Open(host, "Welririx.Core.Attachments.ExistingCatalogsPopupApplet", _catalog.AttachmentsCatalogKey);
			host.TreeEvent(view, "LoadChildrenRule", "Root");
			Assert.Equal(new[] { CatalogNode }, ((Tree)view.FindControlDeep("Tree1")).Root.Nodes.Select(n => n.Id).ToArray());
			host.TreeEvent(view, "OnClickNodeRule", CatalogNode);
			Assert.True(((NavigationBar)view.FindControlDeep("nbCatalog")).IsButtonDisabled("btnSelect"));
		}

		[Fact]
		public void ExistingAttachmentWithoutArgumentsHandsTheSelectedKeyBack()
		{
			int key = AddFile("notes.txt", "Notes");
			WebTestHost host = new WebTestHost("admin");
			LinkCaller.Child = "Welririx.Core.Attachments.ExistingCatalogsPopupApplet";
			LinkCaller.Args = new object[0];
			TestView view = Search(host, host.Start("Welririx.Tests.LinkCaller"));
			host.Set(view, "gAttachments", key.ToString());
			host.Raise(view, "OnSelect");
			Assert.True(host.ReturnToParent(view, new TestView(null)).IsSuccess);
			Assert.Equal(new object[] { key }, LinkCaller.Returned);
			Assert.Equal(0L, LinkCount());
		}

		[Fact]
		public void MissingFileTellsWhyTheFileCannotBeOpened()
		{
			int key = AddFile("notes.txt", "Notes");
			WebTestHost host = new WebTestHost("admin");
			Func<string, string> open = box =>
			{
				LinkCaller.Child = "Welririx.Core.Attachments.MissingFileApplet";
				LinkCaller.Args = new object[] { key };
				return ((EditBox)host.Start("Welririx.Tests.LinkCaller").FindControlDeep(box)).Text;
			};
			Assert.Equal(Text("UnknownError"), open("ebError"));
			File.Delete(Path.Combine(_folder, "notes.txt"));
			Assert.Equal(Text("FileExists"), open("ebError"));
			Assert.Equal(new[] { _folder, "notes.txt", "Notes", "~/Attachments/" + _catalog.CatalogID + "/notes.txt" },
				new[] { open("ebPath"), open("ebFile"), open("ebAttachmentName"), open("ebURL") });
			Directory.Delete(_folder, true);
			Assert.Equal(Text("DirectoryExists"), open("ebError"));
		}
	}
}
