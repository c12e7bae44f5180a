using System;
using System.Collections;
using System.Data;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using System.Web.Hosting;
using System.Web.SessionState;
using Control = System.Web.UI.Control;
using UserControl = System.Web.UI.UserControl;
using Welririx.Core;
using Welririx.Core.Attachments;
using Welririx.UI.Web;
using Welririx.UI.Web.Controls;

namespace Welririx.Tests
{
	/// <summary>
	/// A view page outside ASP.NET: its controls are made from the view's markup file (the wx:
	/// controls with their attributes; Buttons, GridColumns and DropDownItems go to the bar, grid or
	/// box around them) and views loaded by SwapView likewise.
	/// </summary>
	public class TestView : Welririx.UI.Web.Controls.Page
	{
		private static readonly Regex Tag = new Regex("<(/?)wx:(\\w+)([^>]*?)(/?)>");
		private static readonly Regex Attribute = new Regex("(\\w+)=\"([^\"]*)\"");

		public TestView(string url)
		{
			if (url != null)
				Build(this, url);
		}

		public string AppletId { get; set; }

		protected override Control LoadView(string path)
		{
			UserControl view = new UserControl();
			Build(view, path);
			return view;
		}

		private static void Build(Control parent, string url)
		{
			string file = Path.Combine(ServerApplication.SiteRoot, url.Split('?')[0].TrimStart('/'));
			Control owner = null;
			foreach (Match tag in Tag.Matches(File.ReadAllText(file)))
			{
				if (tag.Groups[1].Value == "/")
				{
					owner = null;
					continue;
				}
				Control control = (Control)Activator.CreateInstance(typeof(TestView).BaseType.Assembly.GetType("Welririx.UI.Web.Controls." + tag.Groups[2].Value));
				foreach (Match a in Attribute.Matches(tag.Groups[3].Value))
				{
					PropertyInfo p = control.GetType().GetProperty(a.Groups[1].Value);
					if (p != null && p.CanWrite)
						p.SetValue(control, p.PropertyType.IsEnum ? Enum.Parse(p.PropertyType, a.Groups[2].Value)
							: Convert.ChangeType(a.Groups[2].Value, p.PropertyType), null);
				}
				if (control is Button && owner is NavigationBar)
					((NavigationBar)owner).Items.Add((Button)control);
				else if (control is GridColumn && owner is Grid)
					((Grid)owner).Columns.Add((GridColumn)control);
				else if (control is DropDownItem && owner is DropDownBox)
					((DropDownBox)owner).Items.Add((DropDownItem)control);
				else
					parent.Controls.Add(control);
				if (tag.Groups[4].Value != "/" && (control is NavigationBar || control is Grid || control is DropDownBox))
					owner = control;
			}
		}
	}

	/// <summary>
	/// Runs applets outside ASP.NET the way the pages do: one InProc session, a new HttpContext per
	/// request, views as TestView pages; a postback posts every enabled control's value (as a
	/// browser does) plus the values set with Set, and raises one rule.
	/// </summary>
	public class WebTestHost
	{
		/// <summary>Runs SQL with @p0, @p1... parameters; gives the first cell of the result, if any.</summary>
		public static object Sql(string sql, params object[] values)
		{
			Hashtable parameters = new Hashtable();
			for (int i = 0; i < values.Length; i++)
				parameters["p" + i] = values[i];
			DataSet ds = null;
			Xunit.Assert.True(DataServices.ExecSQL(null, sql, parameters, ref ds).IsSuccess, sql);
			return ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0 ? ds.Tables[0].Rows[0][0] : null;
		}

		/// <summary>The string of the strings file, its placeholders filled with the values.</summary>
		public static string Text(string key, params object[] values)
		{
			string text = "";
			ServerApplication.Strings.LoadLocalString(ref text, null, key, values);
			return text;
		}

