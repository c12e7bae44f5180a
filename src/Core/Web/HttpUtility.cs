using System.IO;
using System.Web;
using System.Web.Hosting;

namespace Welririx.Core.Web
{
	/// <summary>
	/// URL and path helpers of the web site. Outside ASP.NET (tests) virtual paths map to the site
	/// root that ServerApplication finds.
	/// </summary>
	public static class HttpUtility
	{
		/// <summary>Joins two URL parts with exactly one slash between them.</summary>
		public static string UrlCombine(string left, string right)
		{
			if (string.IsNullOrEmpty(left))
				return right;
			if (string.IsNullOrEmpty(right))
				return left;
			return left.TrimEnd('/') + "/" + right.TrimStart('/');
		}

		/// <summary>The physical path of a site-relative virtual path such as "/Attachments/x.png".</summary>
		public static string MapPath(string virtualPath)
		{
			if (HostingEnvironment.IsHosted)
				return HostingEnvironment.MapPath(virtualPath);
			string relative = virtualPath.TrimStart('~', '/').Replace('/', Path.DirectorySeparatorChar);
			return Path.Combine(ServerApplication.SiteRoot, relative);
		}

		/// <summary>The site-relative URL with the application's virtual path in front.</summary>
		public static string PrependApplicationPathToUrl(string url)
		{
			string appPath = HostingEnvironment.IsHosted ? HttpRuntime.AppDomainAppVirtualPath : "/";
			return UrlCombine(appPath, url);
		}
	}
}
