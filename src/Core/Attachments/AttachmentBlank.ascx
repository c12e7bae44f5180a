<%@ Control Language="C#" Inherits="Welririx.Core.Attachments.AttachmentBlank" %>
<%@ Register TagPrefix="wx" Namespace="Welririx.UI.Web.Controls" Assembly="Welririx" %>
<wx:Label ID="labelNoAccess" runat="server" />
