<%@ Page Language="C#" Inherits="Welririx.UI.Web.Controls.Page" %>
<%@ Register TagPrefix="wx" Namespace="Welririx.UI.Web.Controls" Assembly="Welririx" %>
<!DOCTYPE html>
<html>
<head runat="server">
	<title>Search</title>
</head>
<body>
	<form id="frmSearch" runat="server">
		<wx:NavigationBar ID="nbSearch" runat="server">
			<wx:Button ID="btnSearch" PredefinedType="Search" Text="Search" Rule="OnSearch" />
			<wx:Button ID="btnSelect" PredefinedType="Select" Text="Select" Rule="OnSelect" />
			<wx:Button ID="btnClose" PredefinedType="Close" Text="Close" Rule="DefaultCloseRule" />
		</wx:NavigationBar>
		<wx:UserControlContainer ID="SearchContainer" runat="server" />
	</form>
</body>
</html>
