using System.Web.UI;
using System.Web.UI.WebControls;

namespace Welririx.UI.Web.Controls
{
	/// <summary>
	/// The layout of a search view: its criteria above its result grid.
	/// </summary>
	[ParseChildren(false), PersistChildren(true)]
	public class SearchGridLayout : WebControl
	{
		public SearchGridLayout() : base(HtmlTextWriterTag.Div)
		{
		}
	}
}
