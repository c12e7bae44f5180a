<%@ Page Language="C#" Inherits="Welririx.UI.Web.Controls.Page" %>
<script runat="server">
	protected void Page_Load(object sender, EventArgs e)
	{
		if (Welririx.Core.ServerApplication.CurrentUser == null)
			Session[Welririx.Core.ServerApplication.CurrentUserSessionKey] = Welririx.Core.Security.User.Load("admin");
	}
	protected void StartIt(object sender, EventArgs e)
	{
		Welririx.Core.Result r = Welririx.UI.Web.VisualApplet.StartApplet(((System.Web.UI.WebControls.LinkButton)sender).CommandArgument, this);
		if (!r.IsSuccess) AddScript("wxMessage(" + System.Web.HttpUtility.JavaScriptStringEncode(r.Message, true) + ");");
	}
	protected void StoreIt(object sender, EventArgs e)
	{
		string up = Server.MapPath("/App_Data/EDMS/Upload/try.txt");
		System.IO.File.WriteAllText(up, "hello edms");
		Welririx.Core.ConfigurationNew.Derived.DocumentProviders.DocumentProviderElement el = null;
		foreach (var p in Welririx.Core.ServerApplication.DocumentProviders.Config.List.DocumentProviders) if (p.Type == "EDMS") el = p;
		var prov = Welririx.Core.Attachments.AttachmentApplet.GetEDMSProvider(el);
		string uri = prov.AddDocument(up, new System.Collections.Generic.Dictionary<string,string>());
		Guid g = new Welririx.UI.Web.Controls.CmdAttachmentsIdToUriMap("try").Add(uri, "try.txt", "text/plain");
		lnk.Text = uri; lnk.NavigateUrl = "/Core/Attachments/ShowAttachment.aspx?ParentAppletId=try&ReferenceId=" + g;
		lnk2.NavigateUrl = "/Core/Attachments/DownloadAttachment.aspx?ParentAppletId=try&ReferenceId=" + g;
	}
</script>
<!DOCTYPE html>
<html><head runat="server"><title>try</title></head>
<body><form id="f" runat="server">
<asp:LinkButton ID="l1" runat="server" Text="Lookup" CommandArgument="Welririx.Core.Attachments.EDMSProvider_LookupApplet" OnClick="StartIt" />
<asp:LinkButton ID="l2" runat="server" Text="Create" CommandArgument="Welririx.Core.Attachments.EDMSProvider_CreateApplet" OnClick="StartIt" />
<asp:LinkButton ID="l3" runat="server" Text="Catalog" CommandArgument="Welririx.Core.Attachments.CatalogApplet" OnClick="StartIt" />
<asp:LinkButton ID="l4" runat="server" Text="Store" OnClick="StoreIt" /> <asp:HyperLink ID="lnk" runat="server" /> <asp:HyperLink ID="lnk2" runat="server" Text="dl" />
</form></body></html>
