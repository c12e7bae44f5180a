/*
 * Commands that change a DropDownBox found by id: clear its items, append one item, or select an
 * item by value. Each succeeds once the box is found; ControlCommand reports a missing box.
 */
namespace Welririx.UI.Web.Controls
{
	public class CmdClearDropDownBox : ControlCommand<DropDownBox>
	{
		public CmdClearDropDownBox(string controlId) : base(controlId)
		{
		}

		protected override bool Apply(DropDownBox box)
		{
			box.Items.Clear();
			// The browser shows the first item of a refilled list as chosen.
			box.SelectedIndex = 0;
			return true;
		}
	}

	public class CmdAddDropDownSelection : ControlCommand<DropDownBox>
	{
		private readonly string _text;
		private readonly string _value;

		public CmdAddDropDownSelection(string controlId, string text, string value) : base(controlId)
		{
			_text = text;
			_value = value;
		}

		protected override bool Apply(DropDownBox box)
		{
			box.Items.Add(new DropDownItem(_text, _value));
			return true;
		}
	}

	public class CmdSetDropDownBoxSelectedValue : ControlCommand<DropDownBox>
	{
		private readonly string _value;

		public CmdSetDropDownBoxSelectedValue(string controlId, string value) : base(controlId)
		{
			_value = value;
		}

		protected override bool Apply(DropDownBox box)
		{
			// A value that no item has leaves the selection unchanged, yet the command still
			// reports success.
			box.SelectedValue = _value;
			return true;
		}
	}
}
