using System;
using Welririx.Core;
using Welririx.Core.Business;
using Welririx.Core.Data;
using Welririx.MetaData.ProductFamily;

namespace Welririx.MetaData
{
	/// <summary>A table of the database.</summary>
	public interface ITable : IComponent
	{
		string CommonID { get; }
		string Name { get; set; }
		IProductFamily ProductFamily { get; }
		int Key { get; }
		Result LoadByName();
	}

	/// <summary>
	/// A table as PostgreSQL's catalog describes it: Name is its name (upper case), CommonID the
	/// component it maps to, Key (= PrimaryKey) its oid.
	/// </summary>
	public class Table : Component, ITable
	{
		public Table()
		{
			Name = "";
			CommonID = "";
			ProductFamily = new Welririx.MetaData.ProductFamily.ProductFamily();
		}

		public string Name { get; set; }
		public string CommonID { get; private set; }
		public IProductFamily ProductFamily { get; private set; }
		public int Key { get; private set; }

		public override object PrimaryKey
		{
			get { return Key; }
			set { Key = Convert.ToInt32(value); }
		}

		/// <summary>Finds the table named Name in ProductFamily.Name; NoDataFound when there is none.</summary>
		public Result LoadByName()
		{
			try
			{
				SchemaTable table = SchemaTable.Find(ProductFamily.Name, Name);
				if (table == null)
					return Result.NoDataFound;
				Assign(table);
				return Result.Success;
			}
			catch (Exception ex)
			{
				return new Result(-1, ResultSeverity.Error, ex);
			}
		}

		private void Assign(SchemaTable table)
		{
			Name = table.Name.ToUpperInvariant();
			CommonID = table.CommonID;
			ProductFamily.Name = table.ProductFamily;
			Key = table.Key;
		}

		internal static Table From(SchemaTable schemaTable)
		{
			Table table = new Table();
			table.Assign(schemaTable);
			return table;
		}
	}
}
