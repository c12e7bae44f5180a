<%@ Page Language="C#" AutoEventWireup="false" Inherits="Welririx.Core.Attachments.AddAttachment" %>
<%@ Register TagPrefix="wx" Namespace="Welririx.UI.Web.Controls" Assembly="Welririx" %>
<!DOCTYPE html>
<html>
<head runat="server">
	<title>Add Attachments</title>
</head>
<body>
	<form id="frmAddAttachment" runat="server">
		<input type="button" id="btnOK" value="OK" onclick="wxUploadSubmit();" />
		<wx:NavigationBar ID="NavigationBar1" runat="server" style="display:inline-block">
			<wx:Button ID="CancelBtn" Text="Cancel" Rule="DefaultCloseRule" />
		</wx:NavigationBar>
		<wx:GroupBox ID="GroupBox1" runat="server" Text="New Attachment">
			<table>
				<tr>
					<td><wx:Label ID="Label1" runat="server" Text="Catalog" /></td>
					<td>
						<wx:EditBox ID="CatalogID" runat="server" Bind="AttachmentsCatalog.CatalogID" ChangeRule="OnCatalogTextChanged" />
						<wx:Button ID="bCatalogLookup" runat="server" Text="..." Rule="CatalogPopupRule" />
					</td>
				</tr>
				<tr>
					<td>Catalog path</td>
					<td><wx:EditBox ID="Catpath" runat="server" Bind="AttachmentsCatalog.URIPath" Enabled="false" /></td>
				</tr>
				<tr>
					<td>Catalog URL</td>
					<td><wx:EditBox ID="CatURIPath" runat="server" Enabled="false" /></td>
				</tr>
				<tr>
					<td>Unique file names</td>
					<td><wx:EditBox ID="IsEnsureUniqueFileName" runat="server" Enabled="false" /></td>
				</tr>
				<tr>
					<td><wx:Label ID="Label2" runat="server" Text="File" /></td>
					<td>
						<wx:EditBox ID="Attachment" runat="server" Enabled="false" />
						<wx:Button ID="bSelectFile" runat="server" Text="Browse..." onclick="wxUploadChoose();" />
					</td>
				</tr>
				<tr>
					<td>Attachment name</td>
					<td><wx:EditBox ID="ebAttachmentName" runat="server" /></td>
				</tr>
				<tr>
					<td>Description</td>
					<td><asp:TextBox ID="Description" runat="server" /></td>
				</tr>
			</table>
			<div id="wxStorage"></div>
			<div id="wxDropArea" class="wxDropArea" ondragover="wxUploadDragOver(event);" ondrop="wxUploadDrop(event);">Drop files here to add them one by one</div>
			<div id="wxUploadStatus"></div>
			<wx:Label ID="lblNewUniqueFileName" runat="server" />
			<wx:EditBox ID="ApID" runat="server" style="display:none" />
		</wx:GroupBox>
	</form>
</body>
</html>
