<%@ Control Language="C#" Inherits="Welririx.Core.Attachments.SearchEditAttachments" %>
<%@ Register TagPrefix="wx" Namespace="Welririx.UI.Web.Controls" Assembly="Welririx" %>
<wx:GroupBox ID="gbAttachments" runat="server" Text="Attachments">
	<table>
		<tr>
			<td>Attachment name</td>
			<td><wx:EditBox ID="ebAttachmentName" runat="server" /></td>
			<td>File name</td>
			<td><wx:EditBox ID="ebFileName" runat="server" /></td>
			<td>Description</td>
			<td><wx:EditBox ID="ebFileDesc" runat="server" /></td>
		</tr>
	</table>
	<wx:Grid ID="gAttachments" runat="server" DataSource="GridAttachments" KeyField="AttachmentKey"
		IconClickRule="OnClickIcon" EditRule="OnChangeDescription" DeleteRule="DeleteFileAttachment" AddRule="OnAddAttachment">
		<wx:GridColumn ID="gcImage" HeaderText="" Bind="Attachment.ThumbnailImageScript" Html="true" Icon="true" />
		<wx:GridColumn ID="gcName" HeaderText="Name" Bind="Attachment.AttachmentName" />
		<wx:GridColumn ID="gcFile" HeaderText="File" Bind="Attachment.AttachmentID" />
		<wx:GridColumn ID="gcDescription" HeaderText="Description" Bind="Attachment.Description" />
	</wx:Grid>
</wx:GroupBox>
