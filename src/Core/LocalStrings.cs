using System.Collections.Generic;
using System.Xml;

namespace Welririx.Core
{
	/// <summary>
	/// The texts shown to the user, by name, read from App_Data/strings.xml
	/// (&lt;string name="Key"&gt;text with {0} placeholders&lt;/string&gt;).
	/// </summary>
	public class LocalStrings
	{
		private readonly Dictionary<string, string> _texts = new Dictionary<string, string>();

		public LocalStrings(string fileName)
		{
			XmlDocument doc = new XmlDocument();
			doc.Load(fileName);
			foreach (XmlElement element in doc.DocumentElement.SelectNodes("string"))
				_texts[element.GetAttribute("name")] = element.InnerText;
		}

		/// <summary>Sets value to the text of the key; fails and leaves value as it was when the key is unknown.</summary>
		public Result LoadLocalString(ref string value, string key)
		{
			string text;
			if (!_texts.TryGetValue(key, out text))
				return new Result(1, ResultSeverity.Error, "Local string '" + key + "' not found.");
			value = text;
			return Result.Success;
		}

		/// <summary>The text of the key, or the key itself when it is unknown.</summary>
		public string LoadLocalString(string key)
		{
			string value = key;
			LoadLocalString(ref value, key);
			return value;
		}

		/// <summary>Sets value to the text of the key with its placeholders filled from args.</summary>
		public Result LoadLocalString(ref string value, object context, string key, params object[] args)
		{
			string text = null;
			Result result = LoadLocalString(ref text, key);
			if (result.IsSuccess)
				value = string.Format(text, args);
			return result;
		}
	}
}
