namespace Welririx.Core.ConfigurationNew.Derived.Welririx8
{
	/// <summary>
	/// The account used to fetch documents over the network (appSettings "Welririx8.*").
	/// </summary>
	public class Welririx8Config
	{
		public string NetworkAccessUser
		{
			get { return ServerApplication.GetSetting("Welririx8.NetworkAccessUser"); }
		}

		public string NetworkAccessPassword
		{
			get { return ServerApplication.GetSetting("Welririx8.NetworkAccessPassword"); }
		}

		public string NetworkAccessDomain
		{
			get { return ServerApplication.GetSetting("Welririx8.NetworkAccessDomain"); }
		}
	}
}
