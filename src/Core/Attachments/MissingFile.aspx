<%@ Page Language="C#" Inherits="Welririx.CDR.BldgPlanCopyEdit" %>
<%@ Register TagPrefix="wx" Namespace="Welririx.UI.Web.Controls" Assembly="Welririx" %>
<!DOCTYPE html>
<html>
<head runat="server">
	<title>Missing Attachment</title>
</head>
<body>
	<form id="frmMissingFile" runat="server">
		<wx:NavigationBar ID="nbMissingFile" runat="server">
			<wx:Button ID="button1" PredefinedType="Close" Text="Close" Rule="DefaultCloseRule" />
		</wx:NavigationBar>
		<wx:GroupBox ID="PageGroupBox" runat="server" Text="The attachment's file cannot be opened">
			<table style="white-space: nowrap">
				<tr>
					<td>Problem</td>
					<td><wx:EditBox ID="ebError" runat="server" readonly="readonly" style="width: 440px" /></td>
				</tr>
				<tr>
					<td>Path</td>
					<td><wx:EditBox ID="ebPath" runat="server" readonly="readonly" style="width: 440px" /></td>
				</tr>
				<tr>
					<td>File</td>
					<td><wx:EditBox ID="ebFile" runat="server" readonly="readonly" style="width: 440px" /></td>
				</tr>
				<tr>
					<td>Attachment name</td>
					<td><wx:EditBox ID="ebAttachmentName" runat="server" readonly="readonly" style="width: 440px" /></td>
				</tr>
				<tr>
					<td>URL</td>
					<td><wx:EditBox ID="ebURL" runat="server" readonly="readonly" style="width: 440px" /></td>
				</tr>
			</table>
		</wx:GroupBox>
	</form>
</body>
</html>
