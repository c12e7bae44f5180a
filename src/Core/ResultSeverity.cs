namespace Welririx.Core
{
	/// <summary>
	/// How serious a Result is, least serious first. Everything from Recoverable on is a failure.
	/// </summary>
	public enum ResultSeverity
	{
		Debug,
		Info,
		Information,
		Recoverable,
		Error,
		Severe,
		Critical,
		Fatal,
		Bug
	}
}
