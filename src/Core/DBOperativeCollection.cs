using System.Collections.Generic;
using Welririx.Core.Data;

namespace Welririx.Core
{
	/// <summary>
	/// One filter of a query: the column named by a CommonID path ("Attachment.AttachmentID", or
	/// "Attachment.Catalog.CatalogID" through the column that refers to the catalog) compared
	/// with a value.
	/// </summary>
	public class IDOperativeByCommonID
	{
		public IDOperativeByCommonID(string productFamily, string commonId, ComparisonOperator op, object value)
		{
			ProductFamily = productFamily;
			CommonID = commonId;
			Operator = op;
			Value = value;
		}

		public string ProductFamily { get; private set; }
		public string CommonID { get; private set; }
		public ComparisonOperator Operator { get; private set; }
		public object Value { get; private set; }
	}

	/// <summary>The filters of a query; a row must pass all of them.</summary>
	public class DBOperativeCollection : List<IDOperativeByCommonID>
	{
	}
}
