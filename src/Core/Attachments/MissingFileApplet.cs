/*
 * Shows the user why an attachment's file could not be opened. InitView loads the attachment by
 * key, stores it in state under "Attachment", and opens MissingFile.aspx only when the record was
 * found. InitialLoad then reads the same state value and checks the catalog directory and the file
 * on disk. It fills the page's edit boxes with a localized reason, the physical path, the file id,
 * the name and the URL. CleanUpStateSettings removes the state value when the view ends.
 */
namespace Welririx.Core.Attachments
{
	using System;
	using Welririx.Core;
	using Welririx.UI.Web;
	using Welririx.Core.Business;
	using Welririx.UI.Web.Controls;
	using System.IO;
	
	public class MissingFileApplet : ChildVisualApplet
	{
		private const string ATTACHMENTMONIKER = "Welririx.Core.Attachments.Attachment";
		private const string ATTACHMENT = "Attachment";
		public MissingFileApplet()
		{
		}

		protected override string PageUrl 
		{
			get
			{
				return PagePath + "/MissingFile.aspx";
			}
		}

		protected override Result InitialLoad()
		{
			Result result = Result.Success;

			result = base.InitialLoad();
			EditBox tbError = (EditBox)FindControl("ebError");
			EditBox tbPath = (EditBox)FindControl("ebPath");
			EditBox tbAttName = (EditBox)FindControl("ebAttachmentName");
			EditBox tbFile = (EditBox)FindControl("ebFile");
			EditBox tbURL = (EditBox)FindControl("ebURL");

			// Only ebError is tested; the other four boxes must exist on the page whenever it
			// does.
			if( tbError != null )
			{
				IAttachment attach = (IAttachment)GetStateValue(ATTACHMENT);
				// Three cases are checked in order. A missing catalog directory gives
				// DirectoryExists. A present directory with a missing file gives FileExists. When
				// both exist, the result is UnknownError.
				if(attach != null)
				{
					// find out why file was missing
					// check to see if directory exists
					if( Directory.Exists(attach.Catalog.PhysicalPath))
					{
						// now check if file exists
						if( File.Exists( Path.Combine(attach.Catalog.PhysicalPath,attach.AttachmentID) ) )
						{
							// tell user that it might be a permission or disk corruption problem
							tbError.Text = LoadLocalString( "UnknownError" );
						}
						else
						{
							// tell user that file does not exist
							tbError.Text = LoadLocalString( "FileExists" );
						}
					}
					else
					{
						// this is a mis--configuration problem with catalog
						tbError.Text = LoadLocalString( "DirectoryExists" );
					}

					// load other values
					tbPath.Text = attach.Catalog.PhysicalPath;
					tbFile.Text = attach.AttachmentID;
					tbAttName.Text = attach.AttachmentName;
					// Prefixes ~ to the relative URI joined from the catalog URI path and the
					// attachment id, giving an app-relative URL.
					tbURL.Text = "~" + Page.CreateRelativeUri( new string[]{"/",attach.Catalog.URIPath,attach.AttachmentID} );

				}
			}
			return result;
		}


		public override Result InitView( object AttachmentKey )
		{
			Result result = Result.Success;
			try
			{
				IAttachment attach = (IAttachment)NewComponent( ATTACHMENTMONIKER );

				if( attach != null )
				{
					attach.AttachmentKey = (int)AttachmentKey;
					result = attach.LoadByKey();				
					// The attachment goes into state even when the load fails or finds no data;
					// the window is opened only for a found record.
					SaveStateValue(ATTACHMENT, attach);

					if( result.IsSuccess && !result.IsNoDataFound )
					{
						// Registered under the key's string form, so key 42 becomes "42".
						CompList.Add( attach, AttachmentKey.ToString() );				
						result = OpenModalWindow( PageUrl, 650, 216, LoadLocalString("MissingAttachment") );
					}
				}
			}
			catch( Exception ex )
			{
				// Exceptions, including a failed (int) cast of the key, are shown in an error box,
				// and the current result is still returned.
				OpenErrorBox( ex );
			}
			return result;
		}

		protected override void CleanUpStateSettings()
		{
			base.CleanUpStateSettings ();
			// Removed after the base cleanup so the stored attachment does not carry over past
			// this view.
			ClearStateValue(ATTACHMENT);
		}
	}
}
