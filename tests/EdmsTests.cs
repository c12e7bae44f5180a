using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Welririx.Core;
using Welririx.Core.Attachments;
using Welririx.Core.ConfigurationNew.Derived.DocumentProviders;
using Welririx.UI.Web;
using Welririx.UI.Web.Controls;
using Xunit;

// The EDMS tests change the provider list file of the site, which other tests read: no test runs
// beside another.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Welririx.Tests
{
	/// <summary>
	/// EDMS (issue 6): the provider screens, the formula popup, the stand-in provider and EDMS
	/// attachments. The provider list file is put back after each test.
	/// </summary>
	public class EdmsTests : IDisposable
	{
		private const string LookupApplet = "Welririx.Core.Attachments.EDMSProvider_LookupApplet";
		private readonly string _providersFile = ServerApplication.AppDataPath("DocumentProviders.xml");
		private readonly string _savedProviders;
		private readonly string _name = "EDMS " + Guid.NewGuid().ToString("N").Substring(0, 8);
		private readonly WebTestHost _host = new WebTestHost("admin");

		public EdmsTests()
		{
			_savedProviders = File.ReadAllText(_providersFile);
		}

		public void Dispose()
		{
			File.WriteAllText(_providersFile, _savedProviders);
		}

		private static string StubPath
		{
			get { return Path.GetFullPath(Path.Combine(ServerApplication.SiteRoot, "..", "stubs", "bin", "FolderEDMSProvider.dll")); }
		}

		private static int HandlerKey(string displayName)
		{
			Welririx.Core.EventHandler handler = new Welririx.Core.EventHandler();
			handler.HandlerDisplayName = displayName;
			handler.LoadByID();
			return handler.HandlerKey;
		}

		private void AddProviderToList(string name)
		{
			DocumentProvidersConfig config = ServerApplication.DocumentProviders.CreateWritableClone();
			DocumentProviderElement provider = config.Config.List.Add(name);
			provider.Type = "EDMS";
			provider.AssemblyLocation = StubPath;
			provider.ProviderFullClassName = "Welririx.Stubs.FolderEDMSProvider";
			provider.SearchFormulaKey = HandlerKey("Record Document Search");
			provider.AddFormulaKey = HandlerKey("Record Document Metadata");
			config.Save("test");
		}

		private static DocumentProviderElement Saved(string name)
		{
			return ServerApplication.DocumentProviders.Config.List.DocumentProviders.SingleOrDefault(p => p.Name == name);
		}

		private static List<string> Row(TestView view, string key)
		{
			Grid grid = (Grid)view.FindControlDeep("gEDMSProviders");
			GridState.GridRow row = grid.State.Rows.SingleOrDefault(r => r.Key.ToString() == key);
			return row == null ? null : row.Cells.Select(c => Convert.ToString(c.Value)).ToList();
		}

		private string SaveWith(TestView view, string name, string assembly, string addFormula = "")
		{
			_host.Set(view, "EBName", name);
			_host.Set(view, "EBAssemblyPath", assembly);
			_host.Set(view, "EBAddFormula", addFormula);
			Result r = _host.Raise(view, "OnSave");
			return r.IsSuccess ? null : r.Description;
		}

		[Fact]
		public void ProviderListShowsEdmsProvidersWithFormulaNamesAndSearchShowsThemAgain()
		{
			AddProviderToList(_name);
			TestView lookup = _host.Start(LookupApplet);
			Assert.Equal(new[] { _name, StubPath, "Welririx.Stubs.FolderEDMSProvider", "Record Document Search", "Record Document Metadata", "" }, Row(lookup, _name));
			Assert.Null(Row(lookup, "Fileserver Provider"));
			Assert.True(_host.Raise(lookup, "OnSearch").IsSuccess);
			Assert.NotNull(Row(lookup, _name));
		}

		[Fact]
		public void AddValidatesEachFieldThenSavesTheProviderWithFormulasFromPopupAndTyped()
		{
			AddProviderToList(_name);
			TestView lookup = _host.Start(LookupApplet);
			Assert.True(_host.Raise(lookup, "OnProviderAdd").IsSuccess);
			TestView create = _host.OpenWindow(lookup);
			Assert.StartsWith("An EDMS Provider with the name", SaveWith(create, _name, ""));
			Assert.StartsWith("A non-EDMS Provider with the name", SaveWith(create, "Fileserver Provider", ""));
			Assert.StartsWith("Assembly File '/no/such.dll' does not exist", SaveWith(create, _name + "b", "/no/such.dll"));
			string welririx = Path.Combine(ServerApplication.SiteRoot, "bin", "Welririx.dll");
			Assert.Contains("does not contain any usable Classes", SaveWith(create, _name + "b", welririx));
			Assert.Contains("'No such formula' does not exist", SaveWith(create, _name + "b", "", "No such formula"));

			_host.Set(create, "EBAssemblyPath", StubPath);
			Assert.True(_host.Raise(create, "OnAssemblyPathChanged").IsSuccess);
			DropDownBox classes = (DropDownBox)create.FindControlDeep("DDClassName");
			Assert.Equal(new[] { "Welririx.Stubs.FolderEDMSProvider" }, classes.Items.Select(i => i.Value));
			classes.Items.Add(new DropDownItem("Other", "Welririx.Stubs.Other"));
			_host.Set(create, "DDClassName", "Welririx.Stubs.Other");
			Assert.Contains("The class name Welririx.Stubs.Other does not exist", SaveWith(create, _name + "b", StubPath));
			_host.Set(create, "DDClassName", "Welririx.Stubs.FolderEDMSProvider");

			Assert.True(_host.Raise(create, "OnAddFormulaSelect").IsSuccess);
			TestView popup = _host.OpenWindow(create);
			int addKey = HandlerKey("Record Document Metadata");
			Assert.Single(((Grid)popup.FindControlDeep("gFormulas")).State.Rows, r => (int)r.Key == addKey);
			Assert.True(_host.GridEvent(popup, "gFormulas", "OnSelect", addKey).IsSuccess);
			Assert.True(_host.ReturnToParent(popup, create).IsSuccess);
			Assert.Equal("Record Document Metadata", ((EditBox)create.FindControlDeep("EBAddFormula")).Text);
			_host.Set(create, "EBSearchFormula", "Record Document Search");

			Assert.Null(SaveWith(create, _name + "b", StubPath, "Record Document Metadata"));
			DocumentProviderElement saved = Saved(_name + "b");
			Assert.Equal("Welririx.Stubs.FolderEDMSProvider", saved.ProviderFullClassName);
			Assert.Equal(addKey, saved.AddFormulaKey);
			Assert.Equal(HandlerKey("Record Document Search"), saved.SearchFormulaKey);
			Assert.True(_host.ReturnToParent(create, lookup).IsSuccess);
			Assert.Equal("Record Document Metadata", Row(lookup, _name + "b")[4]);
		}

		[Fact]
		public void EditLoadsTheProviderAndSavesRenameAndOtherFormulas()
		{
			AddProviderToList(_name);
			TestView lookup = _host.Start(LookupApplet);
			Assert.True(_host.GridEvent(lookup, "gEDMSProviders", "OnProviderEdit", _name).IsSuccess);
			TestView edit = _host.OpenWindow(lookup);
			Assert.Equal(_name, ((EditBox)edit.FindControlDeep("EBName")).Text);
			Assert.Equal("Welririx.Stubs.FolderEDMSProvider", ((DropDownBox)edit.FindControlDeep("DDClassName")).SelectedValue);
			Assert.Equal("Record Document Search", ((EditBox)edit.FindControlDeep("EBSearchFormula")).Text);

			_host.Set(edit, "EBName", _name + "r");
			_host.Set(edit, "EBSearchFormula", "");
			_host.Set(edit, "EBContainerSearchFormula", "Record Container");
			Assert.True(_host.Raise(edit, "OnContainerSearchFormulaChanged").IsSuccess);
			Assert.True(_host.Raise(edit, "OnSave").IsSuccess);
			Assert.Null(Saved(_name));
			Assert.Equal(0, Saved(_name + "r").SearchFormulaKey);
			Assert.Equal(HandlerKey("Record Container"), Saved(_name + "r").AddContainerSearchFormulaKey);
			Assert.True(_host.ReturnToParent(edit, lookup).IsSuccess);
			Assert.NotNull(Row(lookup, _name + "r"));
		}

		[Fact]
		public void DeleteAsksAndOnlyYesRemovesTheProvider()
		{
			AddProviderToList(_name);
			TestView lookup = _host.Start(LookupApplet);
			Assert.True(_host.GridEvent(lookup, "gEDMSProviders", "OnProviderDelete", _name, true).IsSuccess);
			Assert.Contains(lookup.Scripts, s => s.Contains("wxConfirm(\"Are you sure you wish to delete this EDMS Provider?\""));
			Assert.True(_host.Raise(lookup, "DeleteEDMSProvider", null, "<PARAM name='button' val='No'/>").IsSuccess);
			Assert.NotNull(Saved(_name));
			Assert.NotNull(Row(lookup, _name));

			Assert.True(_host.GridEvent(lookup, "gEDMSProviders", "OnProviderDelete", _name, true).IsSuccess);
			Assert.True(_host.Raise(lookup, "DeleteEDMSProvider", null, "<PARAM name='button' val='Yes'/>").IsSuccess);
			Assert.Null(Saved(_name));
			Assert.Null(Row(lookup, _name));
		}

		/// <summary>
		/// Starts AttachmentApplet for the record key as the attachment list does, points it at the
		/// catalog and gives it as the upload frame finds it (on a view of its own).
		/// </summary>
		private AttachmentApplet StartAttachmentApplet(string recordKey, string catalogId, TestView frame)
		{
			TestView record = _host.Start(typeof(RecordTestApplet).FullName);
			Assert.True(_host.Raise(record, "NewAttachment", null, "<PARAM name='key' val='" + recordKey + "'/>").IsSuccess);
			string id = Regex.Match(string.Join(" ", record.Scripts), "openModalChild\\( \"[^\"]*\", \"[^\"]*\", \"(\\w+)\"").Groups[1].Value;
			VisualApplet applet;
			frame.AppletId = id;
			Assert.True(VisualApplet.GetAppletInstance(out applet, new VisualContext("", frame, null, id, null, null)).IsSuccess);
			((IAttachmentsCatalog)applet.CompList.GetByID("AttachmentsCatalog")).CatalogID = catalogId;
			return (AttachmentApplet)applet;
		}

		[Fact]
		public void NewAttachmentOfAnEdmsCatalogGoesIntoTheStandInEdmsAndIsReadBackByItsUri()
		{
			AddProviderToList(_name);
			AttachmentsCatalog catalog = new AttachmentsCatalog();
			catalog.CatalogID = _name;
			catalog.Provider = _name;
			Assert.True(catalog.AddCatalog(catalog, null, null).IsSuccess);
			string upload = Path.Combine(ServerApplication.AppDataPath("EDMS"), "Upload", _name + ".txt");
			Directory.CreateDirectory(Path.GetDirectoryName(upload));
			File.WriteAllText(upload, "EDMS content");
			try
			{
				TestView frame = new TestView(null);
				Assert.True(StartAttachmentApplet("REC-" + _name, _name, frame).AddNewEDMSDocument("Doc", upload, "d", new Dictionary<string, string>(), false).IsSuccess);

				AttachmentLinkCollection links = new AttachmentLinkCollection();
				links.RecordKey = "REC-" + _name;
				links.Load();
				IAttachment attachment = ((AttachmentLink)links[0]).Attachment;
				Assert.Equal("Doc", attachment.AttachmentName);
				Assert.StartsWith("file:///", attachment.AttachmentID);
				Assert.Equal("Doc", AttachmentsCtl.Items(links, Welririx.Core.Security.User.Load("admin"), 64, 64)[0].Filename);
				Assert.Equal("", AttachmentsCtl.Items(links, Welririx.Core.Security.User.Load("admin"), 64, 64)[0].ThumbnailUrl);
				Assert.False(File.Exists(upload));
				string document = new Uri(attachment.AttachmentID).LocalPath;
				Assert.StartsWith(ServerApplication.AppDataPath(Path.Combine("EDMS", "Store")), document);
				Assert.Contains("RecordKey=REC-" + _name, File.ReadAllLines(Path.GetDirectoryName(document) + ".metadata"));

				Guid reference = new CmdAttachmentsIdToUriMap(frame.AppletId).Add(attachment.AttachmentID, attachment.AttachmentName, "text/plain");
				using (StreamReader reader = new StreamReader(new UriReader().Read(new CmdAttachmentsIdToUriMap(frame.AppletId).Get(reference).Uri)))
					Assert.Equal("EDMS content", reader.ReadToEnd());

				((AttachmentLink)links[0]).Delete();
				((Attachment)attachment).Delete();
				Directory.Delete(Path.GetDirectoryName(document), true);
				File.Delete(Path.GetDirectoryName(document) + ".metadata");
			}
			finally
			{
				catalog.Delete();
			}
		}

		[Fact]
		public void ProviderFailureReachesTheDialogThroughSaveEdmsAttachmentFailedRule()
		{
			AddProviderToList(_name);
			AttachmentsCatalog catalog = new AttachmentsCatalog();
			catalog.CatalogID = _name;
			catalog.Provider = _name;
			Assert.True(catalog.AddCatalog(catalog, null, null).IsSuccess);
			try
			{
				TestView frame = new TestView(null);
				Result r = StartAttachmentApplet("REC-" + _name, _name, frame).AddNewEDMSDocument("Doc", "/no/such/upload.txt", "", new Dictionary<string, string>(), false);
				Assert.False(r.IsSuccess);
				Assert.True(_host.Raise(frame, "SaveEDMSAttachmentFailedRule", null, "<PARAM name='msg' val='" + r[0].Description + "'/>").IsSuccess);
				Assert.Contains(WebTestHost.Messages(frame), m => m.Contains("/no/such/upload.txt"));
			}
			finally
			{
				catalog.Delete();
			}
		}

		private class UriReader : AttachmentProcessBase
		{
			public Stream Read(string uri)
			{
				return GetStreamFromUri(uri);
			}
		}
	}

	/// <summary>A record screen as the attachment list is: its New Attachment starts AttachmentApplet for the typed record key.</summary>
	public class RecordTestApplet : VisualApplet
	{
		public override Result InitView()
		{
			return OpenWindow("/Default.aspx", 100, 100);
		}

		public Result NewAttachment(string key)
		{
			AttachmentInfo info = new AttachmentInfo();
			info.MainKey = key;
			info.KeyType = "System.String";
			info.Moniker = "Welririx.Core.Attachments.AttachmentLinkCollection";
			info.ID = "attachments";
			AttachmentLinkCollection links = new AttachmentLinkCollection();
			links.Parent = new LinkedRecord { PrimaryKey = key };
			return CallChildApplet("Welririx.Core.Attachments.AttachmentApplet", null, info, links);
		}
	}
}
