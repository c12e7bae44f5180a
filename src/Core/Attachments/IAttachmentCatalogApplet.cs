/*
 * Declares what an attachment catalog component must expose: icon width and height, image markup
 * built from an attachment's key, ID, thumbnail URL, title and description, a thumbnail check, and
 * a search over an attachment collection filtered by file name, description and attachment name.
 */
using Welririx.Core.Data;
using Welririx.UI.Web.Controls;

namespace Welririx.Core.Attachments
{
    public interface IAttachmentCatalogApplet
    {
        int AttachmentIconHeight
        {
            get;
        }

        int AttachmentIconWidth
        {
            get;
        }

        string CreateImage(int attachmentKey, string attachmentID, string thumbnailUrl, string title, string description);

        void CheckThumbnailsAndSetScript(IAttachment attachment);

        Result SearchAttachmentsInformation(IAttachment attachment,
                              IAttachmentCollection attachmentCollection,
                              GridState searchResultGridState,
                              string searchFileName,
                              string searchFileDescription,
                              string searchAttachmentName);

        DBOperativeCollection BuildSearchRequest(string attachmentName, string fileName, string description, IAttachment attachment);
    }
}
