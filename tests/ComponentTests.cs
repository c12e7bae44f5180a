using System;
using Welririx.Core.Attachments;
using Xunit;
using static Welririx.Tests.WebTestHost;

namespace Welririx.Tests
{
	/// <summary>
	/// Rules of the business components that the screens' tests do not reach: the attachment
	/// search's exact match and left-out catalog links.
	/// </summary>
	public class ComponentTests
	{
		[Fact]
		public void SearchMatchesExactlyWithoutPercentAndLeavesCatalogLinksOut()
		{
			using (TestCatalog catalog = new TestCatalog("C"))
			{
				catalog.AddFile("report.txt", "Report 2024");
				Sql("INSERT INTO core_attachments.attchmt (attchmtcatkey, attchmtid, attchmtname, attchmtdesc, thumbfile) VALUES (@p0, @p1, 'Report link', 'Linked Catalog', 'folders.png')",
					catalog.Key, catalog.ID);
				Attachment attachment = new Attachment();
				attachment.Catalog = catalog.Catalog;
				Func<string, int> found = name =>
				{
					AttachmentCollection attachments = new AttachmentCollection();
					Assert.True(attachments.Load(new AttachmentCatalogAppletBase().BuildSearchRequest(name, "", null, attachment)).IsSuccess);
					return attachments.Count;
				};
				Assert.Equal(1, found("Report%"));
				Assert.Equal(0, found("Report"));
				Assert.Equal(1, found("Report 2024"));
			}
		}
	}
}
