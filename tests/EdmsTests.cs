using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Welririx.Core;
using Welririx.Core.Attachments;
using Welririx.Core.ConfigurationNew.Derived.DocumentProviders;
using Welririx.UI.Web.Controls;
using Xunit;

// The EDMS tests change the provider list file of the site, which other tests read: no test runs
// beside another.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Welririx.Tests
{
	/// <summary>
	/// EDMS: the provider screens, the formula popup, the stand-in provider and EDMS
	/// attachments. The provider list file is put back after each test.
	/// </summary>
	public class EdmsTests : IDisposable
	{
		private const string LookupApplet = "Welririx.Core.Attachments.EDMSProvider_LookupApplet";
		private readonly string _providersFile = ServerApplication.AppDataPath("DocumentProviders.xml");
		/// <summary>
		/// The list file's text as it stood before the test; Dispose writes this text back.
		/// </summary>
		private readonly string _savedProviders;
		/// <summary>
		/// The first 8 hex digits of a GUID, e.g. "EDMS 3f2a9c1b"; tests derive further provider
		/// names from it by appending "b", "r" or "n".
		/// </summary>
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

		/// <summary>
		/// GetFullPath resolves the ".." so that the path equals the assembly path the lookup grid
		/// shows for the provider.
		/// </summary>
		private static string StubPath
		{
			get { return Path.GetFullPath(Path.Combine(ServerApplication.SiteRoot, "..", "stubs", "bin", "FolderEDMSProvider.dll")); }
		}

		/// <summary>
		/// Loads the event handler by its display name and returns its key, which is the value that
		/// provider elements store for their formulas.
		/// </summary>
		private static int HandlerKey(string displayName)
		{
			Welririx.Core.EventHandler handler = new Welririx.Core.EventHandler();
			handler.HandlerDisplayName = displayName;
			handler.LoadByID();
			return handler.HandlerKey;
		}

		private void AddProviderToList(string name)
		{
			// Changes go to a writable clone of the loaded configuration, and Save persists it;
			// the lookup tests depend on the new entry being visible after Save.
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
			// Gives null when no provider has the name. SingleOrDefault throws if two providers
			// share the name.
			return ServerApplication.DocumentProviders.Config.List.DocumentProviders.SingleOrDefault(p => p.Name == name);
		}

		/// <summary>
		/// Gives the row's cells as strings, or null when no row has the key, so tests can assert
		/// both presence and absence.
		/// </summary>
		private static List<string> Row(TestView view, string key)
		{
			Grid grid = (Grid)view.FindControlDeep("gEDMSProviders");
			GridState.GridRow row = grid.State.Rows.SingleOrDefault(r => r.Key.ToString() == key);
			return row == null ? null : row.Cells.Select(c => Convert.ToString(c.Value)).ToList();
		}

		/// <summary>
		/// Fills the three fields and raises OnSave. Gives null on success, or the failure's
		/// description, which the tests match against the validation texts.
		/// </summary>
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
			// The formula keys appear as their display names, after the name, assembly path and
			// class, and the row ends with an empty cell.
			Assert.Equal(new[] { _name, StubPath, "Welririx.Stubs.FolderEDMSProvider", "Record Document Search", "Record Document Metadata", "" }, Row(lookup, _name));
			// Providers of another type, such as the fileserver one, are left out of the EDMS
			// list.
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
			// The refusals are checked in turn on the same window: a name already used by an EDMS
			// provider, a name taken by a non-EDMS provider, a missing assembly file, an assembly
			// with no usable classes, and an unknown formula name.
			Assert.StartsWith("An EDMS Provider with the name", SaveWith(create, _name, ""));
			Assert.StartsWith("A non-EDMS Provider with the name", SaveWith(create, "Fileserver Provider", ""));
			Assert.StartsWith("Assembly File '/no/such.dll' does not exist", SaveWith(create, _name + "b", "/no/such.dll"));
			string welririx = Path.Combine(ServerApplication.SiteRoot, "bin", "Welririx.dll");
			Assert.Contains("does not contain any usable Classes", SaveWith(create, _name + "b", welririx));
			Assert.Contains("'No such formula' does not exist", SaveWith(create, _name + "b", "", "No such formula"));

			// Changing the path fills the class list from the assembly; the stub yields exactly
			// one class, and that class is preselected.
			_host.Set(create, "EBAssemblyPath", StubPath);
			Assert.True(_host.Raise(create, "OnAssemblyPathChanged").IsSuccess);
			DropDownBox classes = (DropDownBox)create.FindControlDeep("DDClassName");
			Assert.Equal(new[] { "Welririx.Stubs.FolderEDMSProvider" }, classes.Items.Select(i => i.Value));
			Assert.Equal("Welririx.Stubs.FolderEDMSProvider", classes.SelectedValue);
			// The added item stands for a class name that the assembly does not contain, so a save
			// with it must fail.
			classes.Items.Add(new DropDownItem("Other", "Welririx.Stubs.Other"));
			_host.Set(create, "DDClassName", "Welririx.Stubs.Other");
			Assert.Contains("The class name Welririx.Stubs.Other does not exist", SaveWith(create, _name + "b", StubPath));
			_host.Set(create, "DDClassName", "Welririx.Stubs.FolderEDMSProvider");

			// The add formula is chosen through the popup. Its grid lists the formula by handler
			// key, and selecting the row and returning to the parent writes the display name into
			// EBAddFormula.
			Assert.True(_host.Raise(create, "OnAddFormulaSelect").IsSuccess);
			TestView popup = _host.OpenWindow(create);
			int addKey = HandlerKey("Record Document Metadata");
			Assert.Single(((Grid)popup.FindControlDeep("gFormulas")).State.Rows, r => (int)r.Key == addKey);
			Assert.True(_host.GridEvent(popup, "gFormulas", "OnSelect", addKey).IsSuccess);
			Assert.True(_host.ReturnToParent(popup, create).IsSuccess);
			Assert.Equal("Record Document Metadata", ((EditBox)create.FindControlDeep("EBAddFormula")).Text);
			// The search formula is typed instead, so both ways of entering a formula end up in
			// the same save.
			_host.Set(create, "EBSearchFormula", "Record Document Search");

			Assert.Null(SaveWith(create, _name + "b", StubPath, "Record Document Metadata"));
			DocumentProviderElement saved = Saved(_name + "b");
			Assert.Equal("Welririx.Stubs.FolderEDMSProvider", saved.ProviderFullClassName);
			Assert.Equal(addKey, saved.AddFormulaKey);
			Assert.Equal(HandlerKey("Record Document Search"), saved.SearchFormulaKey);
			Assert.True(_host.ReturnToParent(create, lookup).IsSuccess);
			// Index 4 is the add formula's display name, following the column order checked in the
			// listing test.
			Assert.Equal("Record Document Metadata", Row(lookup, _name + "b")[4]);
		}

		[Fact]
		public void EditLoadsTheProviderAndSavesRenameAndOtherFormulas()
		{
			AddProviderToList(_name);
			TestView lookup = _host.Start(LookupApplet);
			// The grid event posts the provider name as the row key.
			Assert.True(_host.GridEvent(lookup, "gEDMSProviders", "OnProviderEdit", _name).IsSuccess);
			TestView edit = _host.OpenWindow(lookup);
			Assert.Equal(_name, ((EditBox)edit.FindControlDeep("EBName")).Text);
			Assert.Equal("Welririx.Stubs.FolderEDMSProvider", ((DropDownBox)edit.FindControlDeep("DDClassName")).SelectedValue);
			Assert.Equal("Record Document Search", ((EditBox)edit.FindControlDeep("EBSearchFormula")).Text);

			_host.Set(edit, "EBName", _name + "r");
			// Emptying the search formula saves key 0. The container search formula is typed and
			// its change rule raised before Save. The rename replaces the old entry rather than
			// adding a copy, so Saved(_name) becomes null.
			_host.Set(edit, "EBSearchFormula", "");
			_host.Set(edit, "EBContainerSearchFormula", "Record Container");
			Assert.True(_host.Raise(edit, "OnContainerSearchFormulaChanged").IsSuccess);
			Assert.True(_host.Raise(edit, "OnSave").IsSuccess);
			Assert.Null(Saved(_name));
			Assert.Equal(0, Saved(_name + "r").SearchFormulaKey);
			Assert.Equal(HandlerKey("Record Container"), Saved(_name + "r").AddContainerSearchFormulaKey);
			Assert.True(_host.ReturnToParent(edit, lookup).IsSuccess);
			Assert.NotNull(Row(lookup, _name + "r"));

			// Opened without a provider key: a typed assembly fills the class list and Save closes.
			TestView blank = _host.Start("Welririx.Core.Attachments.EDMSProvider_InfoViewerApplet");
			// Started on its own, the info viewer has no provider to load, yet a typed assembly
			// path still fills the class list and Save succeeds.
			_host.Set(blank, "EBAssemblyPath", StubPath);
			Assert.True(_host.Raise(blank, "OnAssemblyPathChanged").IsSuccess);
			Assert.Equal(new[] { "Welririx.Stubs.FolderEDMSProvider" }, ((DropDownBox)blank.FindControlDeep("DDClassName")).Items.Select(i => i.Value));
			_host.Set(blank, "EBName", _name + "n");
			Assert.True(_host.Raise(blank, "OnSave").IsSuccess);
		}

		[Fact]
		public void DeleteAsksAndOnlyYesRemovesTheProvider()
		{
			AddProviderToList(_name);
			TestView lookup = _host.Start(LookupApplet);
			// With the delete flag, the posted grid value carries the key twice, which marks it as
			// a deleted key; the rule itself only asks for confirmation.
			Assert.True(_host.GridEvent(lookup, "gEDMSProviders", "OnProviderDelete", _name, true).IsSuccess);
			Assert.Contains(lookup.Scripts, s => s.Contains("wxConfirm(\"Are you sure you wish to delete this EDMS Provider?\""));
			// The confirmation's answer comes back to DeleteEDMSProvider as a button parameter.
			// With No, both the saved list and the grid keep the provider.
			Assert.True(_host.Raise(lookup, "DeleteEDMSProvider", null, "<PARAM name='button' val='No'/>").IsSuccess);
			Assert.NotNull(Saved(_name));
			Assert.NotNull(Row(lookup, _name));

			Assert.True(_host.GridEvent(lookup, "gEDMSProviders", "OnProviderDelete", _name, true).IsSuccess);
			Assert.True(_host.Raise(lookup, "DeleteEDMSProvider", null, "<PARAM name='button' val='Yes'/>").IsSuccess);
			Assert.Null(Saved(_name));
			Assert.Null(Row(lookup, _name));
		}

		[Fact]
		public void NewAttachmentOfAnEdmsCatalogGoesIntoTheStandInEdmsAndOpensByReference()
		{
			AddProviderToList(_name);
			using (TestCatalog catalog = new TestCatalog("E", provider: _name))
			{
				// The catalog is not typed in the dialog: choosing an EDMS catalog casts the dialog's page to
				// AddAttachment, which a TestView is not. The frame names the catalog as the form posts it.
				TestView list;
				TestView dialog = _host.NewAttachment(catalog.Record, null, out list);
				TestSubmitFrame frame = _host.Frame(dialog);
				// A null result means the frame showed no refusal.
				Assert.Null(frame.Submit(dialog, catalog.ID + ".txt", Encoding.UTF8.GetBytes("EDMS content"), "Doc", catalog.ID));
				// The uploaded file must not remain in the EDMS upload folder once the provider
				// has taken it.
				Assert.False(File.Exists(ServerApplication.AppDataPath(Path.Combine("EDMS", "Upload", catalog.ID + ".txt"))));
				Assert.True(_host.ReturnToParent(frame, list).IsSuccess);

				AttachmentLinkCollection links = (AttachmentLinkCollection)list.Applet.CompList.GetByID("AttachmentLink");
				// An EDMS attachment is listed with its name and an empty thumbnail URL.
				CmdAttachmentItem item = AttachmentsCtl.Items(links, ServerApplication.CurrentUser, 64, 64).Single();
				Assert.Equal(new[] { "Doc", "" }, new[] { item.Filename, item.ThumbnailUrl });
				string document = new Uri(((AttachmentLink)links[0]).Attachment.AttachmentID).LocalPath;
				try
				{
					Assert.StartsWith(ServerApplication.AppDataPath(Path.Combine("EDMS", "Store")), document);
					// The metadata file beside the folder must contain a RecordKey line naming the
					// record that the attachment was added to.
					Assert.Contains("RecordKey=" + catalog.Record, File.ReadAllLines(Path.GetDirectoryName(document) + ".metadata"));

					// Opening an EDMS attachment scripts a download call that carries a
					// ParentAppletId and a ReferenceId GUID rather than an attachment key. The ID
					// map of that applet resolves the GUID to the stored URI, which is then read
					// back through AttachmentProcessBase.
					Assert.True(_host.Raise(list, "OnOpenAttachment", "attRecord", "<PARAM name='key' val='" + item.AttachmentKey + "'/>").IsSuccess);
					Match reference = Regex.Match(list.Scripts.Single(), "DownloadAttachment.aspx\\?ParentAppletId=(\\w+)&ReferenceId=([\\w-]+)");
					Assert.True(reference.Success, list.Scripts.Single());
					string uri = new CmdAttachmentsIdToUriMap(reference.Groups[1].Value).Get(new Guid(reference.Groups[2].Value)).Uri;
					using (StreamReader reader = new StreamReader(new UriReader().Read(uri)))
						Assert.Equal("EDMS content", reader.ReadToEnd());

					// From catalog on another record: the row's icon opens the document by reference too.
					TestView other = _host.ShowRecord(catalog.Record + "b");
					Assert.True(_host.Raise(other, "OnAttachFromCatalog").IsSuccess);
					TestView popup = catalog.OpenAttachments(_host, _host.OpenWindow(other));
					string icon = (string)((Grid)popup.FindControlDeep("gAttachments")).State.Rows.Single().Cells[0].Value;
					Assert.Contains("OpenAttachmentWindow('/Core/Attachments/DownloadAttachment.aspx?ParentAppletId=" + popup.AppletId + "&amp;ReferenceId=", icon);
					// Selecting the row must not raise a message box.
					Assert.True(_host.GridEvent(popup, "gAttachments", "OnSelect", item.AttachmentKey).IsSuccess);
					Assert.Empty(WebTestHost.Messages(popup));
				}
				finally
				{
					// Cleanup runs even when an assert fails, because the store lies under the app
					// data folder and not in the catalog folder that TestCatalog deletes.
					Directory.Delete(Path.GetDirectoryName(document), true);
					File.Delete(Path.GetDirectoryName(document) + ".metadata");
				}
			}
		}

		[Fact]
		public void ProviderFailureReachesTheDialogThroughSaveEdmsAttachmentFailedRule()
		{
			AddProviderToList(_name);
			using (TestCatalog catalog = new TestCatalog("E", provider: _name))
			{
				TestView list;
				TestView dialog = _host.NewAttachment(catalog.Record, null, out list);
				// The call runs inside a request opened by hand, with the applet reopened and the
				// catalog ID set directly on the component, as the dialog would have it after a
				// catalog is chosen.
				_host.BeginRequest();
				dialog.OpenApplet(dialog.AppletId);
				((IAttachmentsCatalog)dialog.Applet.CompList.GetByID("AttachmentsCatalog")).CatalogID = catalog.ID;
				// An upload path that does not exist makes the provider fail. The failure's first
				// description is then posted to the rule the dialog raises, which must show a
				// message naming that path.
				Result r = ((AttachmentApplet)dialog.Applet).AddNewEDMSDocument("Doc", "/no/such/upload.txt", "", new Dictionary<string, string>(), false);
				dialog.EndRequest();
				Assert.False(r.IsSuccess);
				Assert.True(_host.Raise(dialog, "SaveEDMSAttachmentFailedRule", null, "<PARAM name='msg' val='" + r[0].Description + "'/>").IsSuccess);
				Assert.Contains(WebTestHost.Messages(dialog), m => m.Contains("/no/such/upload.txt"));
			}
		}

		/// <summary>
		/// Exposes the protected GetStreamFromUri so the test can read a document by the URI that
		/// the reference map returns.
		/// </summary>
		private class UriReader : AttachmentProcessBase
		{
			public Stream Read(string uri)
			{
				return GetStreamFromUri(uri);
			}
		}
	}
}
