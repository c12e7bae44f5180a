using Welririx.Core;

namespace Welririx.UI.Web.Controls
{
	/// <summary>
	/// A change of the page that an applet asks for (Page.AddCommand): it changes the named control
	/// where that control is on the page and/or adds a script that runs when the page has loaded.
	/// </summary>
	public abstract class Command
	{
		public abstract Result Execute(Page page);

		protected static Result Missing(string controlId)
		{
			return new Result(0, ResultSeverity.Recoverable, "No control " + controlId + " on the page");
		}
	}

	/// <summary>
	/// Runs a script when the page has loaded.
	/// </summary>
	public class CmdRenderScript : Command
	{
		private readonly string _script;

		public CmdRenderScript(string script)
		{
			_script = script;
		}

		public override Result Execute(Page page)
		{
			page.AddScript(_script);
			return Result.Success;
		}
	}

	/// <summary>
	/// Tells the page whether its data is saved.
	/// </summary>
	public class CmdSetPageState : Command
	{
		private readonly bool _saved;

		public CmdSetPageState(bool saved)
		{
			_saved = saved;
		}

		public override Result Execute(Page page)
		{
			page.AddScript("wxPageState(" + (_saved ? "true" : "false") + ");");
			return Result.Success;
		}
	}

	/// <summary>
	/// Sets a property of the control named so (exact spelling, e.g. "Required") or else the HTML
	/// attribute of that name.
	/// </summary>
	public class CmdSetControlAttribute : Command
	{
		private readonly string _controlId;
		private readonly string _attribute;
		private readonly string _value;

		public CmdSetControlAttribute(string controlId, string attribute, string value)
		{
			_controlId = controlId;
			_attribute = attribute;
			_value = value;
		}

		public override Result Execute(Page page)
		{
			System.Web.UI.WebControls.WebControl control = page.FindControlDeep(_controlId) as System.Web.UI.WebControls.WebControl;
			if (control == null)
				return Missing(_controlId);
			System.Reflection.PropertyInfo property = control.GetType().GetProperty(_attribute);
			if (property != null && property.CanWrite)
				property.SetValue(control, VisualApplet.ConvertValue(_value, property.PropertyType), null);
			else
				control.Attributes[_attribute] = _value;
			return Result.Success;
		}
	}
}
