<%@ Control Language="C#" Inherits="Welririx.Core.Attachments.SearchAttachments" %>
<%@ Register TagPrefix="wx" Namespace="Welririx.UI.Web.Controls" Assembly="Welririx" %>
<wx:GroupBox ID="gbAttachments" runat="server" Text="Attachments">
	<table>
		<tr>
			<td>Attachment name</td>
			<td><wx:EditBox ID="ebAttachmentName" runat="server" /></td>
		</tr>
		<tr>
			<td>File name</td>
			<td><wx:EditBox ID="ebFileName" runat="server" /></td>
		</tr>
		<tr>
			<td>Description</td>
			<td><wx:EditBox ID="ebFileDesc" runat="server" /></td>
		</tr>
	</table>
	<wx:Grid ID="gAttachments" runat="server" DataSource="GridAttachments" KeyField="AttachmentKey"
		DblClickRule="OnSelect" IconClickRule="OnClickIcon">
		<wx:GridColumn ID="gcImage" HeaderText="" Bind="Attachment.ThumbnailImageScript" DataField="CATID" Html="true" Icon="true" />
		<wx:GridColumn ID="gridColumn1" HeaderText="Name" Bind="Attachment.AttachmentName" DataField="ATTCHMTNAME" />
		<wx:GridColumn ID="gridColumn2" HeaderText="File" Bind="Attachment.AttachmentID" DataField="ATTCHMTID" />
		<wx:GridColumn ID="gridColumn3" HeaderText="Description" Bind="Attachment.Description" DataField="ATTCHMTDESC" />
	</wx:Grid>
</wx:GroupBox>
