using System;
using System.Collections;
using System.Data;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using System.Web.Hosting;
using System.Web.SessionState;
using Welririx.Core;
using Welririx.Core.Attachments;
using Welririx.UI.Web.Controls;
using Xunit;
using static Welririx.Tests.WebTestHost;

namespace Welririx.Tests
{
	/// <summary>
	/// New attachments (issue 4): the start page's record list, the AddAttachment dialog with its
	/// catalog lookup, the upload frame (SubmitFrame: form upload and dropped files) and the rules
	/// of an upload, run as the pages join them; each test makes its own catalog and record.
	/// </summary>
	public class UploadTests : IDisposable
	{
		private readonly AttachmentsCatalog _catalog = new AttachmentsCatalog();
		private readonly string _folder;
		private readonly string _record;
		private readonly WebTestHost _host = new WebTestHost("admin");

		public UploadTests()
		{
			_catalog.CatalogID = "U" + Guid.NewGuid().ToString("N").Substring(0, 10);
			_catalog.URIPath = _catalog.ThumbnailPath = "Attachments/" + _catalog.CatalogID;
			_catalog.Provider = "Fileserver Provider";
			_catalog.Description = "Upload test";
			_catalog.IsEnsureUniqueFileName = true;
			Assert.True(_catalog.AddCatalog(_catalog, null, null).IsSuccess);
			_folder = Welririx.Core.Web.HttpUtility.MapPath("/" + _catalog.URIPath);
			_record = "REC-" + _catalog.CatalogID;
		}

		public void Dispose()
		{
			Sql("DELETE FROM core_attachments.attchlnk WHERE reckey = @p0", _record);
			Sql("DELETE FROM core_attachments.attchmt WHERE attchmtcatkey = @p0", _catalog.AttachmentsCatalogKey);
			Sql("DELETE FROM core_attachments.attchcat WHERE catkey = @p0", _catalog.AttachmentsCatalogKey);
			Sql("DELETE FROM core.userpref WHERE prefvalue LIKE @p0", "%" + _catalog.CatalogID);
			Sql("DELETE FROM core.userright WHERE resourcepath LIKE @p0", "%/" + _catalog.CatalogID + "/%");
			if (Directory.Exists(_folder))
				Directory.Delete(_folder, true);
		}


		private string[] Stored()
		{
			DataSet ds = null;
			Hashtable parameters = new Hashtable();
			parameters["p0"] = _catalog.AttachmentsCatalogKey;
			DataServices.ExecSQL(null, "SELECT attchmtid FROM core_attachments.attchmt WHERE attchmtcatkey = @p0 ORDER BY attchmtkey", parameters, ref ds);
			return ds.Tables[0].Rows.Cast<DataRow>().Select(r => (string)r[0]).ToArray();
		}

		private long Links()
		{
			return (long)Sql("SELECT COUNT(*) FROM core_attachments.attchlnk WHERE reckey = @p0", _record);
		}

		private string[] Files()
		{
			return Directory.Exists(_folder) ? Directory.GetFiles(_folder).Select(Path.GetFileName).OrderBy(f => f).ToArray() : new string[0];
		}

		private static string Text(string key)
		{
			return ServerApplication.Strings.LoadLocalString(key);
		}

		private static byte[] Png()
		{
			using (Bitmap image = new Bitmap(40, 20))
			using (MemoryStream stream = new MemoryStream())
			{
				image.Save(stream, ImageFormat.Png);
				return stream.ToArray();
			}
		}

