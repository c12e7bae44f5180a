using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Reflection;
using Npgsql;
using Welririx.Core.Data;
using Welririx.Core.Security;

namespace Welririx.Core.Business
{
	/// <summary>
	/// Base of the business components. A component bound to a table maps each column to the public
	/// property named by the column's CommonID; a column that refers to another table maps to a
	/// property holding that table's component, whose PrimaryKey is the column value (its data
	/// value). The row is loaded, added, updated and deleted with parameterised SQL.
	/// A component without a table keeps its PrimaryKey itself.
	/// </summary>
	public class Component : IComponent
	{
		private readonly string _schemaName;
		private readonly string _tableName;
		private object _key;
		private NpgsqlTransaction _transaction;

		public Component()
		{
		}

		protected Component(string schemaName, string tableName)
		{
			_schemaName = schemaName;
			_tableName = tableName;
		}

		public virtual IUserInfo UserInfo { get; set; }

		public object Parent { get; set; }

		public string MonikerName
		{
			get { return GetType().FullName; }
		}

		/// <summary>True after the row was loaded or added.</summary>
		public bool IsLoaded { get; private set; }

		/// <summary>The value of the first primary key column.</summary>
		public virtual object PrimaryKey
		{
			get
			{
				SchemaColumn key = KeyColumn;
				return key == null ? _key : GetDataValue(key.CommonID);
			}
			set
			{
				SchemaColumn key = KeyColumn;
				if (key == null)
					_key = value;
				else
					SetDataValue(key.CommonID, value);
			}
		}

		/// <summary>The property LoadByID finds the row by.</summary>
		protected virtual string IdProperty
		{
			get { return null; }
		}

		private SchemaTable Table
		{
			get { return _tableName == null ? null : SchemaTable.FindInSchema(_schemaName, _tableName); }
		}

		private SchemaColumn KeyColumn
		{
			get
			{
				SchemaTable table = Table;
				return table == null ? null : table.PrimaryKeyColumns[0];
			}
		}

		public virtual SchemaTable GetTheSchemaTable()
		{
			return Table;
		}

		public static bool IsEmptyValue(object value)
		{
			if (value == null || value is DBNull)
				return true;
			if (value is string)
				return ((string)value).Length == 0;
			return IsNumber(value) && Convert.ToDecimal(value, CultureInfo.InvariantCulture) == 0;
		}

		/// <summary>True for a numeric key of 1 or lower, which names no saved record.</summary>
		public static bool IsNullRecValue(object value)
		{
			return IsNumber(value) && Convert.ToDecimal(value, CultureInfo.InvariantCulture) <= 1;
		}

		private static bool IsNumber(object value)
		{
			return value is int || value is long || value is short || value is decimal;
		}

		#region Properties by name

