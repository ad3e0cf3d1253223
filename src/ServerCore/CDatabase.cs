using Mono.Data.Sqlite;

namespace Obrefen.UAT.ServerCore
{
	/// <summary>
	/// The data store: one SQLite file in the working directory, made from uat.sql.
	/// </summary>
	internal class CDatabase
	{
		public const string DATABASE_FILE = "uat.db";

		public static SqliteConnection Open()
		{
			SqliteConnection connection = new SqliteConnection("Data Source=" + DATABASE_FILE + ";FailIfMissing=True");
			connection.Open();
			return connection;
		}

		/// <summary>
		/// A command whose values are bound to the parameters @p0, @p1 and so on, in order.
		/// </summary>
		public static SqliteCommand Command(SqliteConnection connection, string sql, params object[] values)
		{
			SqliteCommand command = new SqliteCommand(sql, connection);
			for(int i = 0; i < values.Length; i++)
				command.Parameters.AddWithValue("@p" + i, values[i]);
			return command;
		}
	}
}
