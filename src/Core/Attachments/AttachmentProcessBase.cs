/*
 * Gives attachment-serving pages helpers for reading request values, for opening a stream from a
 * URI with network credentials, and for writing a raw response. The usual order is ClearResponse,
 * then one or more writes, then CloseResponse, whose Response.End stops further page processing.
 */
using System;
using System.IO;
using System.Net;
using Welririx.Core;
using Welririx.Core.ConfigurationNew.Derived.Welririx8;
using Welririx.Core.Web;
using Welririx.UI.Web.Controls;

namespace Welririx.Core.Attachments
{
	public class AttachmentProcessBase : Page
	{
		protected int GetQueryInteger( string key )
		{
			return Converter.CastToInt( GetQueryString( key ) );
		}
		protected string GetQueryString( string key )
		{
			string ret = "";
			// A missing key becomes an empty string, so GetQueryInteger and GetQueryBoolean pass
			// "" to Converter instead of null.
			if( Request[key] != null )
				ret = Request[key];				
			return ret;
		}
		protected bool GetQueryBoolean( string key )
		{
			return Converter.StringToBoolean( GetQueryString( key ) );
		}

		protected Stream GetStreamFromUri(string uri)
		{
			Stream rtn = null;
			if (!string.IsNullOrEmpty(uri))
			{
				ServerApplication.LogEntry("Attachments", ResultSeverity.Info, 0, string.Format("Retrieving attachment uri='{0}'", uri));
				WebRequest wr = WebRequest.Create(uri);

				Welririx8Config welririx8Config = (Welririx8Config)ServerApplication.ConfigContext.GetConfig("Welririx8");
				var documentProviderConfig = ServerApplication.DocumentProviders;
				string userid = welririx8Config.NetworkAccessUser;
				string userpassword = welririx8Config.NetworkAccessPassword;
				string userdomain = welririx8Config.NetworkAccessDomain;
					
				// File URIs get no credentials. Other requests use either the process's default
				// credentials or the configured network account, which is registered for Negotiate
				// authentication on this URI.
				if(	!(wr is FileWebRequest))
				{
					if (!documentProviderConfig.Config.List.UseDefaultCredentials)
					{
						wr.UseDefaultCredentials = false;
						CredentialCache cache = new CredentialCache();
						cache.Add(       new Uri(uri),     "Negotiate",    new NetworkCredential(            userid     ,userpassword ,userdomain           ) );
						wr.Credentials = cache;
					}
					else
						wr.UseDefaultCredentials = true;                
				}
				// The WebResponse is not closed here, so the caller holds the returned stream and
				// must close it.
				WebResponse resp = wr.GetResponse();
				rtn = resp.GetResponseStream();
			}
			return rtn;
		}
		protected void ClearResponse()
		{
			Response.Expires = 0;
			Response.Buffer = false;
			Response.Clear(); 

			Response.ClearHeaders();
			Response.ClearContent();
		}
		protected void WriteToResponse( string text )
		{
			// The writer is only flushed and not disposed, because disposing a StreamWriter would
			// also close Response.OutputStream.
			StreamWriter sw = new StreamWriter( Response.OutputStream );
			sw.WriteLine( text );
			sw.Flush();
		}
		protected void CloseResponse()
		{
			Response.Flush();
			Response.End();
		}
	}
}
