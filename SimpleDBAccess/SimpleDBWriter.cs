/*
 * Collects UPDATE, INSERT and raw-SQL commands in CommandList and runs them in list order inside
 * one SQLite transaction on a new connection. DoWrite builds each statement with MakeCommandText,
 * binds the values as parameters, and commits only after the last command succeeds. Any exception
 * goes to the debug log and comes back as false, with nothing committed.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Linq;

namespace DORDARIO.DzIMAGE.DzImageViewer.SimpleDBAccess
{
	/// <summary>
	/// 複数の更新コマンドを1トランザクションで実行する
	/// </summary>
	public class SimpleDBWriter
	{
		public enum CommandKind
		{
			UPDATE,
			INSERT,
			/// <summary>tablename に書かれたSQL文をそのまま実行する</summary>
			CommandExecuteNonQueryForDrm,
		}

		public class WhereClause
		{
			public string format = null;
			public Dictionary<string, object> args = new Dictionary<string, object>();
		}

		public class Command
		{
			public CommandKind kind;
			public string tablename;
			/// <summary>
			/// Keys go into the SQL text as column names, so they must be valid ones; null values
			/// are stored as NULL.
			/// </summary>
			public Dictionary<string, object> fields = new Dictionary<string, object>();
			public WhereClause where = new WhereClause();
		}

		public List<Command> CommandList = new List<Command>();

		public Command NewCommand()
		{
			return new Command();
		}

		/// <summary>
		/// Returns true after commit, also for an empty CommandList; on failure the transaction is
		/// disposed without Commit, so commands already run in this call are rolled back too.
		/// </summary>
		public bool DoWrite()
		{
			try
			{
				using (var con = new SQLiteConnection(AppSettings.Default.ConnectionString))
				{
					con.Open();
					using (var tran = con.BeginTransaction())
					{
						foreach (var c in CommandList)
						{
							using (var cmd = con.CreateCommand())
							{
								cmd.Transaction = tran;
								cmd.CommandText = MakeCommandText(c);
								// 値はすべてパラメータで渡す（列の値は @f_列名）
								foreach (var f in c.fields) cmd.Parameters.AddWithValue("@f_" + f.Key, f.Value ?? DBNull.Value);
								foreach (var a in c.where.args) cmd.Parameters.AddWithValue(a.Key, a.Value ?? DBNull.Value);
								cmd.ExecuteNonQuery();
							}
						}
						tran.Commit();
					}
				}
				return true;
			}
			catch (Exception e)
			{
				DebugLogClass.DebugLog.WriteLines(new string[] { "[DB更新]", e.Message });
				return false;
			}
		}

		private static string MakeCommandText(Command c)
		{
			switch (c.kind)
			{
				case CommandKind.UPDATE:
					return string.Format("UPDATE {0} SET {1}{2}", c.tablename,
						string.Join(", ", c.fields.Keys.Select(k => k + " = @f_" + k)),
						string.IsNullOrEmpty(c.where.format) ? "" : " WHERE " + c.where.format);
				case CommandKind.INSERT:
					return string.Format("INSERT INTO {0} ({1}) VALUES ({2})", c.tablename,
						string.Join(", ", c.fields.Keys),
						string.Join(", ", c.fields.Keys.Select(k => "@f_" + k)));
				default:
					return c.tablename;
			}
		}
	}
}
