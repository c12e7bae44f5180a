using System;
using System.Collections;
using System.Data;

namespace Welririx.Core.Data.Paging
{
	/// <summary>A table of query results.</summary>
	public class DataTablePager : DataTable
	{
	}

	/// <summary>The result tables of a query.</summary>
	public class DataSetPager
	{
		public DataSetPager(params DataTablePager[] tables)
		{
			Tables = tables;
		}

		public DataTablePager[] Tables { get; private set; }
	}

	/// <summary>The rows a collection brought in with one page.</summary>
	public class Pager
	{
		public Pager(IEnumerable list)
		{
			List = list;
		}

		public IEnumerable List { get; private set; }
	}

	/// <summary>Arguments of a collection's AfterPage event.</summary>
	public class PagingEventArgs : EventArgs
	{
		public PagingEventArgs(Pager pager)
		{
			Pager = pager;
		}

		public Pager Pager { get; private set; }
	}
}
