using System;
using Welririx.Core;
using Welririx.Core.Business;
using Welririx.Core.Data;

namespace Welririx.MetaData
{
	/// <summary>A column of a table.</summary>
	public interface IColumn : IComponent
	{
		string CommonID { get; }
		ITable Table { get; }
	}

	/// <summary>Columns of a table.</summary>
	public interface IColumnCollection : IComponentCollection
	{
		Result LoadPrimaryKeyColumns(int tableKey);
	}

	/// <summary>A column: CommonID is the property it maps to.</summary>
	public class Column : Component, IColumn
	{
		public Column()
		{
			CommonID = "";
		}

		public string CommonID { get; private set; }
		public ITable Table { get; private set; }

		internal static Column From(SchemaTable table, SchemaColumn schemaColumn)
		{
			Column column = new Column();
			column.CommonID = schemaColumn.CommonID;
			column.Table = Welririx.MetaData.Table.From(table);
			return column;
		}
	}

	/// <summary>Columns, e.g. the primary key columns of a table.</summary>
	public class ColumnCollection : ComponentCollection<Column>, IColumnCollection
	{
		/// <summary>The primary key columns of the table of the key (oid); NoDataFound when there are none.</summary>
		public Result LoadPrimaryKeyColumns(int tableKey)
		{
			Clear();
			try
			{
				SchemaTable table = SchemaTable.Get(tableKey);
				if (table != null)
					foreach (SchemaColumn column in table.PrimaryKeyColumns)
						AddItem(Column.From(table, column));
				return Count == 0 ? Result.NoDataFound : Result.Success;
			}
			catch (Exception ex)
			{
				return new Result(-1, ResultSeverity.Error, ex);
			}
		}
	}
}
