/*
 * Serves as the code-behind base for a read-only catalog user control whose markup fills the
 * protected fields with edit boxes, group boxes and an attachments grid of several columns. Its
 * only behavior is registering a client script at pre-render. One script function opens an
 * attachment URL in a new window. The other loads an image first and then opens a window sized to
 * that image's height and width.
 */
namespace Welririx.Core.Attachments
{
	using System;
	using System.Web.UI;
	using System.Web.UI.WebControls;
	using Welririx.UI.Web.Controls;
	
	public abstract class CatalogInfo : System.Web.UI.UserControl
	{
		/// <summary>
		/// Bound by ID to server controls in the markup, so each field name must match its
		/// control's ID.
		/// </summary>
		protected Welririx.UI.Web.Controls.EditBox EBCatalogID;
		protected Welririx.UI.Web.Controls.EditBox EBURIPath;
		protected Welririx.UI.Web.Controls.GroupBox GroupBox1;
		protected Welririx.UI.Web.Controls.UserControlContainer UserControlContainer1;
		protected Welririx.UI.Web.Controls.GroupBox gbAttachments;
		protected Welririx.UI.Web.Controls.EditBox EBDescription;
		protected Welririx.UI.Web.Controls.EditBox ebFileName;
		protected Welririx.UI.Web.Controls.EditBox ebFileDesc;
		protected Welririx.UI.Web.Controls.Grid gAttachments;
		protected Welririx.UI.Web.Controls.GridColumn gcCatKey;
		protected Welririx.UI.Web.Controls.GridColumn gcImage;
		protected Welririx.UI.Web.Controls.GridColumn gridColumn1;
		protected Welririx.UI.Web.Controls.GridColumn gridColumn2;
		protected Welririx.UI.Web.Controls.GridColumn gridColumn3;
		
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
			// The key is paired with typeof(CatalogInfo), so this block is tracked apart from any
			// other type's block that uses the same key string, while repeat registrations from
			// instances of this control are written once.
			Page.ClientScript.RegisterClientScriptBlock(typeof(CatalogInfo), CatalogScriptKey, CatalogScript);
			base.OnPreRender(e);
		}

		protected override void Render( HtmlTextWriter output )
		{

			base.Render( output );
		}

		#region Implementation

		private const string CatalogScriptKey = "CatalogIncludeScript";
		
		/// <summary>
		/// OpenAttachmentWindowGraphic opens its window from both onload and onerror, so a file
		/// that fails to load as an image still opens, sized by whatever dimensions the image
		/// element then reports.
		/// </summary>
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
