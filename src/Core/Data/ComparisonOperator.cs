namespace Welririx.Core.Data
{
	/// <summary>
	/// How a filter compares a column with its value. Equal and EqualTo are the same operator.
	/// </summary>
	public enum ComparisonOperator
	{
		Equal = 0,
		EqualTo = 0,
		NotEqualTo = 1,
		Like = 2
	}
}
