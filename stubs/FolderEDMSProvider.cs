// A stand-in for an outside document management system (EDMS): it is not part of the program.
// The document provider list names this DLL and class as an EDMS provider; the provider keeps
// each document in a folder of the site (App_Data/EDMS/Store, one sub-folder per document, its
// metadata beside it) and gives back the document's file:// URI, which the show and download
// pages read.

using System;
using System.Collections.Generic;
using System.IO;
using Welririx.Core;
using Welririx.Core.DocumentManagement;

namespace Welririx.Stubs
{
	/// <summary>
	/// An EDMS that stores documents in a folder and names them by file:// URIs.
	/// </summary>
	public class FolderEDMSProvider : IEDMSProvider
	{
		/// <summary>The folder of the documents: App_Data/EDMS/Store of the site.</summary>
		public static string StorePath
		{
			get { return ServerApplication.AppDataPath(Path.Combine("EDMS", "Store")); }
		}

		/// <summary>Copies the file into a new folder of the store, writes its metadata beside it ("name=value" lines) and returns its URI.</summary>
		public string AddDocument(string filePath, IDictionary<string, string> metadata)
		{
			string id = Guid.NewGuid().ToString("N");
			string document = Path.Combine(Path.Combine(StorePath, id), Path.GetFileName(filePath));
			using (FileStream source = File.OpenRead(filePath))
			{
				Directory.CreateDirectory(Path.GetDirectoryName(document));
				using (FileStream copy = File.Create(document))
					source.CopyTo(copy);
			}
			List<string> lines = new List<string>();
			foreach (KeyValuePair<string, string> entry in metadata)
				lines.Add(entry.Key + "=" + entry.Value);
			File.WriteAllLines(Path.Combine(StorePath, id + ".metadata"), lines.ToArray());
			return new Uri(document).AbsoluteUri;
		}
	}
}
