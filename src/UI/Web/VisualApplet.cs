using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Web;
using System.Web.SessionState;
using Welririx.Core;
using Welririx.Core.Business;
using Welririx.Core.Security;
using Welririx.Core.Web;
using Welririx.UI.Web.Controls;
using Welririx.UI.Web.Events;

namespace Welririx.UI.Web
{
	/// <summary>
	/// A screen controller. An instance is created by moniker (its full class name) with a new
	/// instance id; its state values, component list and parent delegate live in the session under
	/// keys "Applet.&lt;id&gt;.&lt;name&gt;" (state values) and "Applet.&lt;id&gt;:&lt;name&gt;" (framework).
	/// The object itself is created afresh for every request and restored from that state.
	/// </summary>
	public class VisualApplet
	{
		private const string RequestListKey = "Welririx.Applets";
		private const string ReturnKeyPrefix = "AppletReturn.";
		private static readonly Regex ParamPattern = new Regex("<PARAM\\s+name='([^']*)'\\s+val='([^']*)'\\s*/>", RegexOptions.IgnoreCase);
		private static readonly Regex ReturnPattern = new Regex("<RETURN\\s+key='([^']*)'\\s*/>", RegexOptions.IgnoreCase);

		private string _instanceId;
		private string _moniker;
		private Controls.Page _page;
		private bool _closed;

		#region Instances

		/// <summary>Starts the applet named by the moniker from the page of this request (a top applet: no parent).</summary>
		public static Result StartApplet(string moniker, Controls.Page page)
		{
			VisualApplet applet;
			return Start(moniker, page, null, new object[0], out applet);
		}

		internal static Result Start(string moniker, Controls.Page page, ParentDelegateInfo parent, object[] args, out VisualApplet applet)
		{
			applet = Create(moniker);
			if (applet == null)
				return new Result(0, ResultSeverity.Error, "No applet class " + moniker);
			applet.Attach(Guid.NewGuid().ToString("N"), moniker, page);
			applet.CleanUpStateSettings();
			Session[SysKey(applet._instanceId, "Moniker")] = moniker;
			if (parent != null)
				Session[SysKey(applet._instanceId, "Parent")] = parent;
			applet.CompList = new ComponentList(applet.CurrentUser);
			applet.Register();
			Result r = applet.SetDefaultValues();
			r += applet.CallInitView(args);
			return r;
		}

		/// <summary>The applet object of an existing instance for this request, or null when the session holds no such instance.</summary>
		internal static VisualApplet Restore(string instanceId, Controls.Page page)
		{
			if (string.IsNullOrEmpty(instanceId) || HttpContext.Current == null || Session == null)
				return null;
			VisualApplet applet = HttpContext.Current.Items["Welririx.Applet." + instanceId] as VisualApplet;
			if (applet != null)
			{
				if (page != null)
					applet._page = page;
				return applet;
			}
			string moniker = Session[SysKey(instanceId, "Moniker")] as string;
			applet = moniker == null ? null : Create(moniker);
			if (applet == null)
				return null;
			applet.Attach(instanceId, moniker, page);
			applet.Register();
			applet.RetrieveStateSettings();
			return applet;
		}

		/// <summary>Calls SaveStateSettings on every applet of this request that is still open.</summary>
		internal static void SaveRequestApplets()
		{
			List<VisualApplet> applets = HttpContext.Current == null ? null : HttpContext.Current.Items[RequestListKey] as List<VisualApplet>;
			if (applets == null)
				return;
			foreach (VisualApplet applet in applets.ToArray())
				if (!applet._closed)
					applet.SaveStateSettings();
		}

		private static VisualApplet Create(string moniker)
		{
			Type type = typeof(VisualApplet).Assembly.GetType(moniker);
			Assembly[] assemblies = AppDomain.CurrentDomain.GetAssemblies();
			for (int i = 0; type == null && i < assemblies.Length; i++)
				type = assemblies[i].GetType(moniker);
			if (type == null || !typeof(VisualApplet).IsAssignableFrom(type))
				return null;
			return (VisualApplet)Activator.CreateInstance(type);
		}