		private static readonly Regex OpenScript = new Regex("(?:wxSetView|openModalChild|openChild)\\( ?\"([^\"]*)\"(?:, \"[^\"]*\", \"([^\"]*)\")?");
		private static readonly Regex CloseScript = new Regex("wxCloseView\\(\"([^\"]*)\", \"([^\"]*)\", \"([^\"]*)\", \"([^\"]*)\"\\)");
		private static readonly Regex MessageScript = new Regex("wxMessage\\(\"((?:[^\"\\\\]|\\\\.)*)\"\\)");
		private readonly HttpSessionStateContainer _session;
		private readonly NameValueCollection _set = new NameValueCollection();

		static WebTestHost()
		{
			// Mono's Page reads system.web/pages; outside ASP.NET the application paths must be named.
			AppDomain.CurrentDomain.SetData(".appVPath", "/");
			AppDomain.CurrentDomain.SetData(".appPath", ServerApplication.SiteRoot);
		}

		public WebTestHost(string userId)
		{
			_session = new HttpSessionStateContainer(Guid.NewGuid().ToString("N"), new SessionStateItemCollection(),
				new HttpStaticObjectsCollection(), 20, true, HttpCookieMode.UseCookies, SessionStateMode.InProc, false);
			BeginRequest();
			HttpContext.Current.Session[ServerApplication.CurrentUserSessionKey] = Welririx.Core.Security.User.Load(userId);
		}

		/// <summary>A new request of the session (of the start page unless a request is given).</summary>
		public void BeginRequest(HttpWorkerRequest request = null)
		{
			HttpContext context = request != null ? new HttpContext(request)
				: new HttpContext(new HttpRequest("", "http://localhost/Default.aspx", ""), new HttpResponse(new StringWriter()));
			SessionStateUtility.AddHttpSessionStateToContext(context, _session);
			HttpContext.Current = context;
		}

		/// <summary>Starts a top applet as the start page does and opens the view it shows.</summary>
		public TestView Start(string moniker)
		{
			TestView start = new TestView(null);
			BeginRequest();
			Assert(VisualApplet.StartApplet(moniker, start));
			start.EndRequest();
			return OpenWindow(start);
		}

		/// <summary>The start page's record list showing the record.</summary>
		public TestView ShowRecord(string record)
		{
			TestView list = Start("Welririx.RecordApplet");
			Set(list, "ebRecordKey", record);
			Assert(Raise(list, "OnShowRecord"));
			return list;
		}

		/// <summary>New Attachment on the record's list opens the dialog (AddAttachment); the catalog is typed when one is given.</summary>
		public TestView NewAttachment(string record, string catalogId, out TestView list)
		{
			list = ShowRecord(record);
			Assert(Raise(list, "OnNewAttachment"));
			TestView dialog = OpenWindow(list);
			if (catalogId != null)
			{
				Set(dialog, "CatalogID", catalogId);
				Assert(Raise(dialog, "OnCatalogTextChanged"));
			}
			return dialog;
		}

		/// <summary>The dialog's upload frame in a request of its own; with a file, the POST of that file as the drop area sends it.</summary>
		public TestSubmitFrame Frame(TestView dialog, string fileName = null, byte[] content = null)
		{
			BeginRequest(new PageRequest("SubmitFrame.aspx", "catalogID=" + dialog.GetControlValue("CatalogID") + "&apID=" + dialog.AppletId, fileName, content));
			return new TestSubmitFrame(HttpContext.Current.Request);
		}

		/// <summary>Runs the page of Core/Attachments for a GET of the query, as ASP.NET does; gives the body it wrote.</summary>
		public byte[] Serve(System.Web.UI.Page page, string query)
		{
			PageRequest request = new PageRequest(page.GetType().Name + ".aspx", query, null, null);
			BeginRequest(request);
			page.ProcessRequest(HttpContext.Current);
			return request.Body.ToArray();
		}

