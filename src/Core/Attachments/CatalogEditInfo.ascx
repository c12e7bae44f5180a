<%@ Control Language="C#" Inherits="Welririx.Core.Attachments.CatalogEditInfo" %>
<%@ Register TagPrefix="wx" Namespace="Welririx.UI.Web.Controls" Assembly="Welririx" %>
<wx:GroupBox ID="GroupBox1" runat="server" Text="Catalog">
	<table>
		<tr>
			<td>Provider</td>
			<td><wx:DropDownBox ID="DDProviderType" runat="server" Bind="AttachmentsCatalog.Provider" SelectRule="OnProviderSelected" /></td>
		</tr>
		<tr>
			<td>Catalog ID</td>
			<td><wx:EditBox ID="EBCatalogID" runat="server" Bind="AttachmentsCatalog.CatalogID" Required="true" /></td>
		</tr>
		<tr>
			<td>URI path</td>
			<td><wx:EditBox ID="EBURIPath" runat="server" Bind="AttachmentsCatalog.URIPath" /></td>
		</tr>
		<tr>
			<td>Description</td>
			<td><wx:EditBox ID="EBDescription" runat="server" Bind="AttachmentsCatalog.Description" /></td>
		</tr>
		<tr>
			<td></td>
			<td><wx:CheckBox ID="CBUseAsAttachment" runat="server" Text="Use as attachment" Bind="AttachmentsCatalog.UseAsAttachment" /></td>
		</tr>
	</table>
	<p>
		<wx:Label ID="lblInfo1" runat="server" /><br />
		<wx:Label ID="lblInfo2" runat="server" />
	</p>
</wx:GroupBox>
