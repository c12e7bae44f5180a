using System;
using System.Collections;
using System.Data;
using Welririx.Core;
using Welririx.Core.Attachments;
using Welririx.Core.Business;
using Welririx.Core.Data;
using Welririx.Core.Data.Paging;
using Welririx.Core.Security;
using Welririx.MetaData;
using Welririx.MetaData.ProductFamily;
using Xunit;

namespace Welririx.Tests
{
	/// <summary>Business components on the database; every test removes the rows it adds.</summary>
	public class ComponentTests
	{
		private static string NewId()
		{
			return "T" + Guid.NewGuid().ToString("N").Substring(0, 12);
		}

		private static AttachmentsCatalog NewCatalog()
		{
			string id = NewId();
			AttachmentsCatalog catalog = new AttachmentsCatalog();
			catalog.CatalogID = id;
			catalog.URIPath = catalog.ThumbnailPath = "Attachments/" + id;
			catalog.Provider = "Fileserver Provider";
			Assert.True(catalog.AddCatalog(catalog, null, null).IsSuccess);
			return catalog;
		}

		private static Attachment NewAttachment(IAttachmentsCatalog catalog, string name)
		{
			Attachment attachment = new Attachment();
			attachment.Catalog = catalog;
			attachment.AttachmentID = name + ".txt";
			attachment.AttachmentName = name;
			attachment.Description = "test";
			Assert.True(attachment.Add().IsSuccess);
			return attachment;
		}

		private static void Sql(string sql, string userId, string right)
		{
			DataSet ds = null;
			Hashtable values = new Hashtable();
			values["id"] = userId;
			values["right"] = right;
			Assert.True(DataServices.ExecSQL(null, sql, values, ref ds).IsSuccess);
		}

		[Fact]
		public void UnknownCatalogIdGivesNoDataFound()
		{
			AttachmentsCatalog catalog = new AttachmentsCatalog();
			catalog.CatalogID = NewId();
			Result result = catalog.LoadByID();
			Assert.True(result.IsSuccess);
			Assert.True(result.IsNoDataFound);
		}

		[Fact]
		public void CatalogIsNotDeletedWhileItHoldsAttachments()
		{
			AttachmentsCatalog catalog = NewCatalog();
			Attachment attachment = NewAttachment(catalog, "a");
			try
			{
				Assert.False(catalog.DeleteCatalog(catalog).IsSuccess);
				AttachmentsCatalog reloaded = new AttachmentsCatalog();
				reloaded.CatalogID = catalog.CatalogID;
				Assert.False(reloaded.LoadByID().IsNoDataFound);
			}
			finally
			{
				attachment.Delete();
				catalog.Delete();
			}
		}

		[Fact]
		public void LinkedAttachmentIsNotDeletedAndTheMetadataFindsTheLink()
		{
			AttachmentsCatalog catalog = NewCatalog();
			Attachment attachment = NewAttachment(catalog, "a");
			AttachmentLink link = new AttachmentLink();
			link.PrimaryKey = "REC-" + catalog.CatalogID;
			link.Attachment.PrimaryKey = attachment.AttachmentKey;
			try
			{
				Assert.True(link.AddAttachmentLink().IsSuccess);
				Assert.Equal(6012, attachment.DeleteAttachment(catalog, attachment).Code);

				// What CatalogApplet.GetReferencedTables/IsAttachmentFound do with the metadata.
				ITable table = new Table();
				table.Name = "ATTCHMT";
				table.ProductFamily.Name = "CORE.ATTACHMENTS";
				Assert.True(table.LoadByName().IsSuccess);
				ColumnConstraintLinkCollection links = new ColumnConstraintLinkCollection();
				Assert.True(links.LoadReferencingLinks(table.Key).IsSuccess);
				IColumnConstraintLink found = null;
				foreach (IColumnConstraintLink each in links)
					found = each;
				IProductFamily family = found.Column.Table.ProductFamily;
				string moniker = family.Owner + "." + family.Name + "." + found.Column.Table.CommonID + "Collection";
				Assert.Equal("Welririx.Core.Attachments.AttachmentLinkCollection", moniker);
				IComponentCollection records = (IComponentCollection)ServerApplication.NewComponent(moniker, null);
				DBOperativeCollection filter = new DBOperativeCollection();
				filter.Add(new IDOperativeByCommonID(family.Name, found.Column.Table.CommonID + "." + found.Column.CommonID, ComparisonOperator.Equal, attachment.AttachmentKey));
				Assert.True(records.Load(filter).IsSuccess);
				ColumnCollection keys = new ColumnCollection();
				Assert.True(keys.LoadPrimaryKeyColumns((int)((IComponent)found.Column.Table).PrimaryKey).IsSuccess);
				Assert.Equal(2, keys.Count);
				foreach (IComponent record in records)
					Assert.Equal(link.PrimaryKey, ((IComponent)record.GetProperty("RecordKey")).PrimaryKey);
			}
			finally
			{
				link.Delete();
				attachment.Delete();
				catalog.Delete();
			}
		}

