namespace Welririx.Core.Attachments
{
	using System;

	using Welririx.Core;
	using Welririx.Core.Business;
	using Welririx.UI.Web;
	using Welririx.UI.Web.Controls;

	public class EditAttachmentApplet : ChildVisualApplet
	{
		const string m_Attachment = "Attachment";
	
		override protected string PageUrl
		{
			get
			{
				return PagePath + "/EditAttachment.aspx";
			}
		}

		public override Result DefaultSaveRule()
		{
			Result Result = Result.Success;

			IAttachment attachment = (IAttachment)CompList.GetByID( m_Attachment );
			if (attachment != null)
			{
				Result = attachment.BeginTransaction( "Edit Attachment");
				if(Result.IsSuccess)
				{
					Result = attachment.Update();
				}
				if(Result.IsSuccess)
				{
					Result += attachment.CommitTransaction("Edit Attachment");				
					CloseModalView(false,attachment.AttachmentKey);
				}
				else
				{
					Result += attachment.RollBackTransaction("Edit Attachment");
				}	
			}

			return Result;
		}

		protected override void CleanUpStateSettings()
		{
			base.CleanUpStateSettings();
		}

		protected override Result InitialLoad()
		{
			Result Result = Result.Success;
			IAttachment attachment = (IAttachment)CompList.GetByID( m_Attachment );
			Label label = (Label)FindControl("lAttachment");
			if (label!=null && attachment!=null)
			{
				label.Text = CreateImage(attachment);
			}
			return Result;
		}

		public override Result InitView( object key )
		{
			Result Result = Result.Success;
			IAttachment attachment = (IAttachment)NewComponent("Welririx.Core.Attachments.Attachment");
			if (attachment!=null)
			{
				CompList.Add( attachment, m_Attachment );
				attachment.AttachmentKey = (int)key;
				Result = attachment.LoadByKey();
			}	
			string title = string.Empty;
			Result += ServerApplication.Strings.LoadLocalString( ref title, "EditAttachmentWindowTitle" );
			Result += OpenModalWindow(PagePath + "/EditAttachment.aspx", 590, 311, title);
			return Result;

		}

		private string CreateImage(IAttachment attachment)
		{
			attachment.ThumbFile = attachment.ThumbFile.Replace("#","%23");
			string thumbPath = Page.CreateRelativeUri(new string[]{"/" , attachment.Catalog.ThumbnailPath, attachment.ThumbFile});


			string output="<img height=\"90\" width=\"120\" src=\""+thumbPath+"\">";

			return output;
			

		}



		

	}
}
