<%@ Page Language="C#" Inherits="Welririx.Core.Attachments.DownloadAttachment" %>
<!DOCTYPE html>
<html>
<body>
	<form id="frmDownload" runat="server"></form>
</body>
</html>
