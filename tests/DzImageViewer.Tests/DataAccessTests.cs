/*
 * Checks the database layer against a fresh data folder per test: the upgrade of the shipped
 * initial database and its repeatability, encryption, the visibility update, rollback in
 * SimpleDBWriter and the null result of LinqDBAccess on errors. Each test builds its database
 * through TestDatabase and reads results back with TestDatabase.Execute, which turns NULL into 0.
 * The DataDir collection keeps these tests from running alongside others that change the shared
 * AppSettings.Default.DataDir.
 */
using System;
using System.Data.SQLite;
using System.Linq;
using DORDARIO.DzIMAGE.DzImageViewer;
using DORDARIO.DzIMAGE.DzImageViewer.ImageUtils;
using DORDARIO.DzIMAGE.DzImageViewer.Models;
using DORDARIO.DzIMAGE.DzImageViewer.SimpleDBAccess;
using DORDARIO.DzIMAGE.DzImageViewer.VersionUpHelper;
using Xunit;

namespace DzImageViewer.Tests
{
	[Collection("DataDir")]
	public class DataAccessTests
	{
		/// <summary>
		/// Joins every schema statement in sqlite_master, sorted by name, into one string so two
		/// schemas compare as plain strings.
		/// </summary>
		static string Schema()
		{
			using (var con = new SQLiteConnection(AppSettings.Default.ConnectionString))
			using (var cmd = new SQLiteCommand("SELECT group_concat(sql, ';') FROM (SELECT sql FROM sqlite_master ORDER BY name)", con))
			{
				con.Open();
				return (string)cmd.ExecuteScalar();
			}
		}

		[Fact]
		public void StartEncryptsAndUpgradesTheInitialDatabase()
		{
			TestDatabase.CreateEncrypted();
			Assert.True(new DBVersionUpClass().DoVersionUp());
			Assert.Equal(100401, TestDatabase.Execute("SELECT col_version FROM v_version"));
			foreach (var view in new[] { "v_pictures_information", "v_patients_information", "v_dates_picture_status", "v_patients_picture_status", "v_pictures_information_trash" })
				Assert.Equal(0, TestDatabase.Execute("SELECT count(*) FROM " + view));
			var lda = new LinqDBAccess { cbfunc = ctx => ctx.GetTable<VPicturesInformation>().Count(t => !t.DeletFlag) };
			Assert.Equal(0, lda.DoAccess());

			// A second DoVersionUp on an upgraded database must succeed and leave the schema
			// string unchanged.
			var schema = Schema();
			Assert.True(new DBVersionUpClass().DoVersionUp());
			Assert.Equal(schema, Schema());

			// Open succeeds without the password; the failure is expected at the first query,
			// which cannot read the encrypted file.
			using (var con = new SQLiteConnection(AppSettings.Default.ConnectionString_NoPassword))
			using (var cmd = new SQLiteCommand("SELECT count(*) FROM sqlite_master", con))
			{
				con.Open();
				Assert.ThrowsAny<SQLiteException>(() => cmd.ExecuteScalar());
			}
		}

		[Fact]
		public void MakeVisibleShowsHiddenRowsButNotDeletedOnes()
		{
			TestDatabase.Create();
			// P2 and b.jpg are hidden and also deleted; only rows with col_delete_flag 0 may
			// become visible, so the view ends with one picture.
			TestDatabase.Execute("INSERT INTO tbl_patients_information (col_code, col_is_visible, col_delete_flag) VALUES ('P1', 0, 0), ('P2', 0, 1)");
			TestDatabase.Execute("INSERT INTO tbl_pictures_information (col_file_physical_name, col_is_visible, col_delete_flag) VALUES ('a.jpg', 0, 0), ('b.jpg', 0, 1)");

			Assert.True(RegistUtils.MakePatientsAndPicturesVisible());

			Assert.Equal(1, TestDatabase.Execute("SELECT col_is_visible FROM tbl_patients_information WHERE col_code = 'P1'"));
			Assert.Equal(0, TestDatabase.Execute("SELECT col_is_visible FROM tbl_patients_information WHERE col_code = 'P2'"));
			Assert.Equal(1, TestDatabase.Execute("SELECT col_is_visible FROM tbl_pictures_information WHERE col_file_physical_name = 'a.jpg'"));
			Assert.Equal(0, TestDatabase.Execute("SELECT col_is_visible FROM tbl_pictures_information WHERE col_file_physical_name = 'b.jpg'"));
			Assert.Equal(1, TestDatabase.Execute("SELECT count(*) FROM v_pictures_information"));
		}

		[Fact]
		public void WriterRollsBackEveryCommandWhenOneFails()
		{
			TestDatabase.Create();
			var id = TestDatabase.Execute("INSERT INTO tbl_pictures_information (col_file_physical_name, col_comment) VALUES ('a.jpg', 'old'); SELECT last_insert_rowid()");
			var writer = new SimpleDBWriter();
			var update = writer.NewCommand();
			update.kind = SimpleDBWriter.CommandKind.UPDATE;
			update.tablename = "tbl_pictures_information";
			update.fields.Add("col_comment", "new");
			update.where.format = "id = @id";
			update.where.args.Add("@id", id);
			writer.CommandList.Add(update);
			var insert = writer.NewCommand();
			insert.kind = SimpleDBWriter.CommandKind.INSERT;
			insert.tablename = "tbl_no_such_table";
			insert.fields.Add("col_comment", "x");
			writer.CommandList.Add(insert);

			// The INSERT into a missing table fails after the UPDATE ran in the same transaction,
			// and the count of 0 shows the UPDATE was undone as well.
			Assert.False(writer.DoWrite());
			Assert.Equal(0, TestDatabase.Execute("SELECT count(*) FROM tbl_pictures_information WHERE col_comment = 'new'"));

			// The same writer can run again; without the failing command the UPDATE alone commits.
			writer.CommandList.Remove(insert);
			Assert.True(writer.DoWrite());
			Assert.Equal(1, TestDatabase.Execute("SELECT count(*) FROM tbl_pictures_information WHERE col_comment = 'new'"));
		}

		[Fact]
		public void LinqAccessReturnsNullWhenTheCallbackThrows()
		{
			TestDatabase.Create();
			// Single throws when no row matches, and DoAccess is expected to catch that and return
			// null.
			var lda = new LinqDBAccess { cbfunc = ctx => ctx.GetTable<PicturesInformation>().Single(t => t.Id == 42) };
			Assert.Null(lda.DoAccess());
		}
	}
}
