using Welririx.Core.ConfigurationNew.Derived.Welririx8;

namespace Welririx.Core.ConfigurationNew
{
	/// <summary>
	/// Gives the configuration objects by name ("Welririx8").
	/// </summary>
	public class ConfigContext
	{
		/// <summary>The configuration of that name, or null when there is none.</summary>
		public object GetConfig(string name)
		{
			if (name == "Welririx8")
				return new Welririx8Config();
			return null;
		}
	}
}
