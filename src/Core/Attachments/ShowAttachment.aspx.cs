namespace Welririx.Core.Attachments
{
    #region References
    using System;
    using System.IO;
    using System.Web;
using Welririx.UI.Web.Controls;
    #endregion

    /// <summary>
    /// Streams one attachment into the response. It comes either from local catalog storage by
    /// AttachmentKey, or from EDMS by ParentAppletId plus ReferenceId.
    /// </summary>
    public class ShowAttachment : AttachmentProcessBase
	{
        #region Constants
        private const string DefaultMimeType = "image/jpeg";
        #endregion Constants

        #region Methods

        protected void Page_Load(object sender, System.EventArgs e)
        {
            
        }

        /// <summary>
        /// Initiates the retrieving and outputting of an attachment. This will occur if either the AttachmentKey or
        /// the ParentAppletId and ReferenceId querystring parameters have been supplied.
        /// </summary>
        /// <param name="e">An EventArgs which provides the event data.</param>
        protected override void OnPreRender(System.EventArgs e)
        {
            try
            {
                // 1. Retrieve querystring values
                // ... Key (native)
                int attachmentKey   = GetQueryInteger("AttachmentKey");
                // ... EDMS attributes.
                string parentAppletId = GetQueryString("ParentAppletId");
                string referenceId    = GetQueryString("ReferenceId");

                ServerApplication.LogEntry("Attachments", new Result(0L, ResultSeverity.Information, string.Format("ShowAttachment: OnPreRender: AttachmentKey '{0}', ParentAppletId '{1}', ReferenceId '{2}'.", attachmentKey, parentAppletId, referenceId)));
                //  2. Open a Stream to the image data based on if the image is local in nature (AttachmentKey has been provided) or
                //     has been tracked and registered against EDMS (ParentAppletId and ReferenceId provided).
                Stream imageStream = null;
                try
                {
                    // Stays empty for local files, so OutputToResponseStream sends image/jpeg
                    // whatever the file's real type is.
                    string mimeType = "";
                    // Any positive AttachmentKey selects local storage, and the EDMS parameters
                    // are then ignored. Zero or a negative key falls through to EDMS.
                    if (attachmentKey > 0)
                    {
                        ServerApplication.LogEntry("Attachments", new Result(0L, ResultSeverity.Information, "ShowAttachment: OnPreRender: Determined Local Image."));
                        // Use the attachmentKey to resolve the attachment from local storage
                        imageStream = GetLocalImage(attachmentKey);
                    }
                    else
                    {
                        // Validate the 'tracking' query parameters
                        if (string.IsNullOrEmpty(parentAppletId))
                        {
                            throw new Exception("Unable to retrieve EDMS attachment. The ParentAppletId query key could not be found.");
                        }
                        if (string.IsNullOrEmpty(referenceId))
                        {
                            throw new Exception("Unable to retrieve EDMS attachment. The ReferenceId query key could not be found.");
                        }
    
                        // Otherwise use the parentAppletId and referenceId to resolve the attachment from EDMS storage.
                        ServerApplication.LogEntry("Attachments", new Result(0L, ResultSeverity.Information, "ShowAttachment: OnPreRender: Determined EDMS Image."));
                        imageStream = GetEDMSImage(parentAppletId, referenceId, out mimeType);
                    }

                    ServerApplication.LogEntry("Attachments", new Result(0L, ResultSeverity.Information, string.Format("ShowAttachment: OnPreRender: Outputting image to response stream. mimeType: '{0}'.", mimeType)));
                    // Output the final image to the response stream.
                    OutputToResponseStream(imageStream, mimeType);
                }
                finally
                {
                    // We do not want any loitering streams, so if an image exists we should guarantee we dispose of it.
                    if (imageStream != null)
                    {
                        ServerApplication.LogEntry("Attachments", new Result(0L, ResultSeverity.Information, "ShowAttachment: OnPreRender: Disposing of image stream."));
                        
                        // OutputToResponseStream also disposes this stream. Stream.Dispose
                        // tolerates repeated calls. This block still matters when an exception
                        // occurs before output.
                        imageStream.Dispose();
                    }
                }
            }
			catch( FileNotFoundException ex )
			{
				// A missing file reports only its message, which holds the URL rather than the
				// physical path.
				ClearResponse();
				WriteToResponse( ex.Message );
				CloseResponse();
				ServerApplication.LogEntry("Attachments", new Result(-1L, ResultSeverity.Severe, ex));
			}
            catch (Exception ex) when (!(ex is System.Threading.ThreadAbortException))
            {
                ClearResponse();
                WriteToResponse(ex.Message + "\r\nSee application log for further details.");
                CloseResponse();

                ServerApplication.LogEntry("Attachments", new Result(-1L, ResultSeverity.Severe, ex));
            }
            
        }

        private Stream GetLocalImage(int attachmentKey)
        {
            Stream output = null;
            IAttachment  attachment = ServerApplication.NewComponent<IAttachment>();
            attachment.AttachmentKey = attachmentKey;
            Result loadResult = attachment.LoadByKey();

            ServerApplication.LogEntry("Attachments", new Result(0L, ResultSeverity.Information, "ShowAttachment: GetLocalImage: Loaded attachment record."));
         
            if (loadResult.IsSuccess && !loadResult.IsNoDataFound)
            {
                // For example, URIPath "docs" and AttachmentID "a.pdf" give "/docs/a.pdf", which
                // is then mapped to a physical path.
                string attachmentUrl = string.Format("/{0}/{1}", attachment.Catalog.URIPath, attachment.AttachmentID);
                string attachmentPath = Welririx.Core.Web.HttpUtility.MapPath(attachmentUrl);

                ServerApplication.LogEntry("Attachments", new Result(0L, ResultSeverity.Information, string.Format("ShowAttachment: GetLocalImage: Saving to stream. Path: '{0}'.", attachmentPath)));

                if (!File.Exists(attachmentPath))
                {
                    // Thrown as FileNotFoundException so that OnPreRender's dedicated handler
                    // reports it.
                    throw new FileNotFoundException(string.Format("Unable to find attachment. Url: {0}", attachmentUrl), attachmentUrl);
                }

                output = File.OpenRead(attachmentPath);
            }
            else
            {
                // A load that succeeds but finds no data reports the key. A failed load reports
                // its own description.
                throw new Exception(loadResult.IsSuccess ? string.Format("Unable to find attachment. Key: {0}", attachmentKey) : loadResult.Description);
            }
            return output;
        }


		private Stream GetEDMSImage(string parentAppletId, string referenceId, out string mimeType)
		{
            CmdAttachmentsIdToUriMap map = new CmdAttachmentsIdToUriMap(parentAppletId);
            // new Guid throws FormatException when referenceId is not a GUID; OnPreRender's
            // general handler reports it.
            AttachmentUriReference attachUri = map.Get(new Guid(referenceId));
            
			mimeType = attachUri.MimeType;
            return GetStreamFromUri(attachUri.Uri);
        }

		/// <summary>
		/// A null stream leaves the response untouched.
		/// </summary>
		private void OutputToResponseStream( Stream imageStream, string mimeType )
		{
			if (imageStream!=null)
			{
				// Clears anything already buffered so the body holds only the attachment bytes.
				ClearResponse();

                
                // Content type cannot be an empty or null string, if it is attempted to be set to one of these values
                // the response content type will be left unchanged. Additionally, some browsers are quite sensitive
                // about valid mime type being set (particularly Chrome)
                string mimeTypeUsed = !string.IsNullOrWhiteSpace(mimeType) ? mimeType : DefaultMimeType;
				Response.ContentType = mimeTypeUsed;
                ServerApplication.LogEntry("Attachments", new Result(0L, ResultSeverity.Information, string.Format("ShowAttachment: OutputToResponseStream: Content Type '{0}'.", mimeTypeUsed)));
			    
				try
				{
					// Copies from the stream's current position. A file from File.OpenRead starts
					// at 0.
					imageStream.CopyTo(Response.OutputStream);
					ServerApplication.LogEntry("Attachments", new Result(0L, ResultSeverity.Information, "ShowAttachment: OutputToResponseStream: CloseResponse called (Flush & Close)."));
				    CloseResponse();
				}
				finally
				{
					imageStream.Dispose();
				}
			}
		}

        #endregion Methods
    }
}
