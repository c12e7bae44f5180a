namespace Welririx.CDR 
{
	using System;
	using Welririx.UI.Web.Controls;

	/// <summary>
	/// Code-behind for the plan copy edit page. It has no logic of its own; the fields below only
	/// bind to the controls declared in the page markup.
	/// </summary>
	public class BldgPlanCopyEdit : Page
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
			// InitializeComponent runs before base.OnInit so that Page_Load is attached before the
			// page raises Load.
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

		/// <summary>
		/// Each field name must match a control ID in the markup, or the field stays null.
		/// </summary>
		protected Welririx.UI.Web.Controls.GroupBox PageGroupBox;
		protected Welririx.UI.Web.Controls.Button button1;
		protected Welririx.UI.Web.Controls.Button button3;
		protected Welririx.UI.Web.Controls.NavigationBar nbMissingFile;
		protected Welririx.UI.Web.Controls.Button button2;
		protected Welririx.UI.Web.Controls.EditBox ebPath;
		protected Welririx.UI.Web.Controls.EditBox ebFile;
		protected Welririx.UI.Web.Controls.EditBox ebError;
		protected Welririx.UI.Web.Controls.EditBox ebURL;
		protected Welririx.UI.Web.Controls.GridColumn gcPlanCopyId;
		protected Welririx.UI.Web.Controls.DropDownItem ddiOutsource;
		protected Welririx.UI.Web.Controls.DropDownItem ddiCheckedIn;
		protected Welririx.UI.Web.Controls.DropDownItem ddiReviewer;
		protected Welririx.UI.Web.Controls.DropDownItem ddiApplicant;
	}
}
