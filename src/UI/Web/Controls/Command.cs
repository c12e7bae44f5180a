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
	/// Base of the commands that change one control of the page, found by its id.
	/// </summary>
	public abstract class ControlCommand<T> : Command where T : System.Web.UI.Control
	{
		private readonly string _controlId;

		protected ControlCommand(string controlId)
		{
			_controlId = controlId;
		}

		public override Result Execute(Page page)
		{
			T control = page.FindControlDeep(_controlId) as T;
			if (control == null)
				return Missing(_controlId);
			return Apply(control) ? Result.Success : new Result(0, ResultSeverity.Recoverable, "No such item in " + _controlId);
		}

		/// <summary>Changes the control; false when what is to change (e.g. a tree node) is not there.</summary>
		protected abstract bool Apply(T control);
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
	/// Sets a property of the control named so (in any case, e.g. "Required" or "enabled") or else
	/// the HTML attribute of that name.
	/// </summary>
	public class CmdSetControlAttribute : ControlCommand<System.Web.UI.WebControls.WebControl>
	{
		private readonly string _attribute;
		private readonly string _value;

		public CmdSetControlAttribute(string controlId, string attribute, string value) : base(controlId)
		{
			_attribute = attribute;
			_value = value;
		}

		protected override bool Apply(System.Web.UI.WebControls.WebControl control)
		{
			System.Reflection.PropertyInfo property = control.GetType().GetProperty(_attribute,
				System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.IgnoreCase);
			if (property != null && property.CanWrite)
				property.SetValue(control, VisualApplet.ConvertValue(_value, property.PropertyType), null);
			else
				control.Attributes[_attribute] = _value;
			return true;
		}
	}
}
