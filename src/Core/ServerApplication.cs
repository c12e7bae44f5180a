using System;
using System.Configuration;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Web;
using System.Web.Hosting;
using System.Xml;
using Welririx.Core.Business;
using Welririx.Core.ConfigurationNew;
using Welririx.Core.ConfigurationNew.Derived.DocumentProviders;
using Welririx.Core.Security;
using Welririx.Core.SysConfig;

namespace Welririx.Core
{
	/// <summary>
	/// The application's services: strings, settings, the document provider list, the log,
	/// component creation and event handler calls. Outside ASP.NET (tests) the site root is the
	/// folder named by WELRIRIX_SITE_ROOT, else the first folder up from the program (or its "src"
	/// subfolder) that holds web.config and App_Data.
	/// </summary>
	public static class ServerApplication
	{
		/// <summary>Session key under which the start page stores the signed-in IUserInfo.</summary>
		public const string CurrentUserSessionKey = "Welririx.CurrentUser";

		private static readonly object _logLock = new object();
		private static readonly SysConfigManager _sysConfig = new SysConfigManager();
		private static readonly ConfigContext _configContext = new ConfigContext();
		private static LocalStrings _strings;
		private static string _siteRoot;
		private static XmlDocument _webConfig;

		public static LocalStrings Strings
		{
			get
			{
				if (_strings == null)
					_strings = new LocalStrings(AppDataPath("strings.xml"));
				return _strings;
			}
		}

		public static SysConfigManager SysConfig
		{
			get { return _sysConfig; }
		}

		public static ConfigContext ConfigContext
		{
			get { return _configContext; }
		}

		/// <summary>The provider list as saved now (read from App_Data/DocumentProviders.xml).</summary>
		public static DocumentProvidersConfig DocumentProviders
		{
			get { return new DocumentProvidersConfig(AppDataPath("DocumentProviders.xml")); }
		}

		/// <summary>The user of the current session, or null.</summary>
		public static IUserInfo CurrentUser
		{
			get
			{
				HttpContext context = HttpContext.Current;
				if (context == null || context.Session == null)
					return null;
				return context.Session[CurrentUserSessionKey] as IUserInfo;
			}
		}

		/// <summary>The connection string named "Welririx".</summary>
		public static string ConnectionString
		{
			get
			{
				if (HostingEnvironment.IsHosted)
					return ConfigurationManager.ConnectionStrings["Welririx"].ConnectionString;
				XmlElement entry = (XmlElement)WebConfig.SelectSingleNode("/configuration/connectionStrings/add[@name='Welririx']");
				return entry == null ? null : entry.GetAttribute("connectionString");
			}
		}

		/// <summary>The appSettings value of the key, or null.</summary>
		public static string GetSetting(string key)
		{
			if (HostingEnvironment.IsHosted)
				return ConfigurationManager.AppSettings[key];
			foreach (XmlElement entry in WebConfig.SelectNodes("/configuration/appSettings/add"))
				if (entry.GetAttribute("key") == key)
					return entry.GetAttribute("value");
			return null;
		}

		/// <summary>The physical folder of the web site.</summary>
		public static string SiteRoot
		{
			get
			{
				if (_siteRoot == null)
					_siteRoot = FindSiteRoot();
				return _siteRoot;
			}
		}

		/// <summary>The physical path of a file in App_Data.</summary>
		public static string AppDataPath(string fileName)
		{
			return Path.Combine(Path.Combine(SiteRoot, "App_Data"), fileName);
		}

		private static string FindSiteRoot()
		{
			if (HostingEnvironment.IsHosted)
				return HostingEnvironment.ApplicationPhysicalPath;
			string root = Environment.GetEnvironmentVariable("WELRIRIX_SITE_ROOT");
			if (!string.IsNullOrEmpty(root))
				return root;
			for (DirectoryInfo dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory); dir != null; dir = dir.Parent)
			{
				foreach (string candidate in new string[] { dir.FullName, Path.Combine(dir.FullName, "src") })
					if (File.Exists(Path.Combine(candidate, "web.config")) && Directory.Exists(Path.Combine(candidate, "App_Data")))
						return candidate;
			}
			throw new DirectoryNotFoundException("Site root (web.config and App_Data) not found; set WELRIRIX_SITE_ROOT.");
		}

