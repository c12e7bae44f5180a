namespace Welririx.Core.Attachments
{
    public partial class DownloadAttachment
    {
        protected global::System.Web.UI.HtmlControls.HtmlForm frmDownload;
    }
}
