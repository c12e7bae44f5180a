/*
 * Runs the attachment catalog popup as a search applet and can limit its results to the catalogs
 * the user may access. InitView(bool) turns the limit off, and InitView(bool, string) turns it on
 * for one access path. Both settings are kept in applet state, so they survive between requests
 * until CleanUpStateSettings clears them. Before the base grid load, LoadGridData removes the rows
 * the user has no access right for.
 */
using System.Collections;
using Welririx.Core;
using Welririx.Core.Data.Paging;
using Welririx.UI.Web;
using Welririx.UI.Web.Controls;
using System.Data;
using System.Collections.Generic;

namespace Welririx.Core.Attachments
{
	public class AttachmentCatalogPopupApplet:Welririx.Search.SearchApplet	
	{
		protected string AccessPath
		{
			get
			{
				// If nothing has been stored, the getter returns an empty string, so the access
				// path adds nothing to the right path.
				if( GetStateValue("AccessPath") != null  )
					return (string) GetStateValue("AccessPath");
				return "";
			}
			set
			{
				SaveStateValue( "AccessPath", value );
			}
		}
		protected bool RestrictResults
		{
			get
			{
				if( GetStateValue("RestrictResults") != null  )
					return (bool) GetStateValue("RestrictResults");
				return false;
			}
			set
			{
				SaveStateValue( "RestrictResults", value );
			}
		}
		
		public AttachmentCatalogPopupApplet()
		{
			DefaultTitle = "Attachment Catalog Popup";
		}

		protected override void CleanUpStateSettings()
		{
			base.CleanUpStateSettings ();

			this.ClearStateValue( "AccessPath" );
			this.ClearStateValue( "RestrictResults" );
		}
	
		public override Result InitView()
		{
			return base.InitView( true, PagePath + "/AttachmentCatalogPopup.ascx" );
		}
		public Result InitView( bool modal )
		{
			AccessPath = null;
			RestrictResults = false;
			return base.InitView( modal, true, PagePath + "/AttachmentCatalogPopup.ascx" );
		}
		public Result InitView( bool modal, string AccPath )
		{
			AccessPath = AccPath;
			RestrictResults = true;
			return base.InitView(modal, true,PagePath + "/AttachmentCatalogPopup.ascx");
		}
	
		protected override Result LoadGridData(DataTablePager table, GridState gridState)
		{
			Result res = Result.Success;
			// The rows are filtered before the base load runs, so only permitted rows reach the
			// grid.
			if( RestrictResults )
				res += RemoveCatalogsWithoutAccess( ref table );
			res += base.LoadGridData(table, gridState);

			return res;
		}
		
		private Result RemoveCatalogsWithoutAccess( ref DataTablePager table )
		{
			Result res = Result.Success;
			// Rows are first gathered in a list and then removed, because removing them from
			// table.Rows inside the foreach would change the collection while it is being
			// enumerated.
			ArrayList list = new ArrayList();
			foreach( DataRow row in table.Rows )
			{
				string catid = (string) row["CATID"];
				// The right path joins the CATID to the access path. For example, CATID "IMG" with
				// AccessPath "/Edit" gives "Resource/Attachments Catalog/IMG/Edit".
				if( !(CurrentUser.HaveAccRight( "Resource/Attachments Catalog/" + catid + AccessPath ) ) )
					list.Add( row );
			}
			foreach( DataRow row in list )
			{
				table.Rows.Remove( row );
			}
			return res;
		}
	}
}
