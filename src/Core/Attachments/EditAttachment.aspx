<%@ Page Language="C#" Inherits="Welririx.Core.Attachments.EditAttachment" %>
<%@ Register TagPrefix="wx" Namespace="Welririx.UI.Web.Controls" Assembly="Welririx" %>
<!DOCTYPE html>
<html>
<head runat="server">
	<title>Edit Attachment</title>
</head>
<body>
	<form id="frmEdit" runat="server">
		<wx:NavigationBar ID="nbEdit" runat="server">
			<wx:Button ID="button1" PredefinedType="Save" Text="Save" Rule="DefaultSaveRule" />
			<wx:Button ID="button2" PredefinedType="Close" Text="Close" Rule="DefaultCloseRule" />
		</wx:NavigationBar>
		<wx:GroupBox ID="Groupbox2" runat="server" Text="Attachment">
			<table>
				<tr>
					<td rowspan="2"><wx:Label ID="lAttachment" runat="server" /></td>
					<td>File</td>
					<td><wx:EditBox ID="ebFileName" runat="server" Bind="Attachment.AttachmentID" Enabled="false" /></td>
				</tr>
				<tr>
					<td>Description</td>
					<td><wx:EditBox ID="ebDescription" runat="server" Bind="Attachment.Description" /></td>
				</tr>
			</table>
		</wx:GroupBox>
	</form>
</body>
</html>
