using System;
using System.Collections.Generic;
using System.Globalization;

namespace Welririx.Core.Data
{
	/// <summary>
	/// One column of a table as PostgreSQL describes it: its name, its CommonID (the property it
	/// maps to), its type and maximum length, and the table it refers to (0 when none).
	/// </summary>
	public class SchemaColumn
	{
		public string Name { get; internal set; }
		public string CommonID { get; internal set; }
		public string DataType { get; internal set; }
		public int Length { get; internal set; }
		public bool IsPrimaryKey { get; internal set; }
		public bool IsIdentity { get; internal set; }
		public int ReferencedTableKey { get; internal set; }

		/// <summary>The value as the column takes it (text columns never get a null).</summary>
		internal object ToDb(object value)
		{
			if (DataType == "character varying" || DataType == "text" || DataType == "character")
				return Convert.ToString(value, CultureInfo.InvariantCulture);
			if (value == null || value is DBNull || (value is string && ((string)value).Length == 0))
				return DBNull.Value;
			if (DataType == "integer")
				return Convert.ToInt32(value, CultureInfo.InvariantCulture);
			if (DataType == "boolean")
				return Convert.ToBoolean(value, CultureInfo.InvariantCulture);
			return value;
		}
	}

	/// <summary>The columns of a table in their order.</summary>
	public class SchemaColumnCollection : List<SchemaColumn>
	{
	}
}
