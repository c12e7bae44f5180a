using System;
using System.Collections.Generic;
using System.Xml;

namespace Welririx.Core.ConfigurationNew.Derived.DocumentProviders
{
	/// <summary>
	/// The providers, in file order, and whether documents are fetched with the server's own
	/// credentials.
	/// </summary>
	[Serializable]
	public class DocumentProviderList
	{
		private readonly List<DocumentProviderElement> _providers = new List<DocumentProviderElement>();
		private readonly bool _useDefaultCredentials;

		public DocumentProviderList(XmlElement root)
		{
			_useDefaultCredentials = Converter.StringToBoolean(root.GetAttribute("useDefaultCredentials"));
			foreach (XmlElement element in root.SelectNodes("provider"))
				_providers.Add(new DocumentProviderElement(element));
		}

		public IEnumerable<DocumentProviderElement> DocumentProviders
		{
			get { return _providers; }
		}

		public bool UseDefaultCredentials
		{
			get { return _useDefaultCredentials; }
		}

		/// <summary>Adds a provider of that name and returns it for its other values to be set.</summary>
		public DocumentProviderElement Add(string name)
		{
			DocumentProviderElement provider = new DocumentProviderElement();
			provider.Name = name;
			_providers.Add(provider);
			return provider;
		}

		/// <summary>Removes the provider with the element's name.</summary>
		public void Remove(DocumentProviderElement element)
		{
			_providers.RemoveAll(p => p.Name == element.Name);
		}

		internal void WriteTo(XmlElement root)
		{
			root.SetAttribute("useDefaultCredentials", _useDefaultCredentials ? "true" : "false");
			foreach (DocumentProviderElement provider in _providers)
				root.AppendChild(provider.ToXml(root.OwnerDocument));
		}
	}
}