		private void Attach(string instanceId, string moniker, Controls.Page page)
		{
			_instanceId = instanceId;
			_moniker = moniker;
			_page = page;
		}

		private void Register()
		{
			HttpContext.Current.Items["Welririx.Applet." + _instanceId] = this;
			List<VisualApplet> applets = HttpContext.Current.Items[RequestListKey] as List<VisualApplet>;
			if (applets == null)
				HttpContext.Current.Items[RequestListKey] = applets = new List<VisualApplet>();
			applets.Add(this);
		}

		private static HttpSessionState Session
		{
			get { return HttpContext.Current.Session; }
		}

		internal static string StateKey(string instanceId, string name)
		{
			return "Applet." + instanceId + "." + name;
		}

		internal static string SysKey(string instanceId, string name)
		{
			return "Applet." + instanceId + ":" + name;
		}

		private void RemoveKeys(string prefix)
		{
			List<string> keys = new List<string>();
			foreach (string key in Session.Keys)
				if (key.StartsWith(prefix, StringComparison.Ordinal))
					keys.Add(key);
			foreach (string key in keys)
				Session.Remove(key);
		}

		internal string InstanceId
		{
			get { return _instanceId; }
		}

		internal string MonikerName
		{
			get { return _moniker; }
		}

		/// <summary>The views swapped into containers: container id → { view path, control id }.</summary>
		internal Dictionary<string, string[]> SwappedViews
		{
			get
			{
				Dictionary<string, string[]> views = new Dictionary<string, string[]>();
				string prefix = SysKey(_instanceId, "Swap.");
				foreach (string key in Session.Keys)
					if (key.StartsWith(prefix, StringComparison.Ordinal))
						views[key.Substring(prefix.Length)] = ((string)Session[key]).Split('|');
				return views;
			}
		}

		#endregion

		#region Context

		public AppletContext Context
		{
			get { return new AppletContext(_moniker, _instanceId); }
		}

		public VisualContext VContext
		{
			get { return new VisualContext("", _page, this, _instanceId, _moniker, ""); }
		}

		/// <summary>The page of the current request.</summary>
		public Controls.Page Page
		{
			get { return _page; }
		}

		public IUserInfo CurrentUser
		{
			get { return ServerApplication.CurrentUser; }
		}

		public IDictionary Preferences
		{
			get { return ((Welririx.Core.Security.User)CurrentUser).Preferences; }
		}

		public ComponentList CompList
		{
			get { return (ComponentList)Session[SysKey(_instanceId, "CompList")]; }
			set { Session[SysKey(_instanceId, "CompList")] = value; }
		}

		/// <summary>The site folder of the applet's views: its namespace without "Welririx", e.g. "/Core/Attachments".</summary>
		public string PagePath
		{
			get
			{
				string ns = GetType().Namespace ?? "";
				if (ns.StartsWith("Welririx.", StringComparison.Ordinal))
					ns = ns.Substring("Welririx.".Length);
				return Welririx.Core.Web.HttpUtility.PrependApplicationPathToUrl("/" + ns.Replace('.', '/'));
			}
		}

		public ParentDelegateInfo ParentDelegate
		{
			get { return (ParentDelegateInfo)Session[SysKey(_instanceId, "Parent")]; }
		}

		public object NewComponent(string moniker)
		{
			return ServerApplication.NewComponent(moniker, CurrentUser);
		}

		public object NewComponent(string moniker, IUserInfo user)
		{
			return ServerApplication.NewComponent(moniker, user);
		}

		public T NewComponent<T>()
		{
			return ServerApplication.NewComponent<T>();
		}

		#endregion

		#region State

		public void SaveStateValue(string key, object value)
		{
			Session[StateKey(_instanceId, key)] = value;
		}

