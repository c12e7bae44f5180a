using System;
using System.Collections;
using System.Data;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Web;
using System.Web.SessionState;
using Control = System.Web.UI.Control;
using UserControl = System.Web.UI.UserControl;
using Welririx.Core;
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

		private static readonly Regex OpenScript = new Regex("(?:wxSetView|openModalChild|openChild)\\(\"([^\"]*)\"(?:, \"[^\"]*\", \"([^\"]*)\")?");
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

		private void BeginRequest()
		{
			HttpContext context = new HttpContext(new HttpRequest("", "http://localhost/Default.aspx", ""), new HttpResponse(new StringWriter()));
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
			view.ApplyPostedValues();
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
		public Result ReturnToParent(TestView child, TestView parent)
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
		public static List<string> Messages(TestView view)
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
	}
}
