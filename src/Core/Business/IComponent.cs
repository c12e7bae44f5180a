using Welririx.Core.Data;
using Welririx.Core.Security;

namespace Welririx.Core.Business
{
	/// <summary>
	/// A business component: one row of a table (or a collection of rows) with its properties.
	/// </summary>
	public interface IComponent
	{
		object PrimaryKey { get; set; }
		string MonikerName { get; }
		IUserInfo UserInfo { get; }
		object Parent { get; }

		Result LoadByKey();
		Result LoadByID();
		Result Add();
		Result Clear();

		object GetProperty(string name);
		Result SetProperty(string name, object value);
		object GetDataValue(string name);
		SchemaTable GetTheSchemaTable();
	}
}