		public object GetStateValue(string key)
		{
			return Session[StateKey(_instanceId, key)];
		}

		public T GetStateValue<T>(string key)
		{
			object value = GetStateValue(key);
			return value is T ? (T)value : default(T);
		}

		public void ClearStateValue(string key)
		{
			Session.Remove(StateKey(_instanceId, key));
		}

		internal object GetSysValue(string name)
		{
			return Session[SysKey(_instanceId, name)];
		}

		internal void SetSysValue(string name, object value)
		{
			Session[SysKey(_instanceId, name)] = value;
		}

		#endregion

		#region Overridables

		/// <summary>Fills the view's controls; called on the view's first load and after SwapView.</summary>
		protected virtual Result InitialLoad()
		{
			return Result.Success;
		}

		/// <summary>Removes the applet's state values; runs when the applet starts and when it closes.</summary>
		protected virtual void CleanUpStateSettings()
		{
			RemoveKeys(StateKey(_instanceId, ""));
		}

		protected virtual Result SetDefaultValues()
		{
			return Result.Success;
		}

		/// <summary>Runs at the end of every request of the applet.</summary>
		protected virtual void SaveStateSettings()
		{
		}

		/// <summary>Runs at the start of every request of an existing applet instance.</summary>
		protected virtual Result RetrieveStateSettings()
		{
			return Result.Success;
		}

		public virtual Result InitView()
		{
			return Result.Success;
		}

		/// <summary>Closes the applet and calls the parent's delegate without values.</summary>
		public virtual Result DefaultCloseRule()
		{
			return Close(new object[0]);
		}

		internal Result RunInitialLoad()
		{
			return InitialLoad();
		}

		/// <summary>The initial load of a view swapped into a container.</summary>
		internal virtual Result LoadView(string containerId)
		{
			return InitialLoad();
		}

		#endregion

		#region Controls

		public object GetControlValue(string name)
		{
			return _page == null ? null : _page.GetControlValue(name);
		}

		public T GetControlValue<T>(string name)
		{
			return ConvertTo<T>(GetControlValue(name));
		}

		public object GetControlValueContaining(string partialName)
		{
			return _page == null ? null : _page.GetControlValueContaining(partialName);
		}

		public Result SetControlValue(string name, object value)
		{
			return _page == null ? new Result(0, ResultSeverity.Recoverable, "No page") : _page.SetControlValue(name, value);
		}

		public string GetDecoratedName(string name)
		{
			return _page == null ? name : _page.GetDecoratedName(name);
		}

		public System.Web.UI.Control FindControl(string id)
		{
			return _page == null ? null : _page.FindControlDeep(id);
		}

		public T FindControl<T>(string id) where T : System.Web.UI.Control
		{
			return FindControl(id) as T;
		}

		/// <summary>Checks the required edit boxes of the page; an empty one gets a "Required" message.</summary>
		protected bool ValidatePageControls()
		{
			bool valid = true;
			if (_page == null)
				return valid;
			foreach (EditBox box in _page.FindAll<EditBox>())
			{
				box.ValidationMessage = null;
				if (box.Required && box.Visible && box.Enabled && box.Text.Trim().Length == 0)
				{
					box.ValidationMessage = "Required";
					valid = false;
				}
			}
			return valid;
		}

		#endregion

		#region Windows and views

		public Result OpenMessageBox(string message)
		{
			return AddCommand(new CmdShowMessageBox(message));
		}

		public Result OpenMessageBox(string message, CmdShowMessageBox.MessageBoxType type, EventDelegate callback, CmdShowMessageBox.MessageBoxButton defaultButton)
		{
			ParentDelegateInfo target = DelegateInfo(callback);
			return AddCommand(new CmdShowMessageBox(message, type, target.AppletID, target.Moniker, target.Method, defaultButton));
		}

