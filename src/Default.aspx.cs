using System;
using Welririx.Core;
using Welririx.UI.Web;

namespace Welririx
{
	/// <summary>
	/// The start page: signs in the user named by ?user= (else appSettings DefaultUser) and starts
	/// the screens.
	/// </summary>
	public class Default : Welririx.UI.Web.Controls.Page
	{
		protected System.Web.UI.WebControls.Label lblUser;

		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);
			string userId = Request.QueryString["user"];
			if (userId != null || ServerApplication.CurrentUser == null)
				Session[ServerApplication.CurrentUserSessionKey] = Welririx.Core.Security.User.Load(userId ?? ServerApplication.GetSetting("DefaultUser"));
			Welririx.Core.Security.User user = ServerApplication.CurrentUser as Welririx.Core.Security.User;
			lblUser.Text = user == null ? "nobody (unknown user " + Server.HtmlEncode(userId) + ")" : Server.HtmlEncode(user.UserName + " (" + user.UserID + ")");
		}

		protected void StartCatalog(object sender, EventArgs e)
		{
			Result r = VisualApplet.StartApplet("Welririx.Core.Attachments.CatalogApplet", this);
			if (!r.IsSuccess)
				AddScript("wxMessage(" + System.Web.HttpUtility.JavaScriptStringEncode(r.Message, true) + ");");
		}
	}
}
