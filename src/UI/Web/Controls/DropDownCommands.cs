using Welririx.Core;

namespace Welririx.UI.Web.Controls
{
	public class CmdClearDropDownBox : Command
	{
		private readonly string _controlId;

		public CmdClearDropDownBox(string controlId)
		{
			_controlId = controlId;
		}

		public override Result Execute(Page page)
		{
			DropDownBox box = page.FindControlDeep(_controlId) as DropDownBox;
			if (box == null)
				return Missing(_controlId);
			box.Items.Clear();
			box.SelectedIndex = -1;
			return Result.Success;
		}
	}

	public class CmdAddDropDownSelection : Command
	{
		private readonly string _controlId;
		private readonly string _text;
		private readonly string _value;

		public CmdAddDropDownSelection(string controlId, string text, string value)
		{
			_controlId = controlId;
			_text = text;
			_value = value;
		}

		public override Result Execute(Page page)
		{
			DropDownBox box = page.FindControlDeep(_controlId) as DropDownBox;
			if (box == null)
				return Missing(_controlId);
			box.Items.Add(new DropDownItem(_text, _value));
			return Result.Success;
		}
	}

	public class CmdSetDropDownBoxSelectedValue : Command
	{
		private readonly string _controlId;
		private readonly string _value;

		public CmdSetDropDownBoxSelectedValue(string controlId, string value)
		{
			_controlId = controlId;
			_value = value;
		}

		public override Result Execute(Page page)
		{
			DropDownBox box = page.FindControlDeep(_controlId) as DropDownBox;
			if (box == null)
				return Missing(_controlId);
			box.SelectedValue = _value;
			return Result.Success;
		}
	}
}
