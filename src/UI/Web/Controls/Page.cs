using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Web;
using System.Web.UI;
using Welririx.Core;
using Welririx.Core.Web;

namespace Welririx.UI.Web.Controls
{
	/// <summary>
	/// A view page. Its URL names its applet instance (?AppletId=...). On the first load the page
	/// calls the applet's InitialLoad; a postback carries the client's events (hidden field
	/// __WXEVENTS, filled by addEvent/eventAdded): the page writes the posted values of bound
	/// controls into their components and calls each event's rule. Commands change the page's
	/// controls or add scripts that run when the page has loaded.
	/// </summary>
	public class Page : System.Web.UI.Page
	{
		public const string AppletIdKey = "AppletId";
		public const string EventsField = "__WXEVENTS";
		private const char EventSeparator = '\u001e';
		private const char FieldSeparator = '\u001f';

		private readonly List<string> _scripts = new List<string>();
		private NameValueCollection _posted;
		private bool _boundWritten;

		public string HeaderTitle { get; set; }
		public int WindowHeight { get; set; }
		public int WindowWidth { get; set; }

		/// <summary>The applet whose view this page is, or null.</summary>
		public VisualApplet Applet { get; private set; }

		/// <summary>The scripts that run when the page has loaded, in the order they were added.</summary>
		public IList<string> Scripts
		{
			get { return _scripts; }
		}

		/// <summary>Whether a message box was opened in this request.</summary>
		public bool MessageShown { get; internal set; }

		/// <summary>The posted form values (the request's form unless set).</summary>
		public NameValueCollection PostedValues
		{
			get
			{
				if (_posted == null)
					_posted = HttpContext.Current != null ? HttpContext.Current.Request.Form : new NameValueCollection();
				return _posted;
			}
			set { _posted = value; }
		}

		#region Request

		protected override void OnInit(EventArgs e)
		{
			base.OnInit(e);
			string id = Request.QueryString[AppletIdKey];
			if (!string.IsNullOrEmpty(id))
				OpenApplet(id);
		}

		/// <summary>
		/// Restores the page's applet for this request and loads the views swapped into its
		/// containers (unless a container already shows that view).
		/// </summary>
		public void OpenApplet(string appletId)
		{
			_boundWritten = false;
			MessageShown = false;
			Applet = VisualApplet.Restore(appletId, this);
			if (Applet == null)
			{
				AddCommand(new CmdShowMessageBox("This view has ended (session expired or view closed). Open the start page again."));
				return;
			}
			foreach (KeyValuePair<string, string[]> view in Applet.SwappedViews)
			{
				UserControlContainer container = FindControlDeep(view.Key) as UserControlContainer;
				if (container != null && (container.View == null || container.View.ID != view.Value[1]))
					container.ShowView(LoadView(view.Value[0]), view.Value[1]);
			}
		}

		protected override void OnLoadComplete(EventArgs e)
		{
			base.OnLoadComplete(e);
			if (Applet == null)
				return;
			if (!IsPostBack)
				RunInitialLoad();
			else
				RaiseEvents(PostedValues[EventsField]);
		}

		public Result RunInitialLoad()
		{
			return Applet == null ? Result.NoDataFound : Applet.RunInitialLoad();
		}

		/// <summary>Raises the events of the posted events field (fields: applet id, moniker, method, control id, parameters).</summary>
		public Result RaiseEvents(string events)
		{
			Result r = Result.Success;
			if (string.IsNullOrEmpty(events))
				return r;
			foreach (string item in events.Split(new char[] { EventSeparator }, StringSplitOptions.RemoveEmptyEntries))
			{
				string[] f = item.Split(FieldSeparator);
				r += RaiseEvent(f[0], f.Length > 1 ? f[1] : null, f.Length > 2 ? f[2] : null,
					f.Length > 3 && f[3].Length > 0 ? f[3] : null, f.Length > 4 ? f[4] : null);
			}
			return r;
		}

		/// <summary>Writes the posted values of bound controls into their components, then calls the applet's rule.</summary>
		public Result RaiseEvent(string appletId, string moniker, string method, string controlId, string parameters)
		{
			VisualApplet applet = VisualApplet.Restore(appletId, this);
			if (applet == null)
				return new Result(0, ResultSeverity.Error, "No applet instance " + appletId);
			if (!_boundWritten)
			{
				WriteBoundValues();
				_boundWritten = true;
			}
			Result r = applet.RaiseRule(method, parameters);
			if (!r.IsSuccess && !MessageShown && r.Message.Length > 0)
				AddCommand(new CmdShowMessageBox(r.Message));
			IRuleSource source = controlId == null ? null : FindControlDeep(controlId) as IRuleSource;
			if (source != null)
				source.RuleDone(method, r);
			return r;
		}

		private void WriteBoundValues()
		{
			if (Applet == null)
				return;
			foreach (Control c in FindAll<Control>())
			{
				IBoundControl bound = c as IBoundControl;
				object component;
				string property;
				if (bound != null && bound.HasPostedValue && Binding.Resolve(Applet, bound.Bind, out component, out property))
					Binding.Write(component, property, bound.Value);
			}
		}

		/// <summary>Shows the bound components' values in their controls (before the page renders).</summary>
		public void DisplayBoundValues()
		{
			foreach (Control c in FindAll<Control>())
				if (c is IBoundControl)
					Binding.Display((IBoundControl)c);
				else if (c is Grid)
					((Grid)c).DisplayEmptySource();
		}

