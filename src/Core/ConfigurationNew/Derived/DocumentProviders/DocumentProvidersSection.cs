using System;
using System.Xml;

namespace Welririx.Core.ConfigurationNew.Derived.DocumentProviders
{
	/// <summary>
	/// The document providers section: holds the provider list.
	/// </summary>
	[Serializable]
	public class DocumentProvidersSection
	{
		private readonly DocumentProviderList _list;

		public DocumentProvidersSection(XmlElement root)
		{
			_list = new DocumentProviderList(root);
		}

		public DocumentProviderList List
		{
			get { return _list; }
		}
	}
}
