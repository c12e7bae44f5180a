/*
 * Edits one attachment record in a modal window. InitView creates the attachment component,
 * registers it in CompList under "Attachment", loads it by key and opens EditAttachment.aspx.
 * InitialLoad later fetches the same component to show its thumbnail. DefaultSaveRule fetches it
 * again to save it in a transaction and close the window with the attachment key. The shared
 * CompList entry links these steps, so InitView must run first.
 */
namespace Welririx.Core.Attachments
{
	using System;

	using Welririx.Core;
	using Welririx.Core.Business;
	using Welririx.UI.Web;
	using Welririx.UI.Web.Controls;

	public class EditAttachmentApplet : ChildVisualApplet
	{
		/// <summary>
		/// Id under which InitView registers the attachment in CompList and the other methods look
		/// it up again.
		/// </summary>
		const string m_Attachment = "Attachment";
	
		override protected string PageUrl
		{
			get
			{
				return PagePath + "/EditAttachment.aspx";
			}
		}

		/// <summary>
		/// Results are joined with +=, so a commit or rollback result is added to the update result
		/// rather than replacing it. If no attachment is registered, nothing is saved and Success
		/// is returned.
		/// </summary>
		public override Result DefaultSaveRule()
		{
			Result result = Result.Success;

			IAttachment attachment = (IAttachment)CompList.GetByID( m_Attachment );
			if (attachment != null)
			{
				result = attachment.BeginTransaction( "Edit Attachment");
				if(result.IsSuccess)
				{
					result = attachment.Update();
				}
				if(result.IsSuccess)
				{
					result += attachment.CommitTransaction("Edit Attachment");				
					CloseModalView(false,attachment.AttachmentKey);
				}
				else
				{
					result += attachment.RollBackTransaction("Edit Attachment");
				}	
			}

			return result;
		}

		protected override void CleanUpStateSettings()
		{
			base.CleanUpStateSettings();
		}

		protected override Result InitialLoad()
		{
			Result result = Result.Success;
			IAttachment attachment = (IAttachment)CompList.GetByID( m_Attachment );
			Label label = (Label)FindControl("lAttachment");
			// A missing label or a missing attachment leaves the label text unchanged.
			if (label!=null && attachment!=null)
			{
				label.Text = CreateImage(attachment);
			}
			return result;
		}

		public override Result InitView( object key )
		{
			Result result = Result.Success;
			IAttachment attachment = (IAttachment)NewComponent("Welririx.Core.Attachments.Attachment");
			if (attachment!=null)
			{
				CompList.Add( attachment, m_Attachment );
				// The key is unboxed directly, so it must be a boxed int; any other type throws
				// InvalidCastException.
				attachment.AttachmentKey = (int)key;
				result = attachment.LoadByKey();
			}	
			string title = string.Empty;
			result += ServerApplication.Strings.LoadLocalString( ref title, "EditAttachmentWindowTitle" );
			// The title lookup and the window opening run whether or not the load succeeded; their
			// results are added to the load result.
			result += OpenModalWindow(PagePath + "/EditAttachment.aspx", 590, 311, title);
			return result;

		}

		private string CreateImage(IAttachment attachment)
		{
			// Encodes '#' as %23 so the browser does not read the rest of the name as a URL
			// fragment; the encoded name is written back to ThumbFile.
			attachment.ThumbFile = attachment.ThumbFile.Replace("#","%23");
			string thumbPath = Page.CreateRelativeUri(new string[]{"/" , attachment.Catalog.ThumbnailPath, attachment.ThumbFile});


			// The markup is a fixed 120x90 image tag, and it is assigned straight to the label
			// text.
			return "<img height=\"90\" width=\"120\" src=\""+thumbPath+"\">";
			

		}



		

	}
}