		protected override void OnPreRenderComplete(EventArgs e)
		{
			base.OnPreRenderComplete(e);
			DisplayBoundValues();
			if (Header != null && !string.IsNullOrEmpty(HeaderTitle))
				Title = HeaderTitle;
			if (Form == null)
				return;
			ClientScript.RegisterClientScriptInclude(typeof(Page), "welririx", ResolveUrl("~/Scripts/welririx.js"));
			ClientScript.RegisterHiddenField(EventsField, "");
			if (WindowWidth > 0 && WindowHeight > 0)
				_scripts.Insert(0, string.Format("wxResize({0}, {1});", WindowWidth, WindowHeight));
			string init = string.Format("wxInit({0}, {1}, {2});", JSUtils.Quote(Applet == null ? null : Applet.InstanceId),
				JSUtils.Quote(Applet == null ? null : Applet.MonikerName), JSUtils.Quote(ResolveUrl("~/")));
			ClientScript.RegisterStartupScript(typeof(Page), "welririx", "<script type=\"text/javascript\">" + init
				+ "\nwxReady(function() {\n" + string.Join("\n", _scripts.ToArray()) + "\n});</script>");
		}

		protected override void OnUnload(EventArgs e)
		{
			EndRequest();
			base.OnUnload(e);
		}

		/// <summary>Ends the request for the applets: each open one saves its state settings.</summary>
		public void EndRequest()
		{
			VisualApplet.SaveRequestApplets();
		}

		#endregion

		#region Commands and scripts

		public Result AddCommand(Command command)
		{
			return command.Execute(this);
		}

		/// <summary>Adds a script that runs when the page has loaded.</summary>
		public void AddScript(string script)
		{
			_scripts.Add(script);
		}

		/// <summary>Joins the parts into a site-relative URL with single slashes between them.</summary>
		public string CreateRelativeUri(params string[] parts)
		{
			string uri = "";
			foreach (string part in parts)
			{
				string p = (part ?? "").Replace('\\', '/');
				if (uri.EndsWith("/") && p.StartsWith("/"))
					p = p.TrimStart('/');
				else if (uri.Length > 0 && !uri.EndsWith("/") && p.Length > 0 && !p.StartsWith("/"))
					uri += "/";
				uri += p;
			}
			return uri;
		}

		/// <summary>Loads a view (user control); a page outside ASP.NET can build it instead.</summary>
		protected virtual Control LoadView(string path)
		{
			return LoadControl(path);
		}

		internal Control LoadViewControl(string path)
		{
			return LoadView(path);
		}

		#endregion

		#region Controls

		/// <summary>The control whose ID, UniqueID or ClientID is the name, searched through the whole page.</summary>
		public Control FindControlDeep(string name)
		{
			if (string.IsNullOrEmpty(name))
				return null;
			foreach (Control c in FindAll<Control>())
				if (c.ID == name || c.UniqueID == name || c.ClientID == name)
					return c;
			return null;
		}

		/// <summary>The controls of the type on the page, depth first.</summary>
		public List<T> FindAll<T>() where T : Control
		{
			List<T> found = new List<T>();
			Collect(this, found);
			return found;
		}

		private static void Collect<T>(Control parent, List<T> found) where T : Control
		{
			foreach (Control c in parent.Controls)
			{
				T match = c as T;
				if (match != null)
					found.Add(match);
				if (c.HasControls())
					Collect(c, found);
			}
		}

		public object GetControlValue(string name)
		{
			Control c = FindControlDeep(name);
			if (c is IValueControl)
				return ((IValueControl)c).Value;
			if (c is ITextControl)
				return ((ITextControl)c).Text;
			if (c is ICheckBoxControl)
				return ((ICheckBoxControl)c).Checked;
			return PostedValues[name];
		}

		public object GetControlValueContaining(string partialName)
		{
			foreach (Control c in FindAll<Control>())
				if (c is IValueControl && c.UniqueID.Contains(partialName))
					return ((IValueControl)c).Value;
			foreach (string key in PostedValues.AllKeys)
				if (key != null && key.Contains(partialName))
					return PostedValues[key];
			return null;
		}

		public Result SetControlValue(string name, object value)
		{
			Control c = FindControlDeep(name);
			if (c is IValueControl)
				((IValueControl)c).Value = value;
			else if (c is ITextControl)
				((ITextControl)c).Text = Binding.Text(value);
			else if (c is ICheckBoxControl)
				((ICheckBoxControl)c).Checked = Binding.ToBool(value);
			else
				return new Result(0, ResultSeverity.Recoverable, "No control " + name + " on the page");
			return Result.Success;
		}

		/// <summary>The name under which the control is posted (its UniqueID), or the name itself.</summary>
		public string GetDecoratedName(string name)
		{
			Control c = FindControlDeep(name);
			return c == null ? name : c.UniqueID;
		}

		/// <summary>The prefix of the posted names of the current view's controls.</summary>
		public string ControlDecorator
		{
			get
			{
				foreach (UserControlContainer container in FindAll<UserControlContainer>())
					if (container.View != null)
						return container.View.UniqueID + IdSeparator;
				return "";
			}
		}

		#endregion
	}
}
