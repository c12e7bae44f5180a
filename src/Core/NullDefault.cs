namespace Welririx.Core
{
	/// <summary>
	/// The values that stand for "not given".
	/// </summary>
	public static class NullDefault
	{
		public static string StringDefault
		{
			get { return ""; }
		}
	}
}
