/*
 * Commands that change one named button, such as btnSave, on the page's navigation bars. Execute
 * walks every NavigationBar the page finds and hands each bar that has the button to the
 * subclass's Apply. It reports Missing for the id when no bar has the button. The subclasses only
 * keep the value given at construction and pass it to one NavigationBar setter.
 */
using Welririx.Core;

namespace Welririx.UI.Web.Controls
{
	/// <summary>
	/// Base of the commands that change an internal button (btnSave, ...) of the page's navigation bars.
	/// </summary>
	public abstract class ButtonCommand : Command
	{
		private readonly string _buttonId;

		protected ButtonCommand(string buttonId)
		{
			_buttonId = buttonId;
		}

		public override Result Execute(Page page)
		{
			bool found = false;
			foreach (NavigationBar bar in page.FindAll<NavigationBar>())
			{
				if (bar.HasButton(_buttonId))
				{
					Apply(bar, _buttonId);
					// The loop goes on after a match, so a button present in several bars is
					// changed in each of them.
					found = true;
				}
			}
			return found ? Result.Success : Missing(_buttonId);
		}

		protected abstract void Apply(NavigationBar bar, string buttonId);
	}

	public class CmdSetInternalButtonDisabled : ButtonCommand
	{
		private readonly bool _disabled;

		public CmdSetInternalButtonDisabled(string buttonId, bool disabled) : base(buttonId)
		{
			_disabled = disabled;
		}

		/// <summary>
		/// Apply runs once for each bar that holds the button, always with the same _disabled
		/// value.
		/// </summary>
		protected override void Apply(NavigationBar bar, string buttonId)
		{
			bar.SetDisabled(buttonId, _disabled);
		}
	}

	public class CmdSetInternalButtonVisible : ButtonCommand
	{
		private readonly bool _visible;

		public CmdSetInternalButtonVisible(string buttonId, bool visible) : base(buttonId)
		{
			_visible = visible;
		}

		protected override void Apply(NavigationBar bar, string buttonId)
		{
			bar.SetVisible(buttonId, _visible);
		}
	}

	/// <summary>Sets a property of the button (Enabled, Visible: in any case) or else an HTML attribute.</summary>
	public class CmdSetActionButtonAttribute : ButtonCommand
	{
		private readonly string _attribute;
		private readonly string _value;

		public CmdSetActionButtonAttribute(string buttonId, bool internalButton, string attribute, string value) : base(buttonId)
		{
			_attribute = attribute;
			_value = value;
		}

		protected override void Apply(NavigationBar bar, string buttonId)
		{
			bar.SetAttribute(buttonId, _attribute, _value);
		}
	}
}