		/// <summary>Opens the window (view) that the last request of the view asked for and runs its first load.</summary>
		public TestView OpenWindow(TestView from)
		{
			Match open = null;
			foreach (string script in from.Scripts)
				if (OpenScript.IsMatch(script))
					open = OpenScript.Match(script);
			if (open == null)
				throw new InvalidOperationException("No window opened: " + string.Join(" ", from.Scripts));
			string url = open.Groups[1].Value;
			TestView view = new TestView(url);
			view.AppletId = open.Groups[2].Success ? open.Groups[2].Value : Regex.Match(url, "AppletId=(\\w+)").Groups[1].Value;
			BeginRequest();
			view.OpenApplet(view.AppletId);
			view.RunInitialLoad();
			view.DisplayBoundValues();
			view.EndRequest();
			return view;
		}

		/// <summary>The value the named control posts with the next postback.</summary>
		public void Set(TestView view, string control, string value)
		{
			_set[view.FindControlDeep(control).UniqueID] = value;
		}

		/// <summary>One postback of the view raising the rule (of the view's applet unless another is named).</summary>
		public Result Raise(TestView view, string rule, string controlId = null, string parameters = null, string appletId = null)
		{
			BeginRequest();
			view.Scripts.Clear();
			view.OpenApplet(view.AppletId);
			NameValueCollection posted = new NameValueCollection();
			foreach (Control c in view.FindAll<Control>())
			{
				string value = Posted(c);
				if (value != null)
					posted[c.UniqueID] = value;
			}
			foreach (string key in _set.AllKeys)
				posted[key] = _set[key];
			_set.Clear();
			view.PostedValues = posted;
			// Hands the posted values to the controls, as ASP.NET does before Load.
			foreach (Control c in view.FindAll<Control>())
				if (c is System.Web.UI.IPostBackDataHandler && posted[c.UniqueID] != null)
					((System.Web.UI.IPostBackDataHandler)c).LoadPostData(c.UniqueID, posted);
			Result r = view.RaiseEvent(appletId ?? view.AppletId, null, rule, controlId, parameters);
			view.DisplayBoundValues();
			view.EndRequest();
			return r;
		}

		private static string Posted(Control c)
		{
			System.Web.UI.WebControls.WebControl w = c as System.Web.UI.WebControls.WebControl;
			if (w == null || !w.Enabled)
				return null;
			if (c is EditBox)
				return ((EditBox)c).Text;
			if (c is DropDownBox)
				return ((DropDownBox)c).SelectedValue;
			if (c is Welririx.UI.Web.Controls.CheckBox)
				return ((Welririx.UI.Web.Controls.CheckBox)c).Checked ? "true" : "false";
			if (c is Tree)
				return ((Tree)c).SelectionState.ActionNodeId + "\n" + ((Tree)c).SelectionState.SelectedNodeId;
			if (c is Grid)
				return Convert.ToString(((Grid)c).State.SelectedKey);
			return null;
		}

		/// <summary>A tree event: the node is the action (and selected) node.</summary>
		public Result TreeEvent(TestView view, string rule, string nodeId)
		{
			Set(view, "Tree1", nodeId + "\n" + nodeId);
			return Raise(view, rule, "Tree1");
		}

		/// <summary>A grid row action as the grid raises it (delete: the key is also a deleted key).</summary>
		public Result GridEvent(TestView view, string grid, string rule, object key, bool delete = false)
		{
			Set(view, grid, key + (delete ? "\n" + key : ""));
			return Raise(view, rule, view.FindControlDeep(grid).UniqueID, "<PARAM name='key' val='" + key + "'/>");
		}

		/// <summary>A child view has closed: its opener raises the parent's delegate with the return values.</summary>
		public Result ReturnToParent(Welririx.UI.Web.Controls.Page child, TestView parent)
		{
			foreach (string script in child.Scripts)
			{
				Match close = CloseScript.Match(script);
				if (close.Success)
					return Raise(parent, close.Groups[3].Value, null, "<RETURN key='" + close.Groups[4].Value + "'/>", close.Groups[1].Value);
			}
			throw new InvalidOperationException("The view did not close.");
		}

