namespace Welririx.Core.Web
{
	/// <summary>
	/// Builds JavaScript text from server values.
	/// </summary>
	public static class JSUtils
	{
		/// <summary>The value as a quoted JavaScript string literal.</summary>
		public static string Quote(string value)
		{
			return "\"" + EscapeString(value) + "\"";
		}

		/// <summary>The value escaped for use inside a quoted JavaScript string.</summary>
		public static string EscapeString(string value)
		{
			return System.Web.HttpUtility.JavaScriptStringEncode(value);
		}
	}
}
