using System;
using System.Xml;

namespace Welririx.Core.ConfigurationNew.Derived.DocumentProviders
{
	/// <summary>
	/// The document provider list of App_Data/DocumentProviders.xml: the built-in file server
	/// provider and the EDMS providers. Edit a writable clone, then Save it.
	/// </summary>
	[Serializable]
	public class DocumentProvidersConfig
	{
		private readonly string _fileName;
		private readonly DocumentProvidersSection _config;

		/// <summary>Reads the list from the file.</summary>
		public DocumentProvidersConfig(string fileName)
		{
			XmlDocument doc = new XmlDocument();
			doc.Load(fileName);
			_fileName = fileName;
			_config = new DocumentProvidersSection(doc.DocumentElement);
		}

		private DocumentProvidersConfig(string fileName, XmlElement root)
		{
			_fileName = fileName;
			_config = new DocumentProvidersSection(root);
		}

		public DocumentProvidersSection Config
		{
			get { return _config; }
		}

		/// <summary>An independent copy that can be changed and saved.</summary>
		public DocumentProvidersConfig CreateWritableClone()
		{
			return new DocumentProvidersConfig(_fileName, ToXml(null).DocumentElement);
		}

		/// <summary>Writes the list to its file, with the comment at the top.</summary>
		public void Save(string comment)
		{
			ToXml(comment).Save(_fileName);
		}

		private XmlDocument ToXml(string comment)
		{
			XmlDocument doc = new XmlDocument();
			doc.AppendChild(doc.CreateXmlDeclaration("1.0", "utf-8", null));
			if (!string.IsNullOrEmpty(comment))
				doc.AppendChild(doc.CreateComment(" " + comment + " "));
			XmlElement root = doc.CreateElement("documentProviders");
			doc.AppendChild(root);
			_config.List.WriteTo(root);
			return doc;
		}
	}
}
