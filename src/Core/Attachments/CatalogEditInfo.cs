/*
 * Serves as the code-behind base for an editable catalog user control whose markup supplies the
 * edit boxes, check box, group boxes and attachments grid held in the protected fields. Loading
 * does no work of its own. The one active step is at pre-render, where a client script is
 * registered so the page can open attachment files in new browser windows, with images sized to
 * their own dimensions.
 */
namespace Welririx.Core.Attachments
{
	using System;
	using System.Web.UI;
	using System.Web.UI.WebControls;
	using Welririx.UI.Web.Controls;
	
	public abstract class CatalogEditInfo : System.Web.UI.UserControl
	{
		/// <summary>
		/// Filled by the page framework from server controls whose IDs match these field names, so
		/// renaming a field means renaming its control in the markup.
		/// </summary>
		protected Welririx.UI.Web.Controls.EditBox EBCatalogID;
		protected Welririx.UI.Web.Controls.EditBox EBURIPath;
		protected Welririx.UI.Web.Controls.GroupBox GroupBox1;
		protected Welririx.UI.Web.Controls.UserControlContainer UserControlContainer1;
		protected Welririx.UI.Web.Controls.GroupBox gbAttachments;
		protected Welririx.UI.Web.Controls.EditBox EBDescription;
		protected Welririx.UI.Web.Controls.EditBox ebFileName;
		protected Welririx.UI.Web.Controls.EditBox ebFileDesc;
		protected Welririx.UI.Web.Controls.CheckBox CBUseAsAttachment;
		protected Welririx.UI.Web.Controls.Grid gAttachments;
		protected Welririx.UI.Web.Controls.GridColumn gcCatKey;
		protected Welririx.UI.Web.Controls.GridColumn gcImage;
		
		private void Page_Load( object sender, System.EventArgs e )
		{


		}

		#region Web Form Designer generated code
		
		protected override void OnInit( EventArgs e )
		{
			//
			// CODEGEN: This call is required by the ASP.NET Web Form Designer.
			//
			InitializeComponent();
			// InitializeComponent runs before base.OnInit so the Load handler is attached before
			// Load can fire.
			base.OnInit( e );
		}
		
		/// <summary>
		///		Required method for Designer support - do not modify
		///		the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.Load += new System.EventHandler( this.Page_Load );
		}

		#endregion

		protected override void OnPreRender( EventArgs e )
		{
			// Registration is keyed by this type plus the key string, so the block is written once
			// per page even when several instances render.
			Page.ClientScript.RegisterClientScriptBlock(typeof(CatalogEditInfo), CatalogScriptKey, CatalogScript);
			base.OnPreRender(e);
		}

		protected override void Render( HtmlTextWriter output )
		{

			base.Render( output );
		}

		#region Implementation

		private const string CatalogScriptKey = "CatalogIncludeScript";
		
		private const string CatalogScript = @"
		<script language=""javascript"">
			var lastCtl = null;
			function OpenAttachmentWindow( file )
			{
				var newWindow = window.open( file, ""_blank"", ""resizable=yes,menubar=no,directories=no,status=no"" );
			}
			function OpenAttachmentWindowGraphic( file )
			{
				var htmlImg = document.createElement( ""IMG"" );
					htmlImg.src = file;
					htmlImg.onload = htmlImg.onerror = function() {
					var params = ""resizable=yes,menubar=no,directories=no,status=no,height="" + htmlImg.height + "",width="" + htmlImg.width;
					window.open( file, ""_blank"", params );	
					};
			}
		</script>";
		#endregion
		
	}
}
