/*
 * Serves the attachments catalog page and sends its client script, which runs the catalog list in
 * the browser. The script keeps two shared values: lastCtl, the nested two-row table that was
 * focused or selected last, and AppId, the applet that receives events. Clicks, double clicks and
 * context menus use these values to highlight rows and to post AddFileAttachment or
 * DeleteFileAttachment events through addEvent and eventAdded. The server side sets the header
 * title during OnInit and registers the script during OnPreRender.
 */
using System;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.ComponentModel;
using Welririx.Core;
using Welririx.Core.Web;
using Welririx.Core.ConfigurationNew.Derived.DocumentProviders;
using Welririx.UI.Web;
using Welririx.UI.Web.Controls;

namespace Welririx.Core.Attachments
{
	public class AttachmentCatalog : Welririx.UI.Web.Controls.Page
	{
		/// <summary>
		/// Key under which the script block is registered, so the page emits it at most once.
		/// </summary>
		private const string CatalogScriptKey = "CatalogIncludeScript";
		#region Javascript
		/// <summary>
		/// Each attachment is a nested table whose first row id is its AttachmentID, and the PARAM
		/// strings send that id. When focus moves, the previous item's class is restored from the
		/// parity of its outer row index. For example, rowIndex 4 gives count 2, and 2*2 == 4 sets
		/// AttachmentOddRow, while rowIndex 3 gives 1*2 != 3 and sets AttachmentEvenRow.
		/// OpenAttachmentWindow replaces each '#' with %23 so the browser does not read it as a
		/// fragment marker.
		/// </summary>
		private const string CatalogScript = @"
		<script language=""javascript"">
			var lastCtl = null;
			var AppId = null;
			function ResetValues()
			{
				lastCtl = null;
			}
			function OnChangeHandler( appid )
			{
				var moniker = ""Welririx.Core.Attachments.CatalogApplet"";
				var fn = ""OnDescChange"";
				var id = window.event.srcElement.id;
				instance.frames.view.addEvent( appid, moniker, fn, id );
				instance.frames.view.eventAdded();
			}
			function OpenAttachmentWindow( file )
			{
				while ( file.indexOf('#') != -1)
				{
					file = file.replace('#', '%23');
				}
				var newWindow = window.open( file, ""_blank"", ""resizable=yes,menubar=no,directories=no,status=no"" );
			}
			function OnFocusIn( tbl, appid )
			{
				AppId = appid;
				if( lastCtl != null )
					if( lastCtl != tbl )
					{
						var element = lastCtl.parentElement.parentElement;
						var count = parseInt( element.rowIndex / 2 );
												
						if( count * 2 == element.rowIndex )
						{
							lastCtl.rows[0].className = ""AttachmentOddRow"";
							lastCtl.rows[1].className = ""AttachmentOddRow"";
						}
						else
						{
							lastCtl.rows[0].className = ""AttachmentEvenRow"";
							lastCtl.rows[1].className = ""AttachmentEvenRow"";
						}
					}
				lastCtl = tbl;
				tbl.rows[0].className = ""HiliteAttachment"";
				tbl.rows[1].className = ""HiliteAttachment"";
			}
			function SelectAttachment( tbl, appid )
			{
				if( AppId != null && lastCtl != null )
				{
					var param = ""<PARAM name='AttachmentID' val='"" + lastCtl.rows[0].id + ""'/>"";
					addEvent( AppId, ""Welririx.Core.Attachments.CatalogPopupApplet"", ""AddFileAttachment"", null, param );
					eventAdded();
				}
				return false;
			}
			function SetSelection( tbl, appid, AttachmentId )
			{
				AppId = appid;
				if( lastCtl != null )
					if( lastCtl != tbl )
					{
						var element = lastCtl.parentElement.parentElement;
						var count = parseInt( element.rowIndex / 2 );
												
						if( count * 2 == element.rowIndex )
						{
							lastCtl.rows[0].className = ""AttachmentOddRow"";
							lastCtl.rows[1].className = ""AttachmentOddRow"";
						}
						else
						{
							lastCtl.rows[0].className = ""AttachmentEvenRow"";
							lastCtl.rows[1].className = ""AttachmentEvenRow"";
						}
					}
				if( tbl.rows[0].className == ""HiliteAttachment"" )
				{
					//remove the hilite
					tbl.rows[0].className = """";
					tbl.rows[1].className = """";
					document.all[AttachmentId].TextValue = """";
				}
				else
				{
					tbl.rows[0].className = ""HiliteAttachment"";
					tbl.rows[1].className = ""HiliteAttachment"";
					//set the id field for the control
					document.all[AttachmentId].TextValue = tbl.rows[0].id;
				}
				if( lastCtl != null )
				{
					//remove the other hilited row if there is one
					if( lastCtl.rows[0].className == ""HiliteAttachment"" && lastCtl != tbl )
					{
						lastCtl.rows[0].className = """";
						lastCtl.rows[1].className = """";
					}
				}
				lastCtl = tbl;
			}
			function DeleteAttachment()
			{
				var param = ""<PARAM name='AttachmentID' val='"" + lastCtl.rows[0].id + ""'/>"";
				addEvent( AppId, ""Welririx.Core.Attachments.CatalogApplet"", ""DeleteFileAttachment"", null, param );
				eventAdded();
			}
			function RemoveAttachment()
			{
				var tbl = lastCtl.parentElement.parentElement.parentElement.parentElement;
				var index = lastCtl.parentElement.parentElement.rowIndex;
				tbl.deleteRow( index );
				lastCtl = null;
			}
			function OnContextMenu1( appid, tbl )
			{
				AppId = appid;
				var item = new PopupJSMenuItem( ""Delete Attachment"", DeleteAttachment );
				var items = new Array( item );

				openPopupMenu(items, document.all.AttachmentCatalogDiv, window.event.x, window.event.y, 0, 0, 0);

				window.event.returnValue = false;
			}
			function OnContextMenu2( appid, tbl )
			{
				AppId = appid;
				var item = new PopupJSMenuItem( ""Select Attachment"", SelectAttachment );
				var items = new Array( item );

				openPopupMenu(items, document.all.AttachmentCatalogDiv, window.event.x, window.event.y, 0, 0, 0);

				window.event.returnValue = false;
			}
			function OnDblClick( appid, tbl )
			{
				AppId = appid;
				SelectAttachment();
			}
		</script>";
		#endregion

		#region UI Controls
		protected Welririx.UI.Web.Controls.Button button1;
		protected System.Web.UI.WebControls.ImageButton URIButton;
		protected System.Web.UI.WebControls.ImageButton ThumbButton;
		protected System.Web.UI.WebControls.Table AttachmentList;
		protected System.Web.UI.WebControls.Panel Panel1;
		protected Welririx.UI.Web.Controls.Tree Tree1;
		protected Welririx.UI.Web.Controls.UserControlContainer UserControlContainer1;
		protected Welririx.UI.Web.Controls.GroupBox Groupbox1;
		protected Welririx.UI.Web.Controls.Button button2;
		protected Welririx.UI.Web.Controls.Button button3;
		protected Welririx.UI.Web.Controls.NavigationBar nbCatalog;
		protected Welririx.UI.Web.Controls.Button button4;
		#endregion

		#region Page Initialization
		private void Page_Load(object sender, System.EventArgs e)
		{
		}
		/// <summary>
		/// The title is set before designer initialization and before base.OnInit, so the base page
		/// already has it while it initializes.
		/// </summary>
		protected override void OnInit(EventArgs e)
		{
			//
			// CODEGEN: This call is required by the ASP.NET Web Form Designer.
			//
			HeaderTitle = "Attachments Catalog";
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
		/// <summary>
		/// The script is registered here, in the pre-render phase, so the block is in place before
		/// the page renders.
		/// </summary>
		protected override void OnPreRender(EventArgs e)
		{
			// Because of this check, a repeated registration under the same key adds nothing.
			if( !this.Page.IsClientScriptBlockRegistered(CatalogScriptKey) )
			{
				this.Page.RegisterClientScriptBlock( CatalogScriptKey, CatalogScript );
			}
			base.OnPreRender(e);
		}
		#endregion
	}
}
