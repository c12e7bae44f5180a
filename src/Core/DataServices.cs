using System;
using System.Collections;
using System.Data;
using Welririx.Core.Data;

namespace Welririx.Core
{
	/// <summary>Runs given SQL text.</summary>
	public static class DataServices
	{
		/// <summary>
		/// Runs the SQL as it is and fills result with what it returns. provider is the connection
		/// string (the site's when null); parameters, when given, is an IDictionary of @name values.
		/// </summary>
		public static Result ExecSQL(object provider, string sql, object parameters, ref DataSet result)
		{
			try
			{
				result = new DataSet();
				DataTable table = new DataTable();
				Db.Fill(table, null, provider, sql, parameters as IDictionary);
				result.Tables.Add(table);
				return Result.Success;
			}
			catch (Exception ex)
			{
				return Db.Error(ex);
			}
		}
	}
}
