using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;

namespace Welririx.Core.Attachments
{
	/// <summary>
	/// Thumbnails of attachment files, written as PNG files into the catalog's thumbnail folder:
	/// "&lt;name&gt;_&lt;ext&gt;tng.png" shows an image (JPEG, PNG, GIF, BMP) scaled down (the "tng"
	/// after the last "_" is what the catalog screens take for a graphic), and
	/// "&lt;name&gt;_&lt;ext&gt;ico.png" is a blank placeholder for any other file.
	/// </summary>
	public static class ImageUtility
	{
		private const int DefaultSize = 64;
		private static readonly string[] GraphicExtensions = { ".jpg", ".jpeg", ".png", ".gif", ".bmp" };

		public static bool IsKnownGraphicType(string fileName)
		{
			return Array.IndexOf(GraphicExtensions, Path.GetExtension(fileName ?? "").ToLowerInvariant()) >= 0;
		}

		/// <summary>
		/// Writes the thumbnail of the file beside it (the catalog keeps its thumbnails in its own
		/// folder); false when the file does not exist.
		/// </summary>
		public static bool CreateThumbnail(string path, string fileName, int width, int height, ref string thumbFile, ref bool isGraphic)
		{
			string source = Path.Combine(path ?? "", fileName);
			if (!File.Exists(source))
				return false;
			thumbFile = null;
			isGraphic = WriteThumbnail(source, Path.GetDirectoryName(source), width, height, ref thumbFile);
			return true;
		}

		/// <summary>
		/// Makes the attachment's thumbnail again when its file exists and the thumbnail does not;
		/// an EDMS attachment (its AttachmentID is a document URI) has no file here.
		/// </summary>
		public static void CheckAndFixThumbnail(IAttachment attachment, int width, int height)
		{
			IAttachmentsCatalog catalog = attachment.Catalog;
			if (catalog.Provider != "Fileserver Provider")
				return;
			string source = Welririx.Core.Web.HttpUtility.MapPath("/" + catalog.URIPath + "/" + attachment.AttachmentID);
			string folder = Welririx.Core.Web.HttpUtility.MapPath("/" + catalog.ThumbnailPath + "/");
			if (!File.Exists(source))
				return;
			if (!string.IsNullOrEmpty(attachment.ThumbFile) && File.Exists(Path.Combine(folder, attachment.ThumbFile)))
				return;
			string thumbFile = attachment.ThumbFile;
			WriteThumbnail(source, folder, width, height, ref thumbFile);
			attachment.ThumbFile = thumbFile;
		}

		public static void CheckAndFixThumbnail(IAttachment attachment)
		{
			CheckAndFixThumbnail(attachment, DefaultSize, DefaultSize);
		}

		// Writes the thumbnail of source into folder under thumbFile, or when that is empty under a
		// name made from the source's; true when the thumbnail shows the image itself.
		private static bool WriteThumbnail(string source, string folder, int width, int height, ref string thumbFile)
		{
			width = width > 0 ? width : DefaultSize;
			height = height > 0 ? height : DefaultSize;
			Image image = LoadImage(source);
			if (string.IsNullOrEmpty(thumbFile))
				thumbFile = Path.GetFileNameWithoutExtension(source) + "_" + Path.GetExtension(source).TrimStart('.').ToLowerInvariant()
					+ (image != null ? "tng.png" : "ico.png");
			double scale = image == null ? 1 : Math.Min(1.0, Math.Min((double)width / image.Width, (double)height / image.Height));
			using (Bitmap thumb = image == null ? new Bitmap(width, height)
				: new Bitmap(Math.Max(1, (int)(image.Width * scale)), Math.Max(1, (int)(image.Height * scale))))
			{
				using (Graphics g = Graphics.FromImage(thumb))
				{
					g.Clear(Color.WhiteSmoke);
					if (image != null)
					{
						g.InterpolationMode = InterpolationMode.HighQualityBicubic;
						g.DrawImage(image, 0, 0, thumb.Width, thumb.Height);
						image.Dispose();
					}
				}
				Directory.CreateDirectory(folder);
				thumb.Save(Path.Combine(folder, thumbFile), ImageFormat.Png);
			}
			return image != null;
		}

		private static Image LoadImage(string source)
		{
			if (!IsKnownGraphicType(source))
				return null;
			try
			{
				return Image.FromFile(source);
			}
			catch (OutOfMemoryException)
			{
				// GDI+ reports a file it cannot decode this way; it gets the placeholder.
				return null;
			}
		}
	}
}
