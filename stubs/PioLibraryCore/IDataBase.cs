// Stand-in for the maker's PioLibraryCore: the database access the library and its data layer use,
// handed on to Microsoft.Data.Sqlite.
using Microsoft.Data.Sqlite;

namespace PioLibraryCore
{
	/// <summary>
	/// Values are bound in order to the parameters @p0, @p1, … of the SQL text.
	/// </summary>
	public interface IDataBase
	{
		/// <summary>
		/// Runs all commands in one transaction and returns the rows they changed.
		/// </summary>
		int Execute(params (string Sql, object?[] Values)[] Commands);
		List<Dictionary<string, object?>> Query(string Sql, params object?[] Values);
	}

	public class TSQLite32 : IDataBase
	{
		private readonly string ConnectionString;
		public TSQLite32(string DataBasePath)
		{
			var dir = Path.GetDirectoryName(DataBasePath);
			if (!string.IsNullOrEmpty(dir)) { Directory.CreateDirectory(dir); }
			ConnectionString = new SqliteConnectionStringBuilder { DataSource = DataBasePath }.ToString();
		}

		public int Execute(params (string Sql, object?[] Values)[] Commands)
		{
			using var conn = Open();
			using var tran = conn.BeginTransaction();
			int rows = 0;
			foreach (var c in Commands)
			{
				using var cmd = Command(conn, c.Sql, c.Values);
				rows += cmd.ExecuteNonQuery();
			}
			tran.Commit();
			return rows;
		}

		public List<Dictionary<string, object?>> Query(string Sql, params object?[] Values)
		{
			var result = new List<Dictionary<string, object?>>();
			using var conn = Open();
			using var cmd = Command(conn, Sql, Values);
			using var reader = cmd.ExecuteReader();
			while (reader.Read())
			{
				var row = new Dictionary<string, object?>();
				for (int i = 0; i < reader.FieldCount; i++)
				{
					row[reader.GetName(i)] = reader.IsDBNull(i) ? null : reader.GetValue(i);
				}
				result.Add(row);
			}
			return result;
		}

		private SqliteConnection Open()
		{
			var conn = new SqliteConnection(ConnectionString);
			conn.Open();
			return conn;
		}

		private static SqliteCommand Command(SqliteConnection conn, string Sql, object?[] Values)
		{
			var cmd = conn.CreateCommand();
			cmd.CommandText = Sql;
			for (int i = 0; i < Values.Length; i++)
			{
				cmd.Parameters.AddWithValue($"@p{i}", Values[i] ?? DBNull.Value);
			}
			return cmd;
		}
	}
}