		/// <summary>
		/// Opens the AddAttachment dialog that the last request of the view asked for (AttachmentApplet
		/// writes its own openModalChild call, with spaces the host does not read) and runs its first load.
		/// </summary>
		private static TestView OpenDialog(WebTestHost host, TestView from)
		{
			Match open = Regex.Match(string.Join(" ", from.Scripts), "openModalChild\\( \"([^\"]*)\", \"[^\"]*\", \"(\\w+)\"");
			Assert.True(open.Success, string.Join(" ", from.Scripts));
			TestView view = new TestView(open.Groups[1].Value);
			view.AppletId = open.Groups[2].Value;
			typeof(WebTestHost).GetMethod("BeginRequest", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(host, null);
			view.OpenApplet(view.AppletId);
			view.RunInitialLoad();
			view.DisplayBoundValues();
			view.EndRequest();
			return view;
		}

		/// <summary>The start page with the record typed; New Attachment opens the dialog (AddAttachment).</summary>
		private TestView NewAttachment(out TestView list)
		{
			list = _host.Start("Welririx.RecordApplet");
			_host.Set(list, "ebRecordKey", _record);
			Assert.True(_host.Raise(list, "OnShowRecord").IsSuccess);
			Assert.True(_host.Raise(list, "OnNewAttachment").IsSuccess);
			TestView dialog = OpenDialog(_host, list);
			_host.Set(dialog, "CatalogID", _catalog.CatalogID);
			Assert.True(_host.Raise(dialog, "OnCatalogTextChanged").IsSuccess);
			return dialog;
		}

		/// <summary>The upload frame of the dialog in a request of its own (a drop: posting the file), its controls as its markup gives them.</summary>
		private static SubmitFrame Frame(WebTestHost host, TestView dialog, string name = null, byte[] content = null)
		{
			IHttpSessionState session = (IHttpSessionState)typeof(WebTestHost).GetField("_session", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(host);
			HttpContext context = new HttpContext(new SiteRequest("catalogID=" + dialog.GetControlValue("CatalogID") + "&apID=" + dialog.AppletId, name, content));
			SessionStateUtility.AddHttpSessionStateToContext(context, session);
			HttpContext.Current = context;
			SubmitFrame frame = new SubmitFrame();
			typeof(System.Web.UI.Page).GetField("_request", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(frame, context.Request);
			foreach (FieldInfo field in typeof(SubmitFrame).GetFields(BindingFlags.NonPublic | BindingFlags.Instance))
				if (typeof(System.Web.UI.Control).IsAssignableFrom(field.FieldType))
					field.SetValue(frame, Activator.CreateInstance(field.FieldType));
			return frame;
		}

		private static void Field(SubmitFrame frame, string name, string text)
		{
			((System.Web.UI.WebControls.TextBox)typeof(SubmitFrame).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(frame)).Text = text;
		}

		/// <summary>
		/// OK of the dialog: the upload frame's form sends the file (null: none chosen) with the
		/// dialog's values; gives the refusal's text (the frame's message) or null.
		/// </summary>
		private string Submit(TestView dialog, string file, byte[] content, string attachmentName = "", string catalogId = null, SubmitFrame frame = null)
		{
			frame = frame ?? Frame(_host, dialog);
			Field(frame, "ApID", dialog.AppletId);
			Field(frame, "ebAttachmentName", attachmentName);
			Field(frame, "Description", "described");
			Func<string, bool> upload = path =>
			{
				Directory.CreateDirectory(Path.GetDirectoryName(path));
				File.WriteAllBytes(path, content);
				return true;
			};
			try
			{
				typeof(SubmitFrame).GetMethod("createEntries", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(frame,
					new object[] { null, null, file ?? "", catalogId ?? (string)dialog.GetControlValue("CatalogID"), dialog.AppletId, upload, false });
				return frame.Scripts.Where(s => s.StartsWith("wxMessage(")).Select(s => Regex.Unescape(s.Substring(11, s.Length - 14))).FirstOrDefault();
			}
			catch (TargetInvocationException ex)
			{
				return ex.InnerException.Message;
			}
			finally
			{
				frame.EndRequest();
			}
		}

		private static string Closing(SubmitFrame frame)
		{
			return (string)typeof(SubmitFrame).GetField("m_Cmd", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(frame);
		}

		[Fact]
		public void NewAttachmentIsUploadedWithThumbnailLinkedListedAndTheDialogCloses()
		{
			TestView list;
			TestView dialog = NewAttachment(out list);
			Assert.Equal(_catalog.URIPath, dialog.GetControlValue("Catpath"));
			Assert.Contains("GetCurrentView().UpdateCatPath();GetCurrentView().SetCatalogIsFileProvider();", dialog.Scripts);

			SubmitFrame frame = Frame(_host, dialog);
			Assert.Null(Submit(dialog, "photo.png", Png(), frame: frame));
			Assert.Equal(new[] { "photo.png", "photo_pngtng.png" }, Files());
			Assert.Equal(new[] { "photo.png" }, Stored());
			Assert.Equal(1, Links());
			Assert.Contains(frame.Scripts, s => s.StartsWith("wxAttachmentsUpdate(") && s.Contains("\"attRecord\", \"Append\"") && s.Contains("photo.png"));
			Assert.Contains("\"CloseAndCallParent\"", Closing(frame));

			Assert.True(_host.Raise(dialog, "CloseAndCallParent").IsSuccess);
			Assert.True(_host.ReturnToParent(dialog, list).IsSuccess);
			IEnumerable links = (IEnumerable)list.Applet.CompList.GetByID("AttachmentLink");
			CmdAttachmentItem item = AttachmentsCtl.Items(links, ServerApplication.CurrentUser, 64, 64).Single();
			Assert.Equal("/" + _catalog.URIPath + "/photo_pngtng.png", item.ThumbnailUrl);
			Assert.Equal("described", item.Description);

			Assert.True(_host.Raise(list, "OnOpenAttachment", "attRecord", "<PARAM name='key' val='" + item.AttachmentKey + "'/>").IsSuccess);
			Assert.StartsWith("OpenAttachmentWindowGraphic('/Core/Attachments/ShowAttachment.aspx?AttachmentKey=" + item.AttachmentKey + "'", list.Scripts.Single());
			File.Delete(Path.Combine(_folder, "photo.png"));
			Assert.True(_host.Raise(list, "OnOpenAttachment", "attRecord", "<PARAM name='key' val='" + item.AttachmentKey + "'/>").IsSuccess);
			Assert.Contains("MissingFileApplet", list.Scripts.Single());
		}

		[Fact]
		public void ACatalogLinkInTheListShowsAFolderAndOpensThatCatalogAloneNotTheMissingFileDialog()
		{
			object key = Sql("INSERT INTO core_attachments.attchmt (attchmtcatkey, attchmtid, attchmtdesc, thumbfile) VALUES (@p0, @p1, 'Linked Catalog', 'folders.png') RETURNING attchmtkey",
				_catalog.AttachmentsCatalogKey, _catalog.CatalogID);
			Sql("INSERT INTO core_attachments.attchlnk (reckey, attchmtkey) VALUES (@p0, @p1)", _record, key);
			TestView list = _host.Start("Welririx.RecordApplet");
			_host.Set(list, "ebRecordKey", _record);
			Assert.True(_host.Raise(list, "OnShowRecord").IsSuccess);
			IEnumerable links = (IEnumerable)list.Applet.CompList.GetByID("AttachmentLink");
			Assert.Equal("/Core/Attachments/folders.png", AttachmentsCtl.Items(links, ServerApplication.CurrentUser, 64, 64).Single().ThumbnailUrl);
			Assert.True(_host.Raise(list, "OnOpenAttachment", "attRecord", "<PARAM name='key' val='" + key + "'/>").IsSuccess);
			Assert.Contains("AttachmentCatalog.aspx", list.Scripts.Single());
		}

		[Fact]
		public void CatalogLookupSearchesAccessibleCatalogsAndTheChoiceIsPreselectedNextTime()
		{
			TestView list;
			TestView dialog = NewAttachment(out list);
			_host.Set(dialog, "CatalogID", "");
			Assert.True(_host.Raise(dialog, "CatalogPopupRule").IsSuccess);
			TestView popup = _host.OpenWindow(dialog);
			_host.Set(popup, "ebCatID", _catalog.CatalogID.Substring(0, 8));
			_host.Set(popup, "ebDescript", "Upload%");
			Assert.True(_host.Raise(popup, "OnSearch").IsSuccess);
			Grid grid = (Grid)popup.FindControlDeep("gdSearch");
			Assert.Equal(new object[] { _catalog.CatalogID }, grid.State.Rows.Select(r => r.Key).ToArray());
			Assert.True(_host.GridEvent(popup, "gdSearch", "OnSelect", _catalog.CatalogID).IsSuccess);
			Assert.True(_host.ReturnToParent(popup, dialog).IsSuccess);
			Assert.Equal(_catalog.CatalogID, dialog.GetControlValue("CatalogID"));
			Assert.True(_host.Raise(dialog, "DefaultCloseRule").IsSuccess);

			Assert.True(_host.Raise(list, "OnNewAttachment").IsSuccess);
			Assert.Equal(_catalog.CatalogID, OpenDialog(_host, list).GetControlValue("CatalogID"));

			WebTestHost user = new WebTestHost("user");
			TestView userList = user.Start("Welririx.RecordApplet");
			user.Set(userList, "ebRecordKey", _record);
			user.Raise(userList, "OnShowRecord");
			user.Raise(userList, "OnNewAttachment");
			TestView userDialog = OpenDialog(user, userList);
			user.Raise(userDialog, "CatalogPopupRule");
			TestView userPopup = user.OpenWindow(userDialog);
			user.Set(userPopup, "ebCatID", _catalog.CatalogID);
			user.Raise(userPopup, "OnSearch");
			Assert.Empty(((Grid)userPopup.FindControlDeep("gdSearch")).State.Rows);
		}

		[Fact]
		public void DroppedFilesUploadOneByOneAndEachReachesTheList()
		{
			TestView list;
			TestView dialog = NewAttachment(out list);
			foreach (string name in new[] { "one.txt", "two words.txt" })
			{
				SubmitFrame frame = Frame(_host, dialog, name, Encoding.UTF8.GetBytes(name));
				Assert.Equal(name.Replace(" ", ""), frame.AjaxUpLoad());
				Assert.Contains(frame.Scripts, s => s.StartsWith("wxAttachmentsUpdate(") && s.Contains(name.Replace(" ", "")));
				Assert.Equal("", Closing(frame));
				frame.EndRequest();
			}
			Assert.Equal(new[] { "one.txt", "twowords.txt" }, Stored());
			Assert.Equal(2, Links());
		}

		[Fact]
		public void SameFileNameIsMadeUniqueOrRefusedAsTheCatalogSays()
		{
			TestView list;
			TestView dialog = NewAttachment(out list);
			Assert.Null(Submit(dialog, "a.txt", new byte[] { 1 }));
			Assert.Null(Submit(dialog, "a.txt", new byte[] { 2 }));
			Assert.Equal(new[] { "a.txt", "a_1.txt" }, Stored());
			Assert.Equal(new byte[] { 2 }, File.ReadAllBytes(Path.Combine(_folder, "a_1.txt")));

			Sql("UPDATE core_attachments.attchcat SET catunique = false WHERE catkey = @p0", _catalog.AttachmentsCatalogKey);
			_host.Raise(dialog, "OnCatalogTextChanged");
			Assert.Equal("A file with this name already exists", Submit(dialog, "a.txt", new byte[] { 3 }));
			Assert.Equal(new[] { "a.txt", "a_1.txt" }, Stored());
			Assert.Equal(new byte[] { 1 }, File.ReadAllBytes(Path.Combine(_folder, "a.txt")));
		}

		[Fact]
		public void RefusalsStoreNothing()
		{
			TestView list;
			TestView dialog = NewAttachment(out list);
			Assert.Equal("File type .exe is not supported.", Submit(dialog, "tool.exe", new byte[] { 1 }));
			Assert.StartsWith(string.Format(Text("MaxFileAttachmentLength"), 101, 100), Submit(dialog, "long.txt", new byte[] { 1 }, new string('n', 101)));
			Assert.Equal(Text("InvalidCatalog"), Submit(dialog, _catalog.CatalogID + ".txt", new byte[] { 1 }, catalogId: "NoSuch" + _catalog.CatalogID));
			Assert.False(File.Exists(ServerApplication.AppDataPath(Path.Combine("EDMS", "Upload", _catalog.CatalogID + ".txt"))));
			Assert.Equal("No File Selected", Submit(dialog, null, null));
			Assert.Empty(Stored());
			Assert.Empty(Files());

			WebTestHost user = new WebTestHost("user");
			Sql("INSERT INTO core.userright (userid, resourcepath) VALUES ('user', @p0)", "Resource/Attachments Catalog/" + _catalog.CatalogID + "/View Attachment");
			TestView userList = user.Start("Welririx.RecordApplet");
			user.Set(userList, "ebRecordKey", _record);
			user.Raise(userList, "OnShowRecord");
			user.Raise(userList, "OnNewAttachment");
			TestView userDialog = OpenDialog(user, userList);
			user.Set(userDialog, "CatalogID", _catalog.CatalogID);
			user.Raise(userDialog, "OnCatalogTextChanged");
			Assert.Equal(Text("InsufficientAccess"), Submit(userDialog, "mine.txt", new byte[] { 1 }, frame: Frame(user, userDialog)));
			Assert.Empty(Stored());
			Assert.Empty(Files());
			Assert.Equal(0, Links());
		}

		[Fact]
		public void CatalogGridAddPutsAFileIntoTheCatalogAndRefreshesTheGrid()
		{
			TestView catalogs = _host.Start("Welririx.Core.Attachments.CatalogApplet");
			_host.TreeEvent(catalogs, "LoadChildrenRule", "Root");
			_host.TreeEvent(catalogs, "LoadChildrenRule", _catalog.CatalogID + "_" + _catalog.AttachmentsCatalogKey + "_CAT");
			_host.TreeEvent(catalogs, "OnClickNodeRule", _catalog.AttachmentsCatalogKey + "_ATTCHMT");
			Grid grid = (Grid)catalogs.FindControlDeep("gAttachments");
			Assert.True(grid.CanAdd);
			Assert.Equal("OnAddAttachment", grid.AddRule);
			Assert.True(_host.Raise(catalogs, grid.AddRule, grid.UniqueID).IsSuccess);
			TestView dialog = OpenDialog(_host, catalogs);
			Assert.Equal(_catalog.CatalogID, dialog.GetControlValue("CatalogID"));

			SubmitFrame frame = Frame(_host, dialog);
			Assert.Null(Submit(dialog, "report.pdf", new byte[] { 1 }, frame: frame));
			Assert.Equal(new[] { "report.pdf" }, Stored());
			Assert.Equal(0, Links());
			Assert.True(_host.Raise(dialog, "CloseAndCallParent").IsSuccess);
			Assert.Contains(dialog.Scripts, s => s.Contains("\"CloseAttachment\""));
			Assert.True(_host.ReturnToParent(dialog, catalogs).IsSuccess);
			Assert.Equal(new[] { "report.pdf" }, grid.State.Rows.Select(r => Convert.ToString(r.Cells[2].Value)).ToArray());
		}

		[Fact]
		public void AddCatAttachmentShowsMetadataOnlyForAnEdmsProvider()
		{
			foreach (string provider in new[] { "Some EDMS", "Fileserver Provider", null })
			{
				typeof(WebTestHost).GetMethod("BeginRequest", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(_host, null);
				HttpContext.Current.Session.Remove("Applet.test.SelectedProvider");
				if (provider != null)
					HttpContext.Current.Session["Applet.test.SelectedProvider"] = provider;
				AddCatAttachment page = new AddCatAttachment();
				GroupBox metadata = new GroupBox();
				typeof(AddCatAttachment).GetField("gbMetadata", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(page, metadata);
				typeof(AddCatAttachment).GetMethod("addMetadataControlsToForm", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(page, null);
				Assert.Equal(provider == "Some EDMS", metadata.Visible);
			}
			string markup = File.ReadAllText(Path.Combine(ServerApplication.SiteRoot, "Core", "Attachments", "AddCatAttachmentBasic.aspx"));
			Assert.Contains("Inherits=\"Welririx.Core.Attachments.AddCatAttachmentBasic\"", markup);
			Assert.Contains("wxUploadSubmit", markup);
		}

		/// <summary>A request to the upload frame; with a file, the POST of that file (multipart/form-data) as the drop area sends it.</summary>
		private class SiteRequest : SimpleWorkerRequest
		{
			private const string Boundary = "----wxBoundary";
			private readonly byte[] _body;

			public SiteRequest(string query, string fileName, byte[] content)
				: base("/", ServerApplication.SiteRoot, "Core/Attachments/SubmitFrame.aspx", query, new StringWriter())
			{
				if (fileName != null)
					_body = Encoding.UTF8.GetBytes("--" + Boundary + "\r\nContent-Disposition: form-data; name=\"file\"; filename=\"" + fileName
						+ "\"\r\nContent-Type: application/octet-stream\r\n\r\n").Concat(content).Concat(Encoding.UTF8.GetBytes("\r\n--" + Boundary + "--\r\n")).ToArray();
			}

			public override string MapPath(string virtualPath)
			{
				return Welririx.Core.Web.HttpUtility.MapPath(virtualPath);
			}

			public override string GetHttpVerbName()
			{
				return _body == null ? "GET" : "POST";
			}

			public override string GetKnownRequestHeader(int index)
			{
				if (_body != null && index == HeaderContentType)
					return "multipart/form-data; boundary=" + Boundary;
				if (_body != null && index == HeaderContentLength)
					return _body.Length.ToString();
				return base.GetKnownRequestHeader(index);
			}

			public override byte[] GetPreloadedEntityBody()
			{
				return _body;
			}

			public override bool IsEntireEntityBodyIsPreloaded()
			{
				return _body != null;
			}
		}
	}
}
