/*
 * Answers a download request either by turning query-string text into a file or by streaming a
 * stored attachment back to the client. OnLoad picks the path. An attachment is found either by a
 * numeric key, which resolves to a file on disk, or by a parent applet id and reference GUID,
 * which resolve to a URI that is then opened. Every path ends in OutputToResponseStream, which
 * sets headers, copies the stream and disposes it. Any failure is logged and its message becomes
 * the response body.
 */
namespace Welririx.Core.Attachments
{
    using System;
    using System.Web;
    using System.Web.Security;
    using System.Web.UI;
    using System.Web.UI.WebControls;
    using System.Web.UI.WebControls.WebParts;
    using System.Web.UI.HtmlControls;
    using Welririx.Core;
    using Welririx.UI.Web.Controls;
    using System.IO;

    /// <summary>
    /// Serves external document attachment(s) from documentmanagement via HTTP in a chunked
    /// manner to prevent heap memory
    /// </summary>
    public partial class DownloadAttachment : AttachmentProcessBase
    {
        protected void Page_Load(object sender, EventArgs e)
        {
        }

        protected override void OnLoad(System.EventArgs e)
        {
            try
            {
                if (IsGridExport())
                {
                    ExportGrid();
                }
                else
                {
                    DownloadAttachmentFile();
                }
            }
            catch (FileNotFoundException ex)
            {
                ServerApplication.LogEntry("Attachments", new Result(-1, ResultSeverity.Bug, ex));
                ClearResponse();
                WriteToResponse(ex.Message);
                CloseResponse();
            }
            catch (Exception ex)
            {
                ServerApplication.LogEntry("Attachments", new Result(-1, ResultSeverity.Bug, ex));
                ClearResponse();
                WriteToResponse(ex.Message + "\r\nSee application log for further details.");
                CloseResponse();
            }
        }

        /// <summary>
        /// Both keys must hold non-whitespace text. With a filename but a blank data value, the
        /// request falls through to the attachment path.
        /// </summary>
        private bool IsGridExport()
        {
            return !String.IsNullOrWhiteSpace(GetQueryString("data")) && !String.IsNullOrWhiteSpace(GetQueryString("filename"));
        }

        private void ExportGrid()
        {
            string filename = GetQueryString("filename");
            string data = GetQueryString("data");

            // The text is sent as UTF-8 bytes. Because a MemoryStream can seek, this export always
            // gets a Content-Length header and is always sent as an attachment.
            byte[] bytes = System.Text.Encoding.UTF8.GetBytes(data);

            OutputToResponseStream(new MemoryStream(bytes), filename, true);
        }

        private void DownloadAttachmentFile()
        {
            int attachmentKey = this.GetQueryInteger("AttachmentKey");
            string parentAppletId = this.GetQueryString("ParentAppletId");
            string referenceId = this.GetQueryString("ReferenceId");
            string showOpenDialog = this.GetQueryString("showOpenDialog");

            // The dialog is shown unless showOpenDialog is present and non-empty, in which case
            // Converter decides.
            bool openDialog = true;

            if (!String.IsNullOrEmpty(showOpenDialog))
            {
                openDialog = Converter.StringToBoolean(showOpenDialog);
            }

            
            Stream dataContainer = null;
            string displayName = "";

            // A positive key selects the local attachment. Otherwise both EDMS query keys are
            // required, and a missing one raises an exception that OnLoad reports to the client.
            if (attachmentKey > 0)
            {
                dataContainer = this.GetLocalDocument(attachmentKey, out displayName);
            }
            else
            {
                if (String.IsNullOrEmpty(parentAppletId))
                {
                    throw new Exception("Unable to retrieve EDMS attachment. The ParentAppletId query key could not be found.");
                }

                if (String.IsNullOrEmpty(referenceId))
                {
                    throw new Exception("Unable to retrieve EDMS attachment. The ReferenceId query key could not be found.");
                }

                dataContainer = this.GetEDMSDocument(parentAppletId, referenceId, out displayName);
            }

            this.OutputToResponseStream(dataContainer, displayName, openDialog);
        }

        private Stream GetLocalDocument(int attachmentKey, out string displayName)
        {
            // The caller owns the opened stream. OutputToResponseStream disposes it once it has
            // been copied.
            Stream dataContainer = null;
            displayName = "";
            IAttachment attachment = ServerApplication.NewComponent<IAttachment>();
            attachment.AttachmentKey = attachmentKey;
            Result opResult = attachment.LoadByKey();

            // A successful load that found no row is treated as a missing attachment and gets the
            // key message. A failed load reports its own description instead.
            if (opResult.IsSuccess && !opResult.IsNoDataFound)
            {
                // For example, a catalog URIPath of "docs" and an AttachmentID of 42 give
                // "/docs/42", which is then mapped to a physical path.
                string vPath = string.Format("/{0}/{1}", attachment.Catalog.URIPath, attachment.AttachmentID);
                string filename = Welririx.Core.Web.HttpUtility.MapPath(vPath);

                if (!File.Exists(filename))
                {
                    throw new FileNotFoundException(string.Format("Unable to find attachment. Url: {0}", vPath), vPath);
                }

                displayName = System.Web.HttpUtility.UrlEncode(Path.GetFileName(filename));
                dataContainer = File.OpenRead(filename);
            }
            else
            {
                throw new Exception(opResult.IsSuccess ? string.Format("Unable to find attachment. Key: {0}", attachmentKey) : opResult.Description);
            }

            return dataContainer;
        }

        private Stream GetEDMSDocument(string parentAppletId, string referenceId, out string displayName)
        {
            CmdAttachmentsIdToUriMap appIDToUriRef = new CmdAttachmentsIdToUriMap(parentAppletId);
            // A referenceId that is not a valid GUID makes the Guid constructor throw. The general
            // handler in OnLoad then writes that message.
            AttachmentUriReference FileURLRef = appIDToUriRef.Get(new System.Guid(referenceId));
            displayName = System.Web.HttpUtility.UrlEncode(FileURLRef.DisplayName);
            return this.GetStreamFromUri(FileURLRef.Uri);
        }

        private void OutputToResponseStream(System.IO.Stream data, string suggestedFileName, bool showOpenDialog)
        {
            // A null stream produces no output at all from this method.
            if (data != null)
            {
                this.ClearResponse();

                this.Response.ContentType = "application/octet-stream";
                // With showOpenDialog true and the name "a.pdf", the header is
                // "attachment;filename=a.pdf". With it false, "inline;" replaces "attachment;".
                this.Response.AppendHeader("Content-Disposition", (showOpenDialog ? "attachment;" : "inline;") + "filename=" + suggestedFileName);

                // Content-Length is only sent for seekable streams such as file or memory streams.
                // A non-seekable URI stream goes out without it.
                if (data.CanSeek)
                {
                    this.Response.AppendHeader("Content-Length", data.Length.ToString());
                }

                try
                {
                    data.CopyTo(this.Response.OutputStream);
                    this.CloseResponse();
                }
                finally
                {
                    if (data != null)
                    {
                        data.Dispose();
                    }
                }
            }
        }
    }
}
