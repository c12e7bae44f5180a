using System;
using System.Collections.Generic;
using Welririx.Core.Data;
using Welririx.Core.Data.Paging;

namespace Welririx.Core
{
	/// <summary>
	/// Builds and runs a parameterised SELECT from CommonID paths. The first segment of a path is a
	/// table, each further segment but the last a column that refers to another table (which is
	/// joined), and the last a column: "Attachment.Catalog.CatalogID". Result columns are named by
	/// the physical column names in upper case (CATID, ATTCHMTID, ...).
	/// </summary>
	public class SqlBuilder
	{
		private readonly object _provider;
		private readonly Dictionary<string, SchemaTable> _tables = new Dictionary<string, SchemaTable>(StringComparer.OrdinalIgnoreCase);
		private readonly Dictionary<string, string> _aliases = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
		private readonly List<string> _selects = new List<string>();
		private string _from;
		private SchemaTable _root;
		private DBOperativeCollection _where;

		/// <summary>provider: the connection string (the site's when null).</summary>
		public SqlBuilder(object provider)
		{
			_provider = provider;
			InitializeQuery();
		}

		public void InitializeQuery()
		{
			_tables.Clear();
			_aliases.Clear();
			_selects.Clear();
			_from = null;
			_root = null;
			_where = new DBOperativeCollection();
		}

		public void SetAllWhereOperatives(DBOperativeCollection operatives)
		{
			_where = operatives;
		}

		public void AddTableToQuery(string productFamily, string tableCommonId)
		{
			Alias(productFamily, tableCommonId);
		}

		public void AddSelectColumn(string productFamily, string columnCommonId)
		{
			SchemaColumn column;
			string name = ColumnName(productFamily, columnCommonId, out column);
			_selects.Add(name + " AS \"" + column.Name.ToUpperInvariant() + "\"");
		}

		/// <summary>Runs the query; NoDataFound when it gives no row.</summary>
		public Result ExecuteSql(out DataSetPager results)
		{
			results = null;
			try
			{
				List<object> values = new List<object>();
				List<string> conditions = new List<string>();
				foreach (IDOperativeByCommonID operative in _where)
				{
					SchemaColumn column;
					string name = ColumnName(operative.ProductFamily, operative.CommonID, out column);
					string op = operative.Operator == ComparisonOperator.Like ? " LIKE "
						: operative.Operator == ComparisonOperator.NotEqualTo ? " <> " : " = ";
					conditions.Add(name + op + "@p" + values.Count);
					values.Add(column.ToDb(operative.Value));
				}
				if (_root == null)
					throw new InvalidOperationException("No table in the query.");
				string sql = "SELECT " + (_selects.Count > 0 ? string.Join(", ", _selects) : "t0.*") + " FROM " + _from
					+ (conditions.Count > 0 ? " WHERE " + string.Join(" AND ", conditions) : "")
					+ " ORDER BY " + string.Join(", ", _root.PrimaryKeyColumns.ConvertAll(c => "t0." + c.Name));
				DataTablePager table = new DataTablePager();
				Db.Fill(table, null, _provider, sql, Db.Positional(values.ToArray()));
				results = new DataSetPager(table);
				return table.Rows.Count == 0 ? Result.NoDataFound : Result.Success;
			}
			catch (Exception ex)
			{
				return Db.Error(ex);
			}
		}

		private string ColumnName(string productFamily, string path, out SchemaColumn column)
		{
			int dot = path.LastIndexOf('.');
			string tablePath = path.Substring(0, Math.Max(dot, 0));
			string alias = Alias(productFamily, tablePath);
			column = _tables[tablePath].Column(path.Substring(dot + 1));
			if (column == null)
				throw new ArgumentException("No column " + path + " in " + productFamily + ".");
			return alias + "." + column.Name;
		}

		// The alias of the table at the path, joining it (and the tables before it) when new.
		private string Alias(string productFamily, string path)
		{
			string alias;
			if (_aliases.TryGetValue(path, out alias))
				return alias;
			alias = "t" + _aliases.Count;
			int dot = path.LastIndexOf('.');
			SchemaTable table;
			if (dot < 0)
			{
				table = SchemaTable.Find(productFamily, path);
				if (table == null || _root != null)
					throw new ArgumentException("No table " + path + " in " + productFamily + " (or a second first table).");
				_root = table;
				_from = table.FullName + " " + alias;
			}
			else
			{
				string parentPath = path.Substring(0, dot);
				string parentAlias = Alias(productFamily, parentPath);
				SchemaColumn reference = _tables[parentPath].Column(path.Substring(dot + 1));
				if (reference == null || reference.ReferencedTableKey == 0)
					throw new ArgumentException("No reference " + path + " in " + productFamily + ".");
				table = SchemaTable.Get(reference.ReferencedTableKey);
				_from += " JOIN " + table.FullName + " " + alias + " ON " + alias + "." + table.PrimaryKeyColumns[0].Name
					+ " = " + parentAlias + "." + reference.Name;
			}
			_aliases[path] = alias;
			_tables[path] = table;
			return alias;
		}
	}
}
