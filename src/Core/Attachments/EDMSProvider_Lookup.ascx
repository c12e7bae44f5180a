<%@ Control Language="C#" Inherits="Welririx.AssetManagement.AssetAnalysis.EDMSConfig_Lookup" %>
<%@ Register TagPrefix="wx" Namespace="Welririx.UI.Web.Controls" Assembly="Welririx" %>
<wx:NavigationBar ID="NavigationBar1" runat="server">
	<wx:Button ID="button1" Text="Add" Rule="OnProviderAdd" />
	<wx:Button ID="button2" Text="Edit" Rule="OnProviderEdit" />
</wx:NavigationBar>
<wx:SearchGridLayout ID="SearchGridLayout1" runat="server">
	<wx:GroupBox ID="GroupBox1" runat="server" Text="EDMS Providers">
		<wx:Grid ID="gEDMSProviders" runat="server" KeyField="gcEDMSConfigKey" CanEdit="true" CanDelete="true"
			DblClickRule="OnProviderEdit" EditRule="OnProviderEdit" DeleteRule="OnProviderDelete">
			<wx:GridColumn ID="gcName" HeaderText="Name" />
			<wx:GridColumn ID="gcAssemblyPath" HeaderText="Assembly Path" />
			<wx:GridColumn ID="gcClassName" HeaderText="Class Name" />
			<wx:GridColumn ID="gcSearchFormula" HeaderText="Search Formula" />
			<wx:GridColumn ID="gcAddFormula" HeaderText="Add Formula" />
			<wx:GridColumn ID="gcContainerFormula" HeaderText="Container Search Formula" />
		</wx:Grid>
	</wx:GroupBox>
</wx:SearchGridLayout>
