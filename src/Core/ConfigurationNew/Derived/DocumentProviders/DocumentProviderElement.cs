/*
 * Maps one provider between its XML element and typed properties, so the provider list can read
 * each "provider" child into this class and write it back through ToXml. The parameterless
 * constructor serves providers added in code, whose values are then set one by one.
 */
using System;
using System.Globalization;
using System.Xml;

namespace Welririx.Core.ConfigurationNew.Derived.DocumentProviders
{
	/// <summary>
	/// One document provider: Type "EDMS" for an EDMS provider (loaded from AssemblyLocation and
	/// ProviderFullClassName, with its event handler keys), "File" for the file server provider.
	/// </summary>
	[Serializable]
	public class DocumentProviderElement
	{
		public string Type { get; set; }
		public string Name { get; set; }
		public string AssemblyLocation { get; set; }
		public string ProviderFullClassName { get; set; }
		public int SearchFormulaKey { get; set; }
		public int AddFormulaKey { get; set; }
		public int AddContainerSearchFormulaKey { get; set; }

		public DocumentProviderElement()
		{
		}

		/// <summary>
		/// A missing attribute reads as "", so a string property becomes "" and a key becomes 0;
		/// CastToInt also gives 0 for text that is not a whole number, e.g. "abc".
		/// </summary>
		internal DocumentProviderElement(XmlElement element)
		{
			Type = element.GetAttribute("type");
			Name = element.GetAttribute("name");
			AssemblyLocation = element.GetAttribute("assemblyLocation");
			ProviderFullClassName = element.GetAttribute("providerFullClassName");
			SearchFormulaKey = element.GetAttribute("searchFormulaKey").CastToInt();
			AddFormulaKey = element.GetAttribute("addFormulaKey").CastToInt();
			AddContainerSearchFormulaKey = element.GetAttribute("addContainerSearchFormulaKey").CastToInt();
		}

		/// <summary>
		/// Null strings are written as "" and keys in invariant digits, so reading the element back
		/// through the XmlElement constructor gives the same values.
		/// </summary>
		internal XmlElement ToXml(XmlDocument doc)
		{
			XmlElement element = doc.CreateElement("provider");
			element.SetAttribute("name", Name ?? "");
			element.SetAttribute("type", Type ?? "");
			element.SetAttribute("assemblyLocation", AssemblyLocation ?? "");
			element.SetAttribute("providerFullClassName", ProviderFullClassName ?? "");
			element.SetAttribute("searchFormulaKey", SearchFormulaKey.ToString(CultureInfo.InvariantCulture));
			element.SetAttribute("addFormulaKey", AddFormulaKey.ToString(CultureInfo.InvariantCulture));
			element.SetAttribute("addContainerSearchFormulaKey", AddContainerSearchFormulaKey.ToString(CultureInfo.InvariantCulture));
			return element;
		}
	}
}
