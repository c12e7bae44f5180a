using System.Collections.Generic;

namespace Welririx.Core.DocumentManagement
{
	/// <summary>
	/// An outside document management system. Providers are loaded from the assembly and class
	/// that the document provider list names for them.
	/// </summary>
	public interface IEDMSProvider
	{
		/// <summary>Stores a copy of the file with the metadata and returns the URI of the new document.</summary>
		string AddDocument(string filePath, IDictionary<string, string> metadata);
	}
}
