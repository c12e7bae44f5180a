using System;
using System.Collections;
using System.Data;
using Npgsql;

namespace Welririx.Core.Data
{
	/// <summary>
	/// Runs SQL on the database with its values bound as parameters @p0, @p1, ... in order (or by
	/// name), on the given transaction or else on a connection of its own.
	/// </summary>
	internal static class Db
	{
		/// <summary>Result code of a delete refused because other rows still refer to the row.</summary>
		public const long ReferencedRowCode = 6012;

		/// <summary>Opens a connection with the provider's connection string (the site's when null).</summary>
		public static NpgsqlConnection Open(object provider)
		{
			NpgsqlConnection connection = new NpgsqlConnection(provider as string ?? ServerApplication.ConnectionString);
			connection.Open();
			return connection;
		}

		public static DataTable Query(NpgsqlTransaction transaction, string sql, params object[] values)
		{
			DataTable table = new DataTable();
			Fill(table, transaction, null, sql, Positional(values));
			return table;
		}

		/// <summary>Fills the table with what the SQL returns; parameters maps each @name to its value.</summary>
		public static void Fill(DataTable table, NpgsqlTransaction transaction, object provider, string sql, IDictionary parameters)
		{
			Run(transaction, provider, sql, parameters, delegate(NpgsqlCommand command)
			{
				using (NpgsqlDataAdapter adapter = new NpgsqlDataAdapter(command))
					return adapter.Fill(table);
			});
		}

		public static int Execute(NpgsqlTransaction transaction, string sql, params object[] values)
		{
			return Run(transaction, null, sql, Positional(values), command => command.ExecuteNonQuery());
		}

		public static object Scalar(NpgsqlTransaction transaction, string sql, params object[] values)
		{
			return Run(transaction, null, sql, Positional(values), command => command.ExecuteScalar());
		}

		/// <summary>The values under the names p0, p1, ...</summary>
		public static IDictionary Positional(object[] values)
		{
			Hashtable parameters = new Hashtable();
			for (int i = 0; i < values.Length; i++)
				parameters["p" + i] = values[i];
			return parameters;
		}

		private static T Run<T>(NpgsqlTransaction transaction, object provider, string sql, IDictionary parameters, Func<NpgsqlCommand, T> action)
		{
			NpgsqlConnection connection = transaction != null ? transaction.Connection : Open(provider);
			try
			{
				using (NpgsqlCommand command = new NpgsqlCommand(sql, connection, transaction))
				{
					if (parameters != null)
						foreach (DictionaryEntry entry in parameters)
							command.Parameters.AddWithValue(entry.Key.ToString(), entry.Value ?? DBNull.Value);
					return action(command);
				}
			}
			finally
			{
				if (transaction == null)
					connection.Dispose();
			}
		}

		/// <summary>The failed result for an exception; a row still referred to gives code 6012.</summary>
		public static Result Error(Exception exception)
		{
			PostgresException postgres = exception as PostgresException;
			if (postgres != null && postgres.SqlState == "23503")
				return new Result(ReferencedRowCode, ResultSeverity.Error, postgres.MessageText, exception);
			return new Result(-1, ResultSeverity.Error, exception);
		}
	}
}
