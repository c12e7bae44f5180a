using System.Web.UI.WebControls;

namespace Welririx.UI.Web.Controls
{
	/// <summary>
	/// A column of a Grid: Bind names the component property it shows ("Attachment.Description"),
	/// DataField the column of a DataTable (default: the property of Bind), so one column can show
	/// components and DataTable rows. Html columns are written
	/// as they are; clicking an Icon column raises the grid's IconClickRule.
	/// </summary>
	public class GridColumn : WebControl
	{
		public string Bind { get; set; }
		public string HeaderText { get; set; }
		public string DataField { get; set; }
		public bool Html { get; set; }
		public bool Icon { get; set; }

		internal string Field
		{
			get
			{
				if (!string.IsNullOrEmpty(DataField))
					return DataField;
				if (!string.IsNullOrEmpty(Bind))
					return Bind.Substring(Bind.IndexOf('.') + 1);
				return ID;
			}
		}

		/// <summary>The component property the column shows: the property of Bind, else Field.</summary>
		internal string Property
		{
			get { return string.IsNullOrEmpty(Bind) ? Field : Bind.Substring(Bind.IndexOf('.') + 1); }
		}
	}
}