		[Fact]
		public void AttachmentNameLengthIsTheColumnLength()
		{
			int length = -1;
			foreach (SchemaColumn column in new Attachment().GetTheSchemaTable().Columns)
				if (column.CommonID == "AttachmentName")
					length = column.Length;
			Assert.Equal(100, length);
		}

		[Fact]
		public void ResourceRightCoversThePathsBelowIt()
		{
			string id = NewId();
			Sql("INSERT INTO core.users (userid) VALUES (@id); INSERT INTO core.userright VALUES (@id, @right)", id, "Resource/Attachments Catalog/General");
			try
			{
				IUserInfo user = User.Load(id);
				Assert.True(user.HaveAccRight("Resource/Attachments Catalog/General/View Attachment", "Resource/Attachments Catalog/General/View Attachment"));
				Assert.True(user.HaveAccRight("Resource/Attachments Catalog/General"));
				Assert.False(user.HaveAccRight("Resource/Attachments Catalog/General2/View Attachment"));
				Assert.False(user.HaveAccRight("Resource/Attachments Catalog"));
				Assert.False(user.HasAccess(2150));
				Assert.Null(User.Load(id + "x"));
			}
			finally
			{
				Sql("DELETE FROM core.users WHERE userid = @id", id, null);
			}
		}

		[Fact]
		public void SearchUsesLikeOnlyForTextWithPercent()
		{
			AttachmentsCatalog catalog = NewCatalog();
			Attachment attachment = NewAttachment(catalog, "Report 2024");
			// a catalog link's row (AddExistingCatalog) is no file: the search leaves it out
			Attachment link = NewAttachment(catalog, "Report link");
			link.Description = "Linked Catalog";
			Assert.True(link.Update().IsSuccess);
			try
			{
				DBOperativeCollection filter = new AttachmentCatalogAppletBase().BuildSearchRequest("Report%", "", null, attachment);
				Assert.Equal(3, filter.Count);
				Assert.Equal(ComparisonOperator.Like, filter[2].Operator);
				AttachmentCollection found = new AttachmentCollection();
				Assert.Equal(1, ReadCount(found, filter));
				Assert.Equal(0, ReadCount(found, new AttachmentCatalogAppletBase().BuildSearchRequest("Report", "", null, attachment)));

				SqlBuilder query = new SqlBuilder(null);
				query.AddTableToQuery("Core.Attachments", "Attachment");
				query.AddSelectColumn("Core.Attachments", "Attachment.Catalog.CatalogID");
				query.SetAllWhereOperatives(filter);
				DataSetPager results;
				Assert.True(query.ExecuteSql(out results).IsSuccess);
				Assert.Equal(catalog.CatalogID, results.Tables[0].Rows[0]["CATID"]);
			}
			finally
			{
				link.Delete();
				attachment.Delete();
				catalog.Delete();
			}
		}

		private static int ReadCount(AttachmentCollection collection, DBOperativeCollection filter)
		{
			Assert.True(collection.Load(filter).IsSuccess);
			return collection.Count;
		}
	}
}
