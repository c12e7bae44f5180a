using System;
using System.Drawing;
using System.IO;
using System.Linq;
using Welririx.Core;
using Welririx.Core.Attachments;
using Welririx.Core.ConfigurationNew.Derived.DocumentProviders;
using Xunit;

namespace Welririx.Tests
{
	public class CoreServicesTests : IDisposable
	{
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
			ServerApplication.Strings.LoadLocalString(ref message, null, "LinkedAttachmentCatalog", "CAT-7");
			Assert.Contains("CAT-7", message);
			string linkage = string.Format(ServerApplication.Strings.LoadLocalString("AttachmentLinkage"), "T1", "C1", 42);
			Assert.Contains("T1", linkage);
			Assert.Contains("42", linkage);
			string missing = "kept";
			Assert.False(ServerApplication.Strings.LoadLocalString(ref missing, "NoSuchString").IsSuccess);
			Assert.Equal("kept", missing);
		}

		[Fact]
		public void SavedProviderListIsSeenByANewCloneAndTheFileProviderIsNotEdms()
		{
			Assert.Contains(ServerApplication.DocumentProviders.Config.List.DocumentProviders,
				p => p.Name == "Fileserver Provider" && p.Type != "EDMS");
			string file = Path.Combine(_dir, "DocumentProviders.xml");
			File.Copy(ServerApplication.AppDataPath("DocumentProviders.xml"), file);

			DocumentProvidersConfig clone = new DocumentProvidersConfig(file).CreateWritableClone();
			DocumentProviderElement added = clone.Config.List.Add("Folder EDMS");
			added.Type = "EDMS";
			added.SearchFormulaKey = 5;
			Assert.DoesNotContain(new DocumentProvidersConfig(file).Config.List.DocumentProviders, p => p.Name == "Folder EDMS");
			clone.Save("test");

			DocumentProviderElement seen = new DocumentProvidersConfig(file).CreateWritableClone().Config.List.DocumentProviders.Single(p => p.Name == "Folder EDMS");
			Assert.Equal("EDMS", seen.Type);
			Assert.Equal(5, seen.SearchFormulaKey);

			clone.Config.List.Remove(seen);
			clone.Save("test");
			Assert.Equal(new[] { "Fileserver Provider" }, new DocumentProvidersConfig(file).Config.List.DocumentProviders.Select(p => p.Name));
		}

		[Fact]
		public void UniqueFileNameCountsUpBesideTheTakenName()
		{
			string taken = Path.Combine(_dir, "report.pdf");
			File.WriteAllText(taken, "x");
			Assert.Equal("report_1.pdf", new Welririx.Core.Utils.FileUtils().GetUniqueFileName(taken));
			File.WriteAllText(Path.Combine(_dir, "report_1.pdf"), "x");
			Assert.Equal("report_2.pdf", new Welririx.Core.Utils.FileUtils().GetUniqueFileName(taken));
		}

		[Fact]
		public void ImageGetsAScaledGraphicThumbnailAndOtherFilesAPlaceholder()
		{
			using (Bitmap photo = new Bitmap(400, 200))
				photo.Save(Path.Combine(_dir, "photo.png"));
			File.WriteAllText(Path.Combine(_dir, "notes.txt"), "text");

			string thumb = null;
			bool isGraphic = false;
			Assert.True(ImageUtility.CreateThumbnail(_dir + "/", "photo.png", 64, 64, ref thumb, ref isGraphic));
			Assert.True(isGraphic);
			Assert.Contains("tng", thumb.Substring(thumb.LastIndexOf('_') + 1));
			using (Image image = Image.FromFile(Path.Combine(_dir, thumb)))
				Assert.Equal(new Size(64, 32), image.Size);

			Assert.True(ImageUtility.CreateThumbnail(_dir + "/", "notes.txt", 64, 64, ref thumb, ref isGraphic));
			Assert.False(isGraphic);
			Assert.DoesNotContain("tng", thumb.Substring(thumb.LastIndexOf('_')));
			Assert.True(File.Exists(Path.Combine(_dir, thumb)));
			Assert.False(ImageUtility.CreateThumbnail(_dir + "/", "gone.png", 64, 64, ref thumb, ref isGraphic));
			Assert.True(ImageUtility.IsKnownGraphicType("A.JPEG"));
			Assert.False(ImageUtility.IsKnownGraphicType("a.pdf"));
		}

		[Fact]
		public void ConvertersReadWhatQueryStringsAndGridsHandThem()
		{
			Assert.Equal(0, Converter.CastToInt(""));
			Assert.Equal(0, Converter.CastToInt(null));
			Assert.Equal(0, "abc".CastToInt());
			Assert.Equal(12, " 12".CastToInt());
			Assert.Equal(12, ((object)12L).CastToInt());
			Assert.True(Converter.StringToBoolean("True"));
			Assert.True(Converter.StringToBoolean("1"));
			Assert.False(Converter.StringToBoolean("false"));
			Assert.False(Converter.StringToBoolean(""));
		}

		[Fact]
		public void UrlsJoinWithOneSlashAndMapUnderTheSiteRoot()
		{
			Assert.Equal("/App_Data/EDMS/Upload", Welririx.Core.Web.HttpUtility.UrlCombine("/", ServerApplication.SysConfig.Config.Attachments.TemporaryEDMSUploadUrl));
			Assert.Equal("/Core/x.aspx?a=1", Welririx.Core.Web.HttpUtility.PrependApplicationPathToUrl("/Core/x.aspx?a=1"));
			Assert.Equal(Path.Combine(ServerApplication.SiteRoot, "Attachments", "Cat", "a.png"), Welririx.Core.Web.HttpUtility.MapPath("/Attachments/Cat/a.png"));
			Assert.Contains("exe", ServerApplication.SysConfig.Config.Attachments.GetBlockedExtensions());
		}

		[Fact]
		public void LogEntryAppendsOneLinePerEntry()
		{
			string marker = Guid.NewGuid().ToString("N");
			ServerApplication.LogEntry("CoreServicesTests", ResultSeverity.Info, 7, "first line\nsecond " + marker);
			string line = File.ReadAllLines(ServerApplication.AppDataPath(Path.Combine("log", "welririx.log"))).Last();
			Assert.EndsWith("\tInfo\tCoreServicesTests\t7\tfirst line second " + marker, line);
		}
	}
}
