<%@ Page Language="C#" Inherits="Welririx.Default" %>
<%@ Register TagPrefix="wx" Namespace="Welririx.UI.Web.Controls" Assembly="Welririx" %>
<!DOCTYPE html>
<html>
<head runat="server">
	<title>Welririx</title>
</head>
<body>
	<form id="frmStart" runat="server">
		<h2>Welririx</h2>
		<p>Signed in: <asp:Label ID="lblUser" runat="server" /></p>
		<ul>
			<li><asp:LinkButton ID="lnkCatalog" runat="server" Text="Attachments Catalog" OnClick="StartCatalog" /></li>
			<li><asp:LinkButton ID="lnkEdmsProviders" runat="server" Text="EDMS Providers" OnClick="StartEdmsProviders" /></li>
		</ul>
		<wx:GroupBox ID="gbRecord" runat="server" Text="Record">
			Record key <wx:EditBox ID="ebRecordKey" runat="server" />
			<wx:Button ID="btnShowRecord" runat="server" Text="Show attachments" Rule="OnShowRecord" />
			<wx:AttachmentsCtl ID="attRecord" runat="server" DataSource="AttachmentLink"
				Moniker="Welririx.Core.Attachments.AttachmentLinkCollection" KeyType="System.String"
				ThumbnailWidth="64" ThumbnailHeight="64" NewRule="OnNewAttachment" CatalogRule="OnAttachFromCatalog"
				ExistingRule="OnAttachExisting" OpenRule="OnOpenAttachment" />
		</wx:GroupBox>
	</form>
</body>
</html>
