<%@ Page Language="C#" Inherits="Welririx.Default" %>
<!DOCTYPE html>
<html>
<head runat="server">
	<title>Welririx</title>
</head>
<body>
	<form id="frmStart" runat="server">
		<h2>Welririx</h2>
		<p>Signed in: <asp:Label ID="lblUser" runat="server" /></p>
		<ul>
			<li><asp:LinkButton ID="lnkCatalog" runat="server" Text="Attachments Catalog" OnClick="StartCatalog" /></li>
		</ul>
	</form>
</body>
</html>
