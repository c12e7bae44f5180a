namespace Welririx.Core.SysConfig
{
	/// <summary>
	/// Entry to the system settings.
	/// </summary>
	public class SysConfigManager
	{
		public SystemConfig Config
		{
			get { return new SystemConfig(); }
		}
	}
}
