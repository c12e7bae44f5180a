namespace Welririx.Core.Attachments 
{
	using System;
	using Welririx.UI.Web.Controls;

	/// <summary>
	/// Code-behind for the page that EditAttachmentApplet opens. The editing and saving happen in
	/// that applet.
	/// </summary>
	public class EditAttachment : Page
	{
		private void Page_Load(object sender, System.EventArgs e)
		{

		}

		#region Web Form Designer generated code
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
		#endregion

		protected Welririx.UI.Web.Controls.EditBox ebDescription;
		protected Welririx.UI.Web.Controls.NavigationBar nbEdit;
		protected Welririx.UI.Web.Controls.GroupBox Groupbox2;
		protected Welririx.UI.Web.Controls.Button button1;
		protected Welririx.UI.Web.Controls.Button button2;
		protected Welririx.UI.Web.Controls.Button button4;
		protected Welririx.UI.Web.Controls.Button button3;
		/// <summary>
		/// EditAttachmentApplet finds this control by the ID "lAttachment". If it is renamed, the
		/// thumbnail is silently not shown.
		/// </summary>
		protected Welririx.UI.Web.Controls.Label lAttachment;
		protected Welririx.UI.Web.Controls.EditBox ebFileName;



	}
}
