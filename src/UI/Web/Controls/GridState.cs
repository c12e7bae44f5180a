using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using Welririx.Core;

namespace Welririx.UI.Web.Controls
{
	/// <summary>
	/// The rows of a Grid and what the user did with them: the selected row's key and the keys of
	/// rows deleted in the browser. Refresh(true) reloads the rows from the grid's data source.
	/// </summary>
	public class GridState
	{
		private readonly Grid _owner;
		private readonly List<GridRow> _rows = new List<GridRow>();
		private readonly List<object> _deletedKeys = new List<object>();

		internal GridState(Grid owner)
		{
			_owner = owner;
		}

		public List<GridRow> Rows
		{
			get { return _rows; }
		}

		public object SelectedKey { get; internal set; }

		public List<object> DeletedKeys
		{
			get { return _deletedKeys; }
		}

		public List<GridRow> SelectedRows
		{
			get { return _rows.FindAll(r => SelectedKey != null && KeyText(r.Key) == KeyText(SelectedKey)); }
		}

		public bool CanAdd { get; set; }
		public bool CanEdit { get; set; }
		public bool CanDelete { get; set; }

		public void ClearData()
		{
			_rows.Clear();
		}

		/// <summary>Redraws the grid; with reload, its rows are read again from its data source component.</summary>
		public void Refresh(bool reload)
		{
			if (reload && _owner != null)
				_owner.Reload();
		}

		/// <summary>Appends a row per data row (key: the grid's KeyField column, else the first column).</summary>
		public Result AddData(DataTable data)
		{
			foreach (DataRow row in data.Rows)
				_rows.Add(_owner.MakeRow(row));
			return Result.Success;
		}

		internal static string KeyText(object key)
		{
			return Convert.ToString(key, CultureInfo.InvariantCulture);
		}

		/// <summary>A posted key: an int where it is a number.</summary>
		internal static object ParseKey(string text)
		{
			int number;
			if (string.IsNullOrEmpty(text))
				return null;
			return int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out number) ? (object)number : text;
		}

		/// <summary>A row: its key and one cell per column.</summary>
		public class GridRow
		{
			private readonly List<GridCell> _cells = new List<GridCell>();

			public GridRow(object key)
			{
				Key = key;
			}

			public object Key { get; private set; }

			public List<GridCell> Cells
			{
				get { return _cells; }
			}
		}

		/// <summary>A cell: its column and value (a cell of a DataRow reads the row's field when used).</summary>
		public class GridCell
		{
			private readonly object _value;
			private readonly DataRow _row;
			private readonly string _field;

			public GridCell(GridColumn column, object value)
			{
				Column = column;
				_value = value;
			}

			internal GridCell(GridColumn column, DataRow row, string field)
			{
				Column = column;
				_row = row;
				_field = field;
			}

			public GridColumn Column { get; private set; }

			public object Value
			{
				get { return _row == null ? _value : Binding.Read(_row, _field); }
			}
		}
	}
}
