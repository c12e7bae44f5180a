using System;
using System.Data;
using Welririx.Core;
using Welririx.Core.Business;
using Welririx.Core.Data;

namespace Welririx.MetaData
{
	/// <summary>A foreign key column and the table it points at.</summary>
	public interface IColumnConstraintLink : IComponent
	{
		IColumn Column { get; }
	}

	/// <summary>Foreign key links.</summary>
	public interface IColumnConstraintLinkCollection : IComponentCollection
	{
		int MaxCollectionRecords { get; set; }
		Result LoadReferencingLinks(int tableKey);
	}

	/// <summary>A foreign key link; Column is the column that refers to the other table.</summary>
	public class ColumnConstraintLink : Component, IColumnConstraintLink
	{
		public IColumn Column { get; internal set; }
	}

	/// <summary>Foreign key links, e.g. those of the columns that refer to one table.</summary>
	public class ColumnConstraintLinkCollection : ComponentCollection<ColumnConstraintLink>, IColumnConstraintLinkCollection
	{
		/// <summary>The most links a load reads (0: all).</summary>
		public int MaxCollectionRecords { get; set; }

		/// <summary>The columns that refer to the table of the key (oid); NoDataFound when there are none.</summary>
		public Result LoadReferencingLinks(int tableKey)
		{
			Clear();
			try
			{
				DataTable rows = Db.Query(null, "SELECT f.conrelid, a.attname FROM pg_constraint f"
					+ " JOIN pg_attribute a ON a.attrelid = f.conrelid AND a.attnum = ANY (f.conkey)"
					+ " WHERE f.contype = 'f' AND f.confrelid = @p0::oid ORDER BY f.conrelid, a.attnum LIMIT @p1",
					tableKey, MaxCollectionRecords > 0 ? (object)MaxCollectionRecords : null);
				foreach (DataRow row in rows.Rows)
				{
					SchemaTable table = SchemaTable.Get(SchemaTable.ToKey(row[0]));
					ColumnConstraintLink link = new ColumnConstraintLink();
					link.Column = Welririx.MetaData.Column.From(table, table.Column((string)row[1]));
					AddItem(link);
				}
				return Count == 0 ? Result.NoDataFound : Result.Success;
			}
			catch (Exception ex)
			{
				return new Result(-1, ResultSeverity.Error, ex);
			}
		}
	}
}
