using System;
using System.Collections;
using System.Data;
using Npgsql;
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
				using (NpgsqlConnection connection = Db.Open(provider))
				using (NpgsqlCommand command = new NpgsqlCommand(sql, connection))
				using (NpgsqlDataAdapter adapter = new NpgsqlDataAdapter(command))
				{
					IDictionary values = parameters as IDictionary;
					if (values != null)
						foreach (DictionaryEntry entry in values)
							command.Parameters.AddWithValue(entry.Key.ToString(), entry.Value ?? DBNull.Value);
					adapter.Fill(result);
				}
				return Result.Success;
			}
			catch (Exception ex)
			{
				return Db.Error(ex);
			}
		}
	}
}
