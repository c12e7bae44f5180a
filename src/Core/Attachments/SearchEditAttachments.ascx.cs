/*
 * Code-behind for an attachment search-and-edit user control with a group box, file name and
 * description edit boxes, and a grid bound from markup. Its one behavior is in OnPreRender, which
 * registers client script for opening attachments in new browser windows. Page markup can then
 * call OpenAttachmentWindow or OpenAttachmentWindowGraphic. The class is abstract, so it is
 * instantiated only through a derived class.
 */
namespace Welririx.Core.Attachments 
{
	using System;
	using System.ComponentModel;
	using System.Web;
	using System.Web.UI;
	using System.Web.UI.HtmlControls;
	using Welririx.UI.Web.Controls;
	using Welririx.Core;
	using Welririx.Core.Business;
	using Welririx.Core.DocumentManagement;


	public abstract class SearchEditAttachments : System.Web.UI.UserControl
	{
		/// <summary>
		/// Defines OpenAttachmentWindow, which opens a file in a resizable new window. It also
		/// defines OpenAttachmentWindowGraphic, which preloads the file as an image and, once it
		/// loads or fails, opens a window sized to it.
		/// </summary>
		private const string CatalogScript = 
			  "\r\n\t\t<script language=\"javascript\">"
			+ "\r\n\t\t\tvar lastCtl = null;"
			+ "\r\n\t\t\tfunction OpenAttachmentWindow( file )"
			+ "\r\n\t\t\t{"
			+ "\r\n\t\t\t\tvar newWindow = window.open( file, \"_blank\", \"resizable=yes,menubar=no,directories=no,status=no\" );"
			+ "\r\n\t\t\t}"
			+ "\r\n\t\t\tfunction OpenAttachmentWindowGraphic( file )"
			+ "\r\n\t\t\t{"
			+ "\r\n\t\t\t\tvar htmlImg = document.createElement( \"IMG\" );"
			+ "\r\n\t\t\t\t\thtmlImg.src = file;"
			+ "\r\n\t\t\t\t\thtmlImg.onload = htmlImg.onerror = function() {"
			+ "\r\n\t\t\t\t\tvar params = \"resizable=yes,menubar=no,directories=no,status=no,height=\" + htmlImg.height + \",width=\" + htmlImg.width;"
			+ "\r\n\t\t\t\t\twindow.open( file, \"_blank\", params );\t"
			+ "\r\n\t\t\t\t\t};"
			+ "\r\n\t\t\t}"
			+ "\r\n\t\t</script>";
		protected Welririx.UI.Web.Controls.GroupBox gbAttachments;
		protected Welririx.UI.Web.Controls.EditBox ebFileName;
		protected Welririx.UI.Web.Controls.EditBox ebFileDesc;
		protected Welririx.UI.Web.Controls.Grid gAttachments;

		private void Page_Load(object sender, System.EventArgs e)
		{
			
		}

		#region Web Form Designer generated code
		override protected void OnInit(EventArgs e)
		{
			//
			// CODEGEN: This call is required by the ASP.NET Web Form Designer.
			//
			InitializeComponent();
			base.OnInit(e);
		}
		
		/// <summary>
		///		Required method for Designer support - do not modify
		///		the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{    
			this.Load += new System.EventHandler(this.Page_Load);
		}
		#endregion

		override protected void OnPreRender(EventArgs e)
		{
			// Registration is keyed by this type and the name "CatalogScript", so several
			// instances on one page emit the block only once. It runs in PreRender so the block is
			// registered before the page renders.
			Page.ClientScript.RegisterClientScriptBlock(typeof(SearchEditAttachments), "CatalogScript", CatalogScript);
			base.OnPreRender (e);
		}

		protected override void Render(HtmlTextWriter output)
		{

			// Rendering is left entirely to the base class.
			base.Render (output);
		}
	}
}