		public void OpenErrorBox(Exception e)
		{
			ServerApplication.LogEntry(GetType().FullName, new Result(-1, ResultSeverity.Error, e));
			AddCommand(new CmdShowMessageBox(e.Message));
		}

		/// <summary>Opens the view in a new browser window; the client adds the instance id to the URL.</summary>
		public Result OpenWindow(string url, int width, int height)
		{
			return AddCommand(new CmdRenderScript(string.Format("openChild({0}, {1}, {2}, {3}, {4});",
				JSUtils.Quote(url), JSUtils.Quote(_moniker), JSUtils.Quote(_instanceId), width, height)));
		}

		internal Result OpenModal(string url, int width, int height, string title)
		{
			return AddCommand(new CmdRenderScript(string.Format("openModalChild({0}, {1}, {2}, null, {3}, {4}, {5}, null);",
				JSUtils.Quote(url), JSUtils.Quote(_moniker), JSUtils.Quote(_instanceId), width, height, JSUtils.Quote(title))));
		}

		/// <summary>Shows the view in the current window.</summary>
		internal Result ShowViewPage(string url)
		{
			return AddCommand(new CmdRenderScript("wxSetView(" + JSUtils.Quote(ViewUrl(url, _instanceId)) + ");"));
		}

		internal static string ViewUrl(string url, string instanceId)
		{
			return url + (url.IndexOf('?') < 0 ? "?" : "&") + Controls.Page.AppletIdKey + "=" + instanceId;
		}

		/// <summary>
		/// Loads the user control into the container of the current page now and runs the view's
		/// initial load; the path is kept so later requests load the same control early.
		/// </summary>
		public Result SwapView(string containerId, string viewPath)
		{
			UserControlContainer container = FindControl(containerId) as UserControlContainer;
			if (container == null)
				return new Result(0, ResultSeverity.Error, "No view container " + containerId + " on the page");
			container.ShowView(_page.LoadViewControl(viewPath), RecordView(containerId, viewPath));
			return LoadView(containerId);
		}

		/// <summary>Keeps the view of the container for later requests; gives the id of the view's control.</summary>
		internal string RecordView(string containerId, string viewPath)
		{
			int count = (GetSysValue("SwapCount") as int? ?? 0) + 1;
			SetSysValue("SwapCount", count);
			string controlId = "v" + count.ToString(CultureInfo.InvariantCulture);
			SetSysValue("Swap." + containerId, viewPath + "|" + controlId);
			return controlId;
		}

		/// <summary>Starts a child applet; its InitView gets the modal flag followed by the arguments.</summary>
		public Result CallChildApplet(string moniker, EventDelegate callback, bool modal, params object[] args)
		{
			object[] all = new object[(args == null ? 0 : args.Length) + 1];
			all[0] = modal;
			if (args != null)
				args.CopyTo(all, 1);
			return CallChildApplet(moniker, callback, all);
		}

		/// <summary>Starts a child applet with this applet's delegate and calls the InitView that fits the arguments.</summary>
		public Result CallChildApplet(string moniker, EventDelegate callback, params object[] args)
		{
			VisualApplet child;
			return Start(moniker, _page, callback == null ? null : DelegateInfo(callback), args ?? new object[0], out child);
		}

		/// <summary>
		/// Closes the applet: keeps the return values for the parent, cleans up its state and lets
		/// its window post the parent's delegate to the opener and close.
		/// </summary>
		internal Result Close(object[] returnValues)
		{
			ParentDelegateInfo parent = ParentDelegate;
			string returnKey = ReturnKeyPrefix + _instanceId;
			Session[returnKey] = returnValues ?? new object[0];
			CleanUpStateSettings();
			RemoveKeys(SysKey(_instanceId, ""));
			_closed = true;
			return AddCommand(new CmdRenderScript(string.Format("wxCloseView({0}, {1}, {2}, {3});",
				JSUtils.Quote(parent == null ? null : parent.AppletID), JSUtils.Quote(parent == null ? null : parent.Moniker),
				JSUtils.Quote(parent == null ? null : parent.Method), JSUtils.Quote(returnKey))));
		}

