/*
 * Checks three core services against the site's own files and a temp folder: the localized strings
 * lookup (each key the attachment code asks for, filling of placeholders, and a failed lookup
 * leaving the ref value alone), thumbnail creation for images and for other files, and the log
 * writer's one-line-per-entry format. Each test instance gets its own GUID-named folder under the
 * temp path. The constructor creates that folder and Dispose deletes it recursively, so thumbnail
 * files written by one test are gone before the next one runs.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using Welririx.Core;
using Welririx.Core.Attachments;
using Xunit;

namespace Welririx.Tests
{
	public class CoreServicesTests : IDisposable
	{
		/// <summary>
		/// The GUID's "N" format gives 32 hex digits with no dashes, so the name is one plain path
		/// segment and differs for each test instance.
		/// </summary>
		private readonly string _dir = Path.Combine(Path.GetTempPath(), "welririx-core-" + Guid.NewGuid().ToString("N"));

		public CoreServicesTests()
		{
			Directory.CreateDirectory(_dir);
		}

		public void Dispose()
		{
			Directory.Delete(_dir, true);
		}

		[Fact]
		public void EveryStringTheCodeAsksForExistsAndPlaceholdersAreFilled()
		{
			foreach (string key in new[] { "DuplicateAttachments", "InsufficientAccess", "MaxFileAttachmentLength", "InvalidCatalog",
				"CreateAttachments", "DeleteAttachments", "LinkedAttachmentCatalog", "LinkedAttachments", "AttachmentLinkage",
				"DuplicateAttachmentCatalog", "CreateAttachment", "CatalogPopupApplet_AttachmentExists", "EditAttachmentWindowTitle",
				"UnknownError", "FileExists", "DirectoryExists", "MissingAttachment" })
			{
				string text = null;
				Assert.True(ServerApplication.Strings.LoadLocalString(ref text, key).IsSuccess, key);
				Assert.False(string.IsNullOrWhiteSpace(text), key);
			}
			string message = "";
			// "CAT-7" fills the string's placeholder; the assert only proves that the value
			// appears somewhere in the result, not where.
			ServerApplication.Strings.LoadLocalString(ref message, null, "LinkedAttachmentCatalog", "CAT-7");
			Assert.Contains("CAT-7", message);
			string linkage = string.Format(ServerApplication.Strings.LoadLocalString("AttachmentLinkage"), "T1", "C1", 42);
			Assert.Contains("T1", linkage);
			Assert.Contains("42", linkage);
			// The ref value starts non-null because a lookup of an unknown key must fail without
			// overwriting it.
			string missing = "kept";
			Assert.False(ServerApplication.Strings.LoadLocalString(ref missing, "NoSuchString").IsSuccess);
			Assert.Equal("kept", missing);
		}

		[Fact]
		public void ImageGetsAScaledGraphicThumbnailAndOtherFilesAPlaceholder()
		{
			using (Bitmap photo = new Bitmap(400, 200))
				photo.Save(Path.Combine(_dir, "photo.png"));
			File.WriteAllText(Path.Combine(_dir, "notes.txt"), "text");

			string thumb = null;
			bool isGraphic = false;
			// The 400x200 image fitted into a 64x64 box keeps its 2:1 ratio and comes out 64x32,
			// and the thumbnail name carries "tng" after its last underscore.
			Assert.True(ImageUtility.CreateThumbnail(_dir + "/", "photo.png", 64, 64, ref thumb, ref isGraphic));
			Assert.True(isGraphic);
			Assert.Contains("tng", thumb.Substring(thumb.LastIndexOf('_') + 1));
			using (Image image = Image.FromFile(Path.Combine(_dir, thumb)))
				Assert.Equal(new Size(64, 32), image.Size);

			// A text file still gets a thumbnail file on disk, but isGraphic is false and its name
			// lacks the graphic marker; a source that does not exist makes the call return false.
			Assert.True(ImageUtility.CreateThumbnail(_dir + "/", "notes.txt", 64, 64, ref thumb, ref isGraphic));
			Assert.False(isGraphic);
			Assert.DoesNotContain("tng", thumb.Substring(thumb.LastIndexOf('_')));
			Assert.True(File.Exists(Path.Combine(_dir, thumb)));
			Assert.False(ImageUtility.CreateThumbnail(_dir + "/", "gone.png", 64, 64, ref thumb, ref isGraphic));
			// The extension check ignores case, so "A.JPEG" counts as a graphic.
			Assert.True(ImageUtility.IsKnownGraphicType("A.JPEG"));
			Assert.False(ImageUtility.IsKnownGraphicType("a.pdf"));
		}

		[Fact]
		public void LogEntryAppendsOneLinePerEntry()
		{
			string marker = Guid.NewGuid().ToString("N");
			// The GUID marker keeps the line from matching an earlier run's entry. The embedded
			// newline must come out as a space so that the entry stays on one line, and EndsWith
			// skips the leading fields that the test does not control.
			ServerApplication.LogEntry("CoreServicesTests", ResultSeverity.Info, 7, "first line\nsecond " + marker);
			string line = File.ReadAllLines(ServerApplication.AppDataPath(Path.Combine("log", "welririx.log"))).Last();
			Assert.EndsWith("\tInfo\tCoreServicesTests\t7\tfirst line second " + marker, line);
		}
	}
}
