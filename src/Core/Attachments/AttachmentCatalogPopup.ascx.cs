using System;
using System.ComponentModel;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;

namespace Welririx.Core.Attachments
{
	public class AttachmentCatalogPopup : System.Web.UI.UserControl
	{
		protected Welririx.UI.Web.Controls.Grid gdSearch;
		protected Welririx.UI.Web.Controls.EditBox ebCatID;
		protected Welririx.UI.Web.Controls.EditBox ebDescript;
		protected Welririx.UI.Web.Controls.SearchGridLayout cvDiv;
	
		private void Page_Load(object sender, System.EventArgs e)
		{
			
		}

		protected override void OnInit(EventArgs e)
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
	}
}
