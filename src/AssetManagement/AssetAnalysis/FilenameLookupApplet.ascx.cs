using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using Welririx.Core;
using Welririx.UI.Web;
using Welririx.Core.Data;
using Welririx.UI.Web.Controls;
using Welririx.UI.Web.Events;

using Welririx.Core.Security;


namespace Welririx.AssetManagement.AssetAnalysis
{
	public partial class EDMSConfig_Lookup : System.Web.UI.UserControl
	{
		
        
        #region Page_Load
        /// <summary>
        /// No load-time work; the handler exists only because InitializeComponent wires it up.
        /// </summary>
        private void Page_Load(object sender, System.EventArgs e)
		{
		}
		#endregion

		#region Web Form Designer generated code
		override protected void OnInit(EventArgs e)
		{
			// Handlers are attached before base.OnInit runs, so Page_Load is already subscribed
			// when the Load event fires.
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
	   }
}
