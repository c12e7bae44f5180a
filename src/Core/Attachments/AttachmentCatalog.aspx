<%@ Page Language="C#" Inherits="Welririx.Core.Attachments.AttachmentCatalog" %>
<%@ Register TagPrefix="wx" Namespace="Welririx.UI.Web.Controls" Assembly="Welririx" %>
<!DOCTYPE html>
<html>
<head runat="server">
	<title>Attachments Catalog</title>
</head>
<body>
	<form id="frmCatalog" runat="server">
		<h3>Attachments Catalog</h3>
		<wx:NavigationBar ID="nbCatalog" runat="server">
			<wx:Button ID="button1" PredefinedType="Save" Text="Save" Rule="SaveRule" />
			<wx:Button ID="button2" PredefinedType="Search" Text="Search" Rule="OnSearch" />
			<wx:Button ID="button3" PredefinedType="Select" Text="Select" Rule="OnSelect" />
			<wx:Button ID="button4" PredefinedType="Close" Text="Close" Rule="Close" />
		</wx:NavigationBar>
		<div id="AttachmentCatalogDiv">
			<table>
				<tr>
					<td style="vertical-align: top; min-width: 220px">
						<wx:GroupBox ID="Groupbox1" runat="server" Text="Catalogs">
							<wx:Tree ID="Tree1" runat="server" RootId="Root" RootText="Attachments Catalog" ExpandRule="LoadChildrenRule" ClickRule="OnClickNodeRule" />
						</wx:GroupBox>
					</td>
					<td style="vertical-align: top">
						<wx:UserControlContainer ID="UserControlContainer1" runat="server" />
					</td>
				</tr>
			</table>
		</div>
	</form>
</body>
</html>
