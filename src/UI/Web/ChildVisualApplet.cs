using Welririx.Core;

namespace Welririx.UI.Web
{
	/// <summary>
	/// An applet started by another one (CallChildApplet): it shows its view in a new window and,
	/// when it closes, hands its return values to the parent's delegate.
	/// </summary>
	public class ChildVisualApplet : VisualApplet
	{
		public virtual Result InitView(object value)
		{
			return Result.Success;
		}

		/// <summary>The initial load of the view swapped into the container named by id.</summary>
		protected virtual Result InitialLoad(string id)
		{
			return Result.Success;
		}

		internal override Result LoadView(string containerId)
		{
			return InitialLoad(containerId);
		}

		/// <summary>The URL of the applet's own page, or "" when its InitView names the page.</summary>
		protected virtual string PageUrl
		{
			get { return ""; }
		}

		public virtual Result DefaultSaveRule()
		{
			return Result.Success;
		}

		public Result OpenModalWindow(string url, int width, int height, string title)
		{
			return OpenModal(url, width, height, title);
		}

		public Result CloseView(params object[] returnValues)
		{
			return Close(returnValues);
		}

		public Result CloseModalView(params object[] returnValues)
		{
			return Close(returnValues);
		}

		public string LoadLocalString(string key)
		{
			return ServerApplication.Strings.LoadLocalString(key);
		}
	}
}
