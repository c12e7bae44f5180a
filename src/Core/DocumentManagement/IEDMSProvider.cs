namespace Welririx.Core.DocumentManagement
{
	/// <summary>
	/// An outside document management system. Providers are loaded from the assembly and class
	/// that the document provider list names for them.
	/// </summary>
	public interface IEDMSProvider
	{
	}
}
