using System;
using System.Globalization;

namespace Welririx.Core
{
	/// <summary>
	/// Lenient conversions of posted and stored values: what cannot be read gives the default.
	/// </summary>
	public static class Converter
	{
		/// <summary>An int, a numeric value or a string holding a whole number; anything else gives 0.</summary>
		public static int CastToInt(this object value)
		{
			if (value == null || value is DBNull)
				return 0;
			string text = value as string;
			if (text == null)
				return Convert.ToInt32(value, CultureInfo.InvariantCulture);
			int number;
			return int.TryParse(text.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out number) ? number : 0;
		}

		/// <summary>"true", "1", "yes", "y" and "on" (any case) are true; anything else is false.</summary>
		public static bool StringToBoolean(string value)
		{
			switch ((value ?? "").Trim().ToLowerInvariant())
			{
				case "true":
				case "1":
				case "yes":
				case "y":
				case "on":
					return true;
				default:
					return false;
			}
		}
	}
}
