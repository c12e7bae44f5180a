using Welririx.Core.Business;

namespace Welririx.Core.Security
{
	/// <summary>
	/// The signed-in user: its access ids, its resource rights and its database provider.
	/// </summary>
	public interface IUserInfo : IComponent
	{
		bool HaveAccRight(string resourcePath, string resourcePath2);
		bool HaveAccRight(string resourcePath);
		bool HasAccess(int accessId);
		object UsersDefaultProvider { get; }
	}
}
