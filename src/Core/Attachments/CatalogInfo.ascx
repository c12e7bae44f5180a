<%@ Control Language="C#" Inherits="Welririx.Core.Attachments.CatalogInfo" %>
<%@ Register TagPrefix="wx" Namespace="Welririx.UI.Web.Controls" Assembly="Welririx" %>
<wx:GroupBox ID="GroupBox1" runat="server" Text="Catalog">
	<table>
		<tr>
			<td>Catalog ID</td>
			<td><wx:EditBox ID="EBCatalogID" runat="server" Bind="AttachmentsCatalog.CatalogID" readonly="readonly" /></td>
		</tr>
		<tr>
			<td>URI path</td>
			<td><wx:EditBox ID="EBURIPath" runat="server" Bind="AttachmentsCatalog.URIPath" readonly="readonly" /></td>
		</tr>
		<tr>
			<td>Description</td>
			<td><wx:EditBox ID="EBDescription" runat="server" Bind="AttachmentsCatalog.Description" readonly="readonly" /></td>
		</tr>
	</table>
</wx:GroupBox>
