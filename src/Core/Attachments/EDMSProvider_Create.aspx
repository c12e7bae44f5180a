<%@ Page Language="C#" Inherits="Welririx.UI.Web.Controls.Page" %>
<%@ Register TagPrefix="wx" Namespace="Welririx.UI.Web.Controls" Assembly="Welririx" %>
<!DOCTYPE html>
<html>
<head runat="server">
	<title>New EDMS Provider</title>
</head>
<body>
	<form id="frmEDMSProvider" runat="server">
		<wx:NavigationBar ID="nbEDMSProvider" runat="server">
			<wx:Button ID="button1" PredefinedType="Save" Text="Save" Rule="OnSave" />
			<wx:Button ID="button2" PredefinedType="Close" Text="Close" Rule="DefaultCloseRule" />
		</wx:NavigationBar>
		<wx:GroupBox ID="GroupBox1" runat="server" Text="New EDMS Provider">
			<table>
				<tr>
					<td>Name</td>
					<td><wx:EditBox ID="EBName" runat="server" Required="true" /></td>
					<td></td>
				</tr>
				<tr>
					<td>Assembly Path</td>
					<td><wx:EditBox ID="EBAssemblyPath" runat="server" ChangeRule="OnAssemblyPathChanged" style="width: 360px" /></td>
					<td></td>
				</tr>
				<tr>
					<td>Class Name</td>
					<td><wx:DropDownBox ID="DDClassName" runat="server" SelectRule="OnClassNameSelected" /></td>
					<td></td>
				</tr>
				<tr>
					<td>Search Formula</td>
					<td><wx:EditBox ID="EBSearchFormula" runat="server" ChangeRule="OnSearchFormulaChanged" /></td>
					<td><wx:Button ID="BtnSearchFormula" runat="server" Text="..." Rule="OnSearchFormulaSelect" /></td>
				</tr>
				<tr>
					<td>Add Formula</td>
					<td><wx:EditBox ID="EBAddFormula" runat="server" ChangeRule="OnAddFormulaChanged" /></td>
					<td><wx:Button ID="BtnAddFormula" runat="server" Text="..." Rule="OnAddFormulaSelect" /></td>
				</tr>
				<tr>
					<td>Container Search Formula</td>
					<td><wx:EditBox ID="EBContainerSearchFormula" runat="server" ChangeRule="OnContainerSearchFormulaChanged" /></td>
					<td><wx:Button ID="BtnContainerSearchFormula" runat="server" Text="..." Rule="OnContainerSearchFormulaSelect" /></td>
				</tr>
			</table>
		</wx:GroupBox>
	</form>
</body>
</html>
