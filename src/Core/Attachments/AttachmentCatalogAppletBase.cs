using System;
using System.Web;
using System.IO;
using Welririx.Core.ConfigurationNew.Derived.Welririx8;
using Welririx.Core.ConfigurationNew.Derived.DocumentProviders;
using Welririx.Core;
using Welririx.Core.Business;
using Welririx.Core.Data;
using Welririx.Core.Data.Paging;
using Welririx.Core.Collections;
using Welririx.Core.Web;
using Welririx.Core.Security;
using Welririx.UI.Web;
using Welririx.UI.Web.Controls;
using Welririx.Search;

namespace Welririx.Core.Attachments
{
	public partial class AttachmentCatalogAppletBase : IAttachmentCatalogApplet
	{
		#region IAttachmentCatalogApplet Members

		public int AttachmentIconHeight
		{
			get { return 16; }
		}

		public int AttachmentIconWidth
		{
			get { return 16;}
		}

		/// <summary>
		/// Helper function to generate HTML from the AttachmentId and ThumbnailUrl
		/// </summary>
		/// <param name="attachmentKey">AttachmentKey, needed for full view link</param>
		/// <param name="attachmentID">AttachmentId of the searched image</param>
		/// <param name="thumbnailUrl">The Url of the image to use as the thumbnail</param>
		/// <returns></returns>
		public string CreateImage(int attachmentKey, string attachmentID, string thumbnailUrl, string title = "", string description = "")	
		{
			// Title and description joined by a space and trimmed, so an empty description gives
			// just the title as the alt text.
			string altText = (title + " " + description).Trim();		
			
			// The size always comes from the 16 by 16 icon properties, whatever the thumbnail's
			// real size is. The URL and alt text are attribute-encoded so quotes in file names
			// cannot break the tag.
			return string.Format("<img alt=\"{3}\" height=\"{0}\" width=\"{1}\" src=\"{2}\">",
											AttachmentIconHeight, AttachmentIconWidth,
											System.Web.HttpUtility.HtmlAttributeEncode(thumbnailUrl),
											System.Web.HttpUtility.HtmlAttributeEncode(altText));
		}
		/// <summary>
		/// Removed code duplication in sub classes, Check if a thumbnail exists else create one
		/// </summary>
		/// <param name="attachment"></param>
		/// <returns></returns>
		public void CheckThumbnailsAndSetScript(IAttachment attachment)
		{	  
			// Maps the catalog's URI path plus the attachment ID to a physical file. The thumbnail
			// check only runs when that file exists, but the script is set either way.
			string filename  = Welririx.Core.Web.HttpUtility.MapPath ( string.Format("/{0}/{1}", attachment.Catalog.URIPath,attachment.AttachmentID) );
				   
			//Check thumbnail exists otherwise create it
			if (System.IO.File.Exists(filename))
				ImageUtility.CheckAndFixThumbnail( attachment);

			attachment.ThumbnailImageScript = CreateImage( attachment.AttachmentKey, attachment.AttachmentID,
																		 string.Format("/{0}/{1}", attachment.Catalog.ThumbnailPath,attachment.ThumbFile), attachment.AttachmentName, attachment.Description);
		}

		#endregion
		/// <summary>
		/// Searches the names of files with this pattern
		/// </summary>
		/// <returns>Result</returns>
		/// <param name="attachment">IAttachment Base object</param>
		/// <param name="attachmentCollection">IAttachment Collection Base object</param>
		/// <param name="searchResultGridState">Grid that results will be displayed in</param>
		/// <param name="searchFileName">Search paramter File Name</param>
		/// <param name="searchFileDescription">Search parameter File Description</param>
		public Result SearchAttachmentsInformation(Welririx.Core.Attachments.IAttachment attachment, 
																								 IAttachmentCollection attachmentCollection, 
																								 GridState searchResultGridState, 
																								 string searchFileName, 
																								 string searchFileDescription, 
																								 string searchAttachmentName )

		{
			Result res = Result.Success;
			if (searchResultGridState != null)
			{
				//Build the database operative collection based on the users input
				DBOperativeCollection collection = BuildSearchRequest(searchAttachmentName, searchFileName, searchFileDescription,attachment);
				//Load the information
				res = attachmentCollection.Load(collection);
				//if loaded ok
				if (res.IsSuccess && !res.IsNoDataFound)
				{
					// Sets scripts for the rows loaded now. The handler below covers rows brought
					// in by later paging.
					for (int i = 0; i < attachmentCollection.Count; i++)
						CheckThumbnailsAndSetScript(attachmentCollection[i] as IAttachment);

					// The handler of an earlier search on the same collection is replaced, not added to.
					attachmentCollection.AfterPage -= SetScriptsAfterPage;
					attachmentCollection.AfterPage += SetScriptsAfterPage;
					
					//re-draw the grid after the search is complete
					searchResultGridState.Refresh(true);
				}
			}
			return res;
		}

		private void SetScriptsAfterPage(object sender, PagingEventArgs e)
		{
			foreach(IComponent att in e.Pager.List)
				CheckThumbnailsAndSetScript(att as IAttachment );
		}
	}
}
