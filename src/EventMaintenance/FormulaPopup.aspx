<%@ Page Language="C#" Inherits="Welririx.UI.Web.Controls.Page" %>
<%@ Register TagPrefix="wx" Namespace="Welririx.UI.Web.Controls" Assembly="Welririx" %>
<!DOCTYPE html>
<html>
<head runat="server">
	<title>Formulas</title>
</head>
<body>
	<form id="frmFormulaPopup" runat="server">
		<wx:NavigationBar ID="nbFormulas" runat="server">
			<wx:Button ID="btnSelectFormula" PredefinedType="Select" Text="Select" Rule="OnSelect" />
			<wx:Button ID="btnCloseFormulas" PredefinedType="Close" Text="Close" Rule="DefaultCloseRule" />
		</wx:NavigationBar>
		<wx:GroupBox ID="gbFormulas" runat="server" Text="Formulas">
			<wx:Grid ID="gFormulas" runat="server" DataSource="EventHandlers" KeyField="HandlerKey" DblClickRule="OnSelect">
				<wx:GridColumn ID="gcHandlerDisplayName" HeaderText="Formula" Bind="EventHandlers.HandlerDisplayName" />
				<wx:GridColumn ID="gcMethodName" HeaderText="Method" Bind="EventHandlers.MethodName" />
			</wx:Grid>
		</wx:GroupBox>
	</form>
</body>
</html>