		private ParentDelegateInfo DelegateInfo(EventDelegate callback)
		{
			VisualApplet target = callback.Target as VisualApplet ?? this;
			return new ParentDelegateInfo(target._instanceId, target._moniker, callback.Method.Name);
		}

		private Result AddCommand(Command command)
		{
			if (_page == null)
				return new Result(0, ResultSeverity.Recoverable, "No page");
			return _page.AddCommand(command);
		}

		#endregion

		#region Rules

		/// <summary>Calls the applet's rule from another page (e.g. the upload frame) with the given values.</summary>
		public static Result CallEventProc(string appletId, string moniker, string method, object arg4, object arg5, System.Web.UI.Page page, object arg7, object[] parameters)
		{
			VisualApplet applet = Restore(appletId, page as Controls.Page);
			if (applet == null)
				return new Result(0, ResultSeverity.Error, "No applet instance " + appletId);
			return applet.RaiseRule(method, new List<object>(parameters ?? new object[0]), new Dictionary<string, object>());
		}

		/// <summary>The applet object of the instance named by the context, for the context's page.</summary>
		public static Result GetAppletInstance(out VisualApplet applet, VisualContext context)
		{
			applet = Restore(context.InstanceId, context.Page as Controls.Page);
			return applet == null ? new Result(0, ResultSeverity.Error, "No applet instance " + context.InstanceId) : Result.Success;
		}

		/// <summary>Whether the applet has a public rule of that name.</summary>
		internal bool HasRule(string method)
		{
			return FindRule(method, -1) != null;
		}

		/// <summary>
		/// Calls the rule with the values of the event's parameter text: PARAM elements (by name,
		/// else in order) or a RETURN element naming the return values of a closed child.
		/// </summary>
		internal Result RaiseRule(string method, string parameters)
		{
			List<object> values = new List<object>();
			Dictionary<string, object> named = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
			Match ret = ReturnPattern.Match(parameters ?? "");
			if (ret.Success)
			{
				object[] returned = Session[ret.Groups[1].Value] as object[];
				Session.Remove(ret.Groups[1].Value);
				if (returned != null)
					values.AddRange(returned);
			}
			foreach (Match m in ParamPattern.Matches(parameters ?? ""))
			{
				string text = System.Web.HttpUtility.HtmlDecode(m.Groups[2].Value);
				values.Add(text);
				named[m.Groups[1].Value] = text;
			}
			return RaiseRule(method, values, named);
		}

		private Result RaiseRule(string method, List<object> values, Dictionary<string, object> named)
		{
			MethodInfo rule = FindRule(method, values.Count);
			if (rule == null)
			{
				ServerApplication.LogEntry(GetType().FullName, ResultSeverity.Error, 0, "No rule " + method);
				return new Result(0, ResultSeverity.Error, "No rule " + method + " in " + _moniker);
			}
			return Invoke(rule, BuildArguments(rule.GetParameters(), values, named));
		}

		private MethodInfo FindRule(string method, int valueCount)
		{
			MethodInfo found = null;
			int foundScore = -1;
			foreach (MethodInfo m in GetType().GetMethods(BindingFlags.Public | BindingFlags.Instance))
			{
				if (m.Name != method || m.IsGenericMethod)
					continue;
				int score = (m.GetParameters().Length == valueCount ? 1000 : 0) + Depth(m.DeclaringType);
				if (score > foundScore)
				{
					found = m;
					foundScore = score;
				}
			}
			return found;
		}

