namespace Welririx.Core.SysConfig
{
	/// <summary>
	/// The system settings, by area.
	/// </summary>
	public class SystemConfig
	{
		public AttachmentsConfig Attachments
		{
			get { return new AttachmentsConfig(); }
		}
	}
}
