/*
 * Loads a table's description from PostgreSQL's system catalogs and keeps it in two static caches
 * shared by every caller. Lookup by name or CommonID resolves to an oid and then goes through Get,
 * which builds the table and its columns from one catalog query. Callers use Find or FindInSchema
 * first and Column afterwards, to go from a CommonID path to a real column.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Globalization;

namespace Welririx.Core.Data
{
	/// <summary>
	/// A table as PostgreSQL's catalog describes it. Its schema is its product family
	/// (core_attachments is "Core.Attachments"); the comment of the table or of a column is its
	/// CommonID, else its own name is. Tables are read once and kept.
	/// </summary>
	public class SchemaTable
	{
		/// <summary>
		/// Keyed by oid and by "schema.nameOrCommonId" (case-insensitive); both dictionaries are
		/// guarded by the lock on _byKey, and entries are never removed.
		/// </summary>
		private static readonly Dictionary<int, SchemaTable> _byKey = new Dictionary<int, SchemaTable>();
		private static readonly Dictionary<string, SchemaTable> _byName = new Dictionary<string, SchemaTable>(StringComparer.OrdinalIgnoreCase);

		private SchemaTable()
		{
			Columns = new SchemaColumnCollection();
		}

		/// <summary>The table's oid.</summary>
		public int Key { get; private set; }
		public string Schema { get; private set; }
		public string Name { get; private set; }
		public string CommonID { get; private set; }
		public string ProductFamily { get; private set; }
		public SchemaColumnCollection Columns { get; private set; }

		public string FullName
		{
			get { return Schema + "." + Name; }
		}

		/// <summary>The CommonIDs of the primary key columns.</summary>
		public ICollection PrimaryKeyColl
		{
			// Builds a new list on each call, in column order.
			get { return PrimaryKeyColumns.ConvertAll(c => c.CommonID); }
		}

		internal List<SchemaColumn> PrimaryKeyColumns
		{
			get { return Columns.FindAll(c => c.IsPrimaryKey); }
		}

		/// <summary>The column whose CommonID or name is the given one (any case), or null.</summary>
		internal SchemaColumn Column(string commonIdOrName)
		{
			// A CommonID match wins over a name match, so a column whose comment equals another
			// column's name is found first.
			return Columns.Find(c => string.Equals(c.CommonID, commonIdOrName, StringComparison.OrdinalIgnoreCase))
				?? Columns.Find(c => string.Equals(c.Name, commonIdOrName, StringComparison.OrdinalIgnoreCase));
		}

		/// <summary>
		/// The table of the product family ("Core.Attachments", any case) whose name or CommonID
		/// is the given one, or null.
		/// </summary>
		internal static SchemaTable Find(string productFamily, string nameOrCommonId)
		{
			// "Core.Attachments" becomes schema "Core_Attachments", which the catalog query
			// compares in lower case.
			return FindInSchema((productFamily ?? "").Replace('.', '_'), nameOrCommonId);
		}

		internal static SchemaTable FindInSchema(string schema, string nameOrCommonId)
		{
			SchemaTable table;
			// The lock is released before querying, so the database call does not block other
			// lookups.
			lock (_byKey)
				if (_byName.TryGetValue(schema + "." + nameOrCommonId, out table))
					return table;
			// Only ordinary and partitioned tables match, by name or by table comment; if several
			// match, ExecuteScalar returns the oid of the first row.
			object key = Db.Scalar(null, "SELECT c.oid FROM pg_class c JOIN pg_namespace n ON n.oid = c.relnamespace"
				+ " WHERE c.relkind IN ('r', 'p') AND lower(n.nspname) = lower(@p0)"
				+ " AND (lower(c.relname) = lower(@p1) OR lower(obj_description(c.oid, 'pg_class')) = lower(@p1))",
				schema, nameOrCommonId);
			// A lookup that finds nothing is not cached and queries again next time.
			table = key == null ? null : Get(ToKey(key));
			if (table != null)
				lock (_byKey)
					_byName[schema + "." + nameOrCommonId] = table;
			return table;
		}

		internal static int ToKey(object oid)
		{
			// An oid is an unsigned 32-bit number; unchecked keeps its bits, so 4294967295 becomes
			// -1.
			return unchecked((int)Convert.ToUInt32(oid, CultureInfo.InvariantCulture));
		}

		/// <summary>The table of the oid, or null.</summary>
		internal static SchemaTable Get(int key)
		{
			lock (_byKey)
			{
				SchemaTable table;
				if (_byKey.TryGetValue(key, out table))
					return table;
			}
			// One row per live column in attnum order; pk tests membership in the primary key's
			// columns, and ref is set only for a foreign key made of this single column.
			DataTable rows = Db.Query(null, "SELECT n.nspname, c.relname, obj_description(c.oid, 'pg_class') AS tcid,"
				+ " a.attname, col_description(c.oid, a.attnum) AS ccid, format_type(a.atttypid, NULL) AS dtype,"
				+ " ic.character_maximum_length AS len, a.attidentity <> '' AS ident,"
				+ " a.attnum = ANY (COALESCE((SELECT p.conkey FROM pg_constraint p WHERE p.conrelid = c.oid AND p.contype = 'p'), '{}')) AS pk,"
				+ " (SELECT f.confrelid FROM pg_constraint f WHERE f.conrelid = c.oid AND f.contype = 'f' AND f.conkey = ARRAY[a.attnum] LIMIT 1) AS ref"
				+ " FROM pg_class c JOIN pg_namespace n ON n.oid = c.relnamespace"
				+ " JOIN pg_attribute a ON a.attrelid = c.oid AND a.attnum > 0 AND NOT a.attisdropped"
				+ " LEFT JOIN information_schema.columns ic ON ic.table_schema = n.nspname AND ic.table_name = c.relname AND ic.column_name = a.attname"
				+ " WHERE c.oid = @p0::oid ORDER BY a.attnum", key);
			// An unknown oid gives no rows and is not cached.
			if (rows.Rows.Count == 0)
				return null;
			SchemaTable result = new SchemaTable();
			DataRow first = rows.Rows[0];
			result.Key = key;
			result.Schema = (string)first["nspname"];
			result.Name = (string)first["relname"];
			result.CommonID = first["tcid"] as string ?? result.Name;
			// "core_attachments" splits into "core" and "attachments", each capitalised, giving
			// "Core.Attachments".
			result.ProductFamily = string.Join(".", Array.ConvertAll(result.Schema.Split('_'),
				part => part.Length == 0 ? part : char.ToUpperInvariant(part[0]) + part.Substring(1)));
			foreach (DataRow row in rows.Rows)
			{
				SchemaColumn column = new SchemaColumn();
				column.Name = (string)row["attname"];
				column.CommonID = row["ccid"] as string ?? column.Name;
				column.DataType = (string)row["dtype"];
				// Types without a character length give a null len, stored as 0.
				column.Length = row["len"] is DBNull ? 0 : Convert.ToInt32(row["len"], CultureInfo.InvariantCulture);
				column.IsIdentity = (bool)row["ident"];
				column.IsPrimaryKey = (bool)row["pk"];
				column.ReferencedTableKey = row["ref"] is DBNull ? 0 : ToKey(row["ref"]);
				result.Columns.Add(column);
			}
			lock (_byKey)
				_byKey[key] = result;
			return result;
		}
	}
}
