<%@ Control Language="C#" AutoEventWireup="false" Inherits="Welririx.Core.Attachments.AttachmentCatalogPopup" %>
<%@ Register TagPrefix="wx" Namespace="Welririx.UI.Web.Controls" Assembly="Welririx" %>
<wx:SearchGridLayout ID="cvDiv" runat="server">
	<wx:GroupBox ID="gbCriteria" runat="server" Text="Attachment Catalogs">
		<table>
			<tr>
				<td>Catalog ID</td>
				<td><wx:EditBox ID="ebCatID" runat="server" Bind="AttachmentsCatalog.CatalogID" /></td>
				<td>Description</td>
				<td><wx:EditBox ID="ebDescript" runat="server" Bind="AttachmentsCatalog.Description" /></td>
			</tr>
		</table>
		<wx:Grid ID="gdSearch" runat="server" KeyField="CATID" DblClickRule="OnSelect">
			<wx:GridColumn ID="gcCatalogID" HeaderText="Catalog ID" Bind="AttachmentsCatalog.CatalogID" DataField="CATID" />
			<wx:GridColumn ID="gcDescription" HeaderText="Description" Bind="AttachmentsCatalog.Description" DataField="CATDESC" />
			<wx:GridColumn ID="gcProvider" HeaderText="Provider" Bind="AttachmentsCatalog.Provider" DataField="CATPROVIDER" />
		</wx:Grid>
	</wx:GroupBox>
</wx:SearchGridLayout>
