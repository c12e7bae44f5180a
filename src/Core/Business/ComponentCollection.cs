using System.Collections;
using System.Collections.Generic;
using System.Data;
using Welririx.Core.Data;
using Welririx.Core.Data.Paging;

namespace Welririx.Core.Business
{
	/// <summary>
	/// The components of the rows of T's table that pass a filter. The collection's own PrimaryKey
	/// is a value of its own (e.g. the record whose links it holds).
	/// </summary>
	public class ComponentCollection<T> : Component, IComponentCollection where T : Component, new()
	{
		private readonly List<IComponent> _items = new List<IComponent>();

		public int Count
		{
			get { return _items.Count; }
		}

		public IComponent this[int index]
		{
			get { return _items[index]; }
		}

		public IEnumerator GetEnumerator()
		{
			return _items.GetEnumerator();
		}

		public override SchemaTable GetTheSchemaTable()
		{
			return new T().GetTheSchemaTable();
		}

		protected void AddItem(IComponent item)
		{
			Component component = item as Component;
			if (component != null)
				component.Parent = this;
			_items.Add(item);
		}

		/// <summary>Empties the collection; its own PrimaryKey stays.</summary>
		public override Result Clear()
		{
			_items.Clear();
			return Result.Success;
		}

		/// <summary>Loads every row.</summary>
		public virtual Result Load()
		{
			return Load(new DBOperativeCollection());
		}

		/// <summary>Loads the rows that pass the filters; NoDataFound when none does.</summary>
		public virtual Result Load(DBOperativeCollection operatives)
		{
			_items.Clear();
			SchemaTable table = GetTheSchemaTable();
			if (table == null)
				return Result.NoDataFound;
			SqlBuilder query = new SqlBuilder(null);
			query.AddTableToQuery(table.ProductFamily, table.CommonID);
			foreach (SchemaColumn column in table.Columns)
				query.AddSelectColumn(table.ProductFamily, table.CommonID + "." + column.CommonID);
			query.SetAllWhereOperatives(operatives);
			DataSetPager results;
			Result result = query.ExecuteSql(out results);
			if (!result.IsSuccess || result.IsNoDataFound)
				return result;
			foreach (DataRow row in results.Tables[0].Rows)
			{
				T item = new T();
				item.UserInfo = UserInfo;
				Result filled = item.Fill(row);
				if (!filled.IsSuccess)
					return filled;
				AddItem(item);
			}
			return result;
		}
	}
}
