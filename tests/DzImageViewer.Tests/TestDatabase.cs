/*
 * Gives each test its own temporary data folder: CreateEncrypted copies InitialDB.sqlite3 from the
 * program folder and sets the password, Create also runs the upgrade and throws if it fails, and
 * Execute runs SQL with @p0, @p1 and so on bound from its arguments.
 */
using System;
using System.Data.SQLite;
using System.IO;
using DORDARIO.DzIMAGE.DzImageViewer;
using DORDARIO.DzIMAGE.DzImageViewer.VersionUpHelper;

namespace DzImageViewer.Tests
{
	/// <summary>
	/// A data folder of the test's own with the database as App.InitializeApp and the upgrade leave it.
	/// </summary>
	public static class TestDatabase
	{
		public static string CreateEncrypted()
		{
			var dir = Path.Combine(Path.GetTempPath(), "dzimage-test-" + Guid.NewGuid().ToString("N"));
			// Set first, so that the folders and database path read below point into the new
			// folder.
			AppSettings.Default.DataDir = dir;
			Directory.CreateDirectory(AppSettings.Default.DBFileDir);
			Directory.CreateDirectory(AppSettings.Default.ImageFileDir);
			File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "InitialDB.sqlite3"), AppSettings.Default.DBFileFullPath);
			using (var con = new SQLiteConnection(AppSettings.Default.ConnectionString_NoPassword))
			{
				con.Open();
				// Encrypts the copy, so from here on only ConnectionString, with the password, can
				// read it.
				con.ChangePassword(AppSettings.Default.DBFilePassword);
			}
			return dir;
		}

		public static string Create()
		{
			var dir = CreateEncrypted();
			if (!new DBVersionUpClass().DoVersionUp()) throw new InvalidOperationException("upgrade failed");
			return dir;
		}

		public static long Execute(string sql, params object[] args)
		{
			using (var con = new SQLiteConnection(AppSettings.Default.ConnectionString))
			using (var cmd = con.CreateCommand())
			{
				con.Open();
				cmd.CommandText = sql;
				for (int i = 0; i < args.Length; i++) cmd.Parameters.AddWithValue("@p" + i, args[i] ?? DBNull.Value);
				var r = cmd.ExecuteScalar();
				// NULL, DBNull and no row all give 0, the same as a count of 0; tests append
				// SELECT last_insert_rowid() to an INSERT to get the new id.
				return r == null || r is DBNull ? 0 : Convert.ToInt64(r);
			}
		}
	}
}