		private static XmlDocument WebConfig
		{
			get
			{
				if (_webConfig == null)
				{
					XmlDocument doc = new XmlDocument();
					doc.Load(Path.Combine(SiteRoot, "web.config"));
					_webConfig = doc;
				}
				return _webConfig;
			}
		}

		/// <summary>Appends one line (time, severity, source, code, message) to App_Data/log/welririx.log.</summary>
		public static void LogEntry(string source, ResultSeverity severity, int code, string message)
		{
			string line = string.Join("\t", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture),
				severity.ToString(), source, code.ToString(CultureInfo.InvariantCulture),
				(message ?? "").Replace("\r", " ").Replace("\n", " "));
			string fileName = AppDataPath(Path.Combine("log", "welririx.log"));
			lock (_logLock)
			{
				Directory.CreateDirectory(Path.GetDirectoryName(fileName));
				File.AppendAllText(fileName, line + Environment.NewLine);
			}
		}

		public static void LogEntry(string source, Result result)
		{
			string message = result.Exception == null ? result.Description : result.Exception.ToString();
			LogEntry(source, result.Severity, (int)result.Code, message);
		}

		/// <summary>Creates the component whose full class name is the moniker, for the user; null when no such class exists.</summary>
		public static object NewComponent(string moniker, IUserInfo user)
		{
			Type type = FindType(moniker);
			if (type == null)
			{
				LogEntry("ServerApplication.NewComponent", ResultSeverity.Error, 0, "No class " + moniker);
				return null;
			}
			return CreateComponent(type, user);
		}

		public static object NewComponent(string moniker, object context, IUserInfo user)
		{
			return NewComponent(moniker, user);
		}

		/// <summary>Creates T, or for an interface ISomething the class Something of this assembly that implements it.</summary>
		public static T NewComponent<T>()
		{
			Type type = typeof(T);
			if (type.IsInterface)
			{
				string name = type.Name.Substring(1);
				type = Array.Find(typeof(ServerApplication).Assembly.GetTypes(),
					t => t.Name == name && !t.IsAbstract && typeof(T).IsAssignableFrom(t));
			}
			return (T)CreateComponent(type, CurrentUser);
		}

		private static object CreateComponent(Type type, IUserInfo user)
		{
			object component = Activator.CreateInstance(type);
			Component business = component as Component;
			if (business != null)
				business.UserInfo = user;
			return component;
		}

		private static Type FindType(string fullName)
		{
			Type type = typeof(ServerApplication).Assembly.GetType(fullName);
			Assembly[] assemblies = AppDomain.CurrentDomain.GetAssemblies();
			for (int i = 0; type == null && i < assemblies.Length; i++)
				type = assemblies[i].GetType(fullName);
			return type;
		}

		/// <summary>
		/// Calls the .NET method that the event handler row of the key names ("Full.Type.Method"):
		/// a static method, or an instance method on instance. A returned Result is passed back,
		/// any other returned object becomes the new instance.
		/// </summary>
		public static Result InvokeSpecificEvent(int eventHandlerKey, IUserInfo user, ref object instance, object[] args)
		{
			EventHandler handler = new EventHandler();
			handler.HandlerKey = eventHandlerKey;
			Result result = handler.LoadByKey();
			if (!result.IsSuccess || result.IsNoDataFound)
				return result + new Result(0, ResultSeverity.Error, "Event handler " + eventHandlerKey + " not found.");
			string methodName = handler.MethodName;
			int dot = methodName.LastIndexOf('.');
			Type type = dot > 0 ? FindType(methodName.Substring(0, dot)) : null;
			MethodInfo method = type == null ? null : Array.Find(type.GetMethods(BindingFlags.Public | BindingFlags.Static | BindingFlags.Instance),
				m => m.Name == methodName.Substring(dot + 1) && m.GetParameters().Length == args.Length);
			if (method == null || (!method.IsStatic && !type.IsInstanceOfType(instance)))
				return new Result(0, ResultSeverity.Error, "Event handler method " + methodName + " not found.");
			object returned;
			try
			{
				returned = method.Invoke(method.IsStatic ? null : instance, args);
			}
			catch (TargetInvocationException ex)
			{
				return new Result(0, ResultSeverity.Error, ex.InnerException);
			}
			if (returned is Result)
				return (Result)returned;
			if (returned != null)
				instance = returned;
			return Result.Success;
		}
	}
}