		private PropertyInfo Property(string name)
		{
			return GetType().GetProperty(name, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
		}

		private static bool HoldsComponent(PropertyInfo property)
		{
			return typeof(IComponent).IsAssignableFrom(property.PropertyType);
		}

		public object GetProperty(string name)
		{
			PropertyInfo property = Property(name);
			return property == null ? null : property.GetValue(this, null);
		}

		/// <summary>Sets the property; a value that is not a component sets a component property's PrimaryKey.</summary>
		public Result SetProperty(string name, object value)
		{
			PropertyInfo property = Property(name);
			if (property == null || !property.CanWrite)
				return new Result(0, ResultSeverity.Error, MonikerName + " has no property " + name + ".");
			try
			{
				if (HoldsComponent(property) && !(value is IComponent))
					((IComponent)property.GetValue(this, null)).PrimaryKey = value;
				else
					property.SetValue(this, ConvertTo(value, property.PropertyType), null);
				return Result.Success;
			}
			catch (Exception ex)
			{
				return new Result(0, ResultSeverity.Error, ex);
			}
		}

		/// <summary>The property's value; for a component property the component's PrimaryKey.</summary>
		public object GetDataValue(string name)
		{
			object value = GetProperty(name);
			IComponent component = value as IComponent;
			return component != null ? component.PrimaryKey : value;
		}

		public Result SetDataValue(string name, object value)
		{
			return SetProperty(name, value);
		}

		private static object ConvertTo(object value, Type type)
		{
			if (value == null || value is DBNull)
				return type == typeof(string) ? "" : type.IsValueType ? Activator.CreateInstance(type) : null;
			if (type.IsInstanceOfType(value))
				return value;
			return Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
		}

		// Puts a new component of the property's kind into the property.
		private IComponent NewChild(PropertyInfo property)
		{
			object current = property.GetValue(this, null);
			Component child = (Component)Activator.CreateInstance(current != null ? current.GetType() : property.PropertyType);
			child.UserInfo = UserInfo;
			child.Parent = this;
			property.SetValue(this, child, null);
			return child;
		}

		#endregion

		#region Row

		/// <summary>Empties the mapped properties (a component property gets a new component).</summary>
		public virtual Result Clear()
		{
			_key = null;
			IsLoaded = false;
			SchemaTable table = Table;
			if (table != null)
			{
				foreach (SchemaColumn column in table.Columns)
				{
					PropertyInfo property = Property(column.CommonID);
					if (property == null)
						continue;
					if (HoldsComponent(property))
						NewChild(property);
					else
						property.SetValue(this, ConvertTo(null, property.PropertyType), null);
				}
			}
			return Result.Success;
		}

		/// <summary>Loads the row of the primary key; NoDataFound when there is none.</summary>
		public virtual Result LoadByKey()
		{
			SchemaTable table = Table;
			return table == null ? Result.Success : LoadWhere(table.PrimaryKeyColumns.ToArray());
		}

		/// <summary>Loads the row whose IdProperty column holds the IdProperty value; NoDataFound when there is none.</summary>
		public virtual Result LoadByID()
		{
			SchemaTable table = Table;
			return table == null || IdProperty == null ? Result.Success : LoadWhere(table.Column(IdProperty));
		}

		private Result LoadWhere(params SchemaColumn[] columns)
		{
			try
			{
				SchemaTable table = Table;
				object[] values = Array.ConvertAll(columns, c => c.ToDb(GetDataValue(c.CommonID)));
				DataTable rows = Db.Query(_transaction, "SELECT * FROM " + table.FullName + " WHERE " + Where(columns)
					+ " ORDER BY " + table.PrimaryKeyColumns[0].Name + " LIMIT 1", values);
				if (rows.Rows.Count > 0)
					return Fill(rows.Rows[0]);
				// Not found: nothing of an earlier row stays, only the values looked for.
				Clear();
				for (int i = 0; i < columns.Length; i++)
					SetDataValue(columns[i].CommonID, values[i]);
				return Result.NoDataFound;
			}
			catch (Exception ex)
			{
				return Db.Error(ex);
			}
		}

		private static string Where(SchemaColumn[] columns)
		{
			return string.Join(" AND ", Array.ConvertAll(columns, c => c.Name + " = @p" + Array.IndexOf(columns, c)));
		}

		/// <summary>Takes the values of the row; component properties get new components loaded by their key.</summary>
		internal Result Fill(DataRow row)
		{
			Result result = Result.Success;
			foreach (SchemaColumn column in Table.Columns)
			{
				PropertyInfo property = Property(column.CommonID);
				if (property == null || !row.Table.Columns.Contains(column.Name))
					continue;
				object value = row[column.Name];
				if (HoldsComponent(property))
				{
					IComponent child = NewChild(property);
					child.PrimaryKey = value is DBNull ? null : value;
					Result loaded = child.LoadByKey();
					if (!loaded.IsSuccess)
						result += loaded;
				}
				else
					property.SetValue(this, ConvertTo(value, property.PropertyType), null);
			}
			IsLoaded = true;
			return result;
		}

		/// <summary>Inserts the row; an identity key gets its new value.</summary>
		public virtual Result Add()
		{
			SchemaTable table = Table;
			if (table == null)
				return Result.Success;
			try
			{
				List<SchemaColumn> columns = table.Columns.FindAll(c => !c.IsIdentity);
				DataTable rows = Db.Query(_transaction, "INSERT INTO " + table.FullName
					+ " (" + string.Join(", ", columns.ConvertAll(c => c.Name)) + ") VALUES ("
					+ string.Join(", ", columns.ConvertAll(c => "@p" + columns.IndexOf(c))) + ") RETURNING *",
					columns.ConvertAll(c => c.ToDb(GetDataValue(c.CommonID))).ToArray());
				foreach (SchemaColumn column in table.Columns.FindAll(c => c.IsIdentity))
					SetDataValue(column.CommonID, rows.Rows[0][column.Name]);
				IsLoaded = true;
				return Result.Success;
			}
			catch (Exception ex)
			{
				return Db.Error(ex);
			}
		}

		/// <summary>Writes the row of the primary key; NoDataFound when there is none.</summary>
		public virtual Result Update()
		{
			SchemaTable table = Table;
			if (table == null)
				return Result.Success;
			List<SchemaColumn> columns = table.Columns.FindAll(c => !c.IsPrimaryKey);
			columns.AddRange(table.PrimaryKeyColumns);
			int keyStart = columns.Count - table.PrimaryKeyColumns.Count;
			return Run("UPDATE " + table.FullName + " SET "
				+ string.Join(", ", columns.GetRange(0, keyStart).ConvertAll(c => c.Name + " = @p" + columns.IndexOf(c)))
				+ " WHERE " + string.Join(" AND ", columns.GetRange(keyStart, columns.Count - keyStart).ConvertAll(c => c.Name + " = @p" + columns.IndexOf(c))),
				columns);
		}

		/// <summary>Deletes the row of the primary key; a row other rows still refer to gives Code 6012.</summary>
		public virtual Result Delete()
		{
			SchemaTable table = Table;
			if (table == null)
				return Result.Success;
			SchemaColumn[] keys = table.PrimaryKeyColumns.ToArray();
			return Run("DELETE FROM " + table.FullName + " WHERE " + Where(keys), new List<SchemaColumn>(keys));
		}

		private Result Run(string sql, List<SchemaColumn> columns)
		{
			try
			{
				int count = Db.Execute(_transaction, sql, columns.ConvertAll(c => c.ToDb(GetDataValue(c.CommonID))).ToArray());
				return count == 0 ? Result.NoDataFound : Result.Success;
			}
			catch (Exception ex)
			{
				return Db.Error(ex);
			}
		}

		#endregion

		#region Transactions

		/// <summary>Later row changes of this component run in one transaction until it is committed or rolled back.</summary>
		public Result BeginTransaction()
		{
			try
			{
				_transaction = Db.Open(null).BeginTransaction();
				return Result.Success;
			}
			catch (Exception ex)
			{
				return Db.Error(ex);
			}
		}

		public Result BeginTransaction(string name)
		{
			return BeginTransaction();
		}

		public Result CommitTransaction()
		{
			return EndTransaction(true);
		}

		public Result CommitTransaction(string name)
		{
			return EndTransaction(true);
		}

		public Result RollBackTransaction()
		{
			return EndTransaction(false);
		}

		public Result RollBackTransaction(string name)
		{
			return EndTransaction(false);
		}

		private Result EndTransaction(bool commit)
		{
			if (_transaction == null)
				return Result.Success;
			NpgsqlConnection connection = _transaction.Connection;
			try
			{
				if (commit)
					_transaction.Commit();
				else
					_transaction.Rollback();
				return Result.Success;
			}
			catch (Exception ex)
			{
				return Db.Error(ex);
			}
			finally
			{
				_transaction = null;
				connection.Dispose();
			}
		}

		#endregion
	}
}
