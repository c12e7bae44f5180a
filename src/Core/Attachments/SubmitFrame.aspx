<%@ Page Language="C#" AutoEventWireup="false" Inherits="Welririx.Core.Attachments.SubmitFrame" %>
<%@ Register TagPrefix="wx" Namespace="Welririx.UI.Web.Controls" Assembly="Welririx" %>
<!DOCTYPE html>
<html>
<head runat="server">
	<title>Upload</title>
</head>
<body>
	<form id="frmSubmit" runat="server" enctype="multipart/form-data">
		<input type="file" id="XferFile" runat="server" onchange="wxUploadFileChosen(this);" />
		<input type="button" id="bSelectFile" runat="server" value="Browse..." onclick="document.getElementById('XferFile').click();" />
		<asp:TextBox ID="ApID" runat="server" />
		<asp:TextBox ID="CatalogID" runat="server" />
		<input type="text" id="Catpath" runat="server" />
		<asp:TextBox ID="ebFileName" runat="server" />
		<asp:TextBox ID="ebAttachmentName" runat="server" />
		<asp:TextBox ID="Description" runat="server" />
		<asp:CheckBox ID="HasDroppedFiles" runat="server" />
		<asp:Label ID="lblNewUniqueFileName" runat="server" />
		<wx:GroupBox ID="gbMetadata" runat="server" Text="Metadata" />
		<input type="submit" id="Submit1" runat="server" value="Upload" />
		<input type="submit" id="CloseForm" runat="server" value="Close" />
	</form>
</body>
</html>