		private static object[] BuildArguments(ParameterInfo[] parameters, List<object> values, Dictionary<string, object> named)
		{
			object[] args = new object[parameters.Length];
			for (int i = 0; i < parameters.Length; i++)
			{
				Type type = parameters[i].ParameterType;
				if (i == parameters.Length - 1 && type.IsArray && parameters[i].IsDefined(typeof(ParamArrayAttribute), false))
				{
					Array rest = Array.CreateInstance(type.GetElementType(), Math.Max(0, values.Count - i));
					for (int j = i; j < values.Count; j++)
						rest.SetValue(ConvertValue(values[j], type.GetElementType()), j - i);
					args[i] = rest;
				}
				else if (named.ContainsKey(parameters[i].Name))
					args[i] = ConvertValue(named[parameters[i].Name], type);
				else
					args[i] = ConvertValue(i < values.Count ? values[i] : null, type);
			}
			return args;
		}

		private Result Invoke(MethodInfo method, object[] args)
		{
			try
			{
				object returned = method.Invoke(this, args);
				return returned as Result ?? Result.Success;
			}
			catch (TargetInvocationException ex)
			{
				Exception inner = ex.InnerException ?? ex;
				if (inner is System.Threading.ThreadAbortException)
					throw;
				OpenErrorBox(inner);
				return new Result(-1, ResultSeverity.Error, inner);
			}
		}

		private Result CallInitView(object[] args)
		{
			MethodInfo best = null;
			object[] bestArgs = null;
			bool bestDirect = false;
			foreach (MethodInfo m in GetType().GetMethods(BindingFlags.Public | BindingFlags.Instance))
			{
				if (m.Name != "InitView")
					continue;
				ParameterInfo[] ps = m.GetParameters();
				object[] callArgs = null;
				bool direct = ps.Length == args.Length;
				for (int i = 0; direct && i < ps.Length; i++)
					direct = args[i] == null ? !ps[i].ParameterType.IsValueType : ps[i].ParameterType.IsInstanceOfType(args[i]);
				if (direct)
					callArgs = args;
				else if (ps.Length == 1 && ps[0].ParameterType == typeof(object[]))
					callArgs = new object[] { args };
				if (callArgs == null)
					continue;
				if (best == null || Depth(m.DeclaringType) > Depth(best.DeclaringType)
					|| (Depth(m.DeclaringType) == Depth(best.DeclaringType) && direct && !bestDirect))
				{
					best = m;
					bestArgs = callArgs;
					bestDirect = direct;
				}
			}
			if (best == null)
				return new Result(0, ResultSeverity.Error, "No InitView of " + _moniker + " takes " + args.Length + " arguments");
			return Invoke(best, bestArgs);
		}

		private static int Depth(Type type)
		{
			int depth = 0;
			for (Type t = type; t != null; t = t.BaseType)
				depth++;
			return depth;
		}

		/// <summary>Converts a posted string (or any value) to the type: numbers to int where the target is object.</summary>
		internal static object ConvertValue(object value, Type type)
		{
			if (value == null || value is DBNull)
				return type.IsValueType ? Activator.CreateInstance(type) : null;
			string text = value as string;
			if (text != null && type == typeof(object))
			{
				int number;
				return int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out number) ? (object)number : text;
			}
			if (type.IsInstanceOfType(value))
				return value;
			if (type == typeof(string))
				return Convert.ToString(value, CultureInfo.InvariantCulture);
			if (type == typeof(bool) && text != null)
				return text == "1" || text.Equals("true", StringComparison.OrdinalIgnoreCase) || text.Equals("on", StringComparison.OrdinalIgnoreCase);
			if (type.IsEnum)
				return text != null ? Enum.Parse(type, text, true) : Enum.ToObject(type, value);
			Type underlying = Nullable.GetUnderlyingType(type);
			if (underlying != null)
				type = underlying;
			if (text != null && text.Length == 0)
				return type.IsValueType ? Activator.CreateInstance(type) : null;
			return Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
		}

		internal static T ConvertTo<T>(object value)
		{
			object converted = ConvertValue(value, typeof(T));
			return converted == null ? default(T) : (T)converted;
		}

		#endregion
	}
}