		/// <summary>The texts of the message boxes of the view's last request.</summary>
		public static List<string> Messages(Welririx.UI.Web.Controls.Page view)
		{
			List<string> messages = new List<string>();
			foreach (string script in view.Scripts)
				foreach (Match m in MessageScript.Matches(script))
					messages.Add(Regex.Unescape(m.Groups[1].Value));
			return messages;
		}

		private static void Assert(Result r)
		{
			if (!r.IsSuccess)
				throw new InvalidOperationException(r.Message);
		}

		/// <summary>
		/// A request to a page of Core/Attachments that keeps the body of its response; with a file, the
		/// POST of that file (multipart/form-data) as the upload frame's drop area sends it.
		/// </summary>
		private class PageRequest : SimpleWorkerRequest
		{
			private const string Boundary = "----wxBoundary";
			private readonly byte[] _body;
			public readonly MemoryStream Body = new MemoryStream();

			public PageRequest(string page, string query, string fileName, byte[] content)
				: base("/", ServerApplication.SiteRoot, "Core/Attachments/" + page, query, new StringWriter())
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

			public override void SendResponseFromMemory(byte[] data, int length)
			{
				Body.Write(data, 0, length);
			}
		}
	}

	/// <summary>
	/// The upload frame (SubmitFrame) with its controls as its markup makes them. Mono's Page takes
	/// its request, and the form's OK reaches createEntries, only when ASP.NET runs the real page:
	/// those two are reached by reflection.
	/// </summary>
	public class TestSubmitFrame : SubmitFrame
	{
		public TestSubmitFrame(HttpRequest request)
		{
			typeof(System.Web.UI.Page).GetField("_request", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(this, request);
			foreach (FieldInfo field in typeof(SubmitFrame).GetFields(BindingFlags.NonPublic | BindingFlags.Instance))
				if (typeof(Control).IsAssignableFrom(field.FieldType))
					field.SetValue(this, Activator.CreateInstance(field.FieldType));
		}

		/// <summary>
		/// OK of the dialog: the frame's form sends the file (null: none chosen) with the dialog's
		/// values; gives the refusal's text (the frame's message) or null.
		/// </summary>
		public string Submit(TestView dialog, string file, byte[] content, string attachmentName = "", string catalogId = null)
		{
			ApID.Text = dialog.AppletId;
			// The form's file box holds the file that the frame's request posts, if it posts one.
			Controls.Add(XferFile);
			((System.Web.UI.IPostBackDataHandler)XferFile).LoadPostData("file", null);
			ebAttachmentName.Text = attachmentName;
			Description.Text = "described";
			Func<string, bool> upload = path =>
			{
				Directory.CreateDirectory(Path.GetDirectoryName(path));
				File.WriteAllBytes(path, content);
				return true;
			};
			try
			{
				typeof(SubmitFrame).GetMethod("createEntries", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(this,
					new object[] { null, null, file ?? "", catalogId ?? (string)dialog.GetControlValue("CatalogID"), dialog.AppletId, upload, false });
				return WebTestHost.Messages(this).FirstOrDefault();
			}
			catch (TargetInvocationException ex)
			{
				return ex.InnerException.Message;
			}
			finally
			{
				EndRequest();
			}
		}

		/// <summary>OK of the dialog as the form posts it: the click of Submit1 with the file of the frame's request.</summary>
		public void Click(TestView dialog)
		{
			ApID.Text = dialog.AppletId;
			CatalogID.Text = (string)dialog.GetControlValue("CatalogID");
			Controls.Add(XferFile);
			((System.Web.UI.IPostBackDataHandler)XferFile).LoadPostData("file", null);
			typeof(SubmitFrame).GetMethod("Submit1_ServerClick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(this, new object[] { null, EventArgs.Empty });
			EndRequest();
		}

		/// <summary>What the frame writes after the page (its AddCommand scripts).</summary>
		public string Written()
		{
			StringWriter text = new StringWriter();
			Render(new System.Web.UI.HtmlTextWriter(text));
			return text.ToString();
		}
	}

	/// <summary>
	/// A catalog of one test, with its folder and a record key named after it. Dispose removes its
	/// rows and those of catalogs whose ID starts with its ID, their links, the rights and
	/// preferences naming it, and its folder.
	/// </summary>
	public class TestCatalog : IDisposable
	{
		public readonly AttachmentsCatalog Catalog = new AttachmentsCatalog();
		public readonly string Folder;
		public readonly string Record;

		public TestCatalog(string prefix, string description = "", bool uniqueFileNames = false, string provider = "Fileserver Provider")
		{
			Catalog.CatalogID = prefix + Guid.NewGuid().ToString("N").Substring(0, 10);
			Catalog.URIPath = Catalog.ThumbnailPath = "Attachments/" + Catalog.CatalogID;
			Catalog.Provider = provider;
			Catalog.Description = description;
			Catalog.IsEnsureUniqueFileName = uniqueFileNames;
			Xunit.Assert.True(Catalog.AddCatalog(Catalog, null, null).IsSuccess);
			Folder = Welririx.Core.Web.HttpUtility.MapPath("/" + Catalog.URIPath);
			Directory.CreateDirectory(Folder);
			Record = "REC-" + Catalog.CatalogID;
		}

		public string ID
		{
			get { return Catalog.CatalogID; }
		}

		public int Key
		{
			get { return Catalog.AttachmentsCatalogKey; }
		}

		public string CatalogNode
		{
			get { return ID + "_" + Key + "_CAT"; }
		}

		public string AttachmentsNode
		{
			get { return Key + "_ATTCHMT"; }
		}

		/// <summary>A file of the catalog with its thumbnail and its attachment row; gives the attachment key.</summary>
		public int AddFile(string file, string name, string description = "")
		{
			File.WriteAllText(Path.Combine(Folder, file), "x");
			File.WriteAllText(Path.Combine(Folder, file + ".thumb.png"), "x");
			return Convert.ToInt32(WebTestHost.Sql("INSERT INTO core_attachments.attchmt (attchmtcatkey, attchmtid, attchmtname, attchmtdesc, thumbfile) VALUES (@p0, @p1, @p2, @p3, @p4) RETURNING attchmtkey",
				Key, file, name, description, file + ".thumb.png"));
		}

		/// <summary>The links of the record.</summary>
		public long LinkCount()
		{
			return (long)WebTestHost.Sql("SELECT COUNT(*) FROM core_attachments.attchlnk WHERE reckey = @p0", Record);
		}

		/// <summary>Expands the root and the catalog in the view's tree and clicks its attachments node.</summary>
		public TestView OpenAttachments(WebTestHost host, TestView view)
		{
			host.TreeEvent(view, "LoadChildrenRule", "Root");
			host.TreeEvent(view, "LoadChildrenRule", CatalogNode);
			host.TreeEvent(view, "OnClickNodeRule", AttachmentsNode);
			return view;
		}

		public void Dispose()
		{
			string catalogs = "SELECT catkey FROM core_attachments.attchcat WHERE catid LIKE @p0";
			WebTestHost.Sql("DELETE FROM core_attachments.attchlnk WHERE reckey = @p1 OR attchmtkey IN (SELECT attchmtkey FROM core_attachments.attchmt WHERE attchmtcatkey IN (" + catalogs + "))", ID + "%", Record);
			WebTestHost.Sql("DELETE FROM core_attachments.attchmt WHERE attchmtcatkey IN (" + catalogs + ")", ID + "%");
			WebTestHost.Sql("DELETE FROM core_attachments.attchcat WHERE catid LIKE @p0", ID + "%");
			WebTestHost.Sql("DELETE FROM core.userright WHERE resourcepath LIKE @p0", "%/" + ID + "/%");
			WebTestHost.Sql("DELETE FROM core.userpref WHERE prefvalue LIKE @p0", "%" + ID);
			if (Directory.Exists(Folder))
				Directory.Delete(Folder, true);
		}
	}
}
