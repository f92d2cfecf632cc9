/*
 * Checks language selection from a locale config file, the daily operation and debug log files,
 * that logging swallows its own failures, and that opening the firewall reports false here. Tests
 * that point AppSettings.Default.DataDir at a temporary folder delete it afterwards, and the
 * locale test restores the thread cultures it changes.
 */
using System;
using System.Globalization;
using System.IO;
using System.Threading;
using DORDARIO.DzIMAGE.DzImageViewer;
using DORDARIO.DzIMAGE.DzImageViewer.CameraLink;
using DORDARIO.DzIMAGE.DzImageViewer.I18n;
using Xunit;

namespace DzImageViewer.Tests
{
	[Collection("DataDir")]
	public class I18nAndLogTests
	{
		[Fact]
		public void LocaleConfigChoosesTheLanguage()
		{
			var file = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, AppSettings.Default.LocaleConfigFile);
			var (c, uic) = (Thread.CurrentThread.CurrentCulture, Thread.CurrentThread.CurrentUICulture);
			// Writes a config holding only the locale key, reloads the language and checks that
			// both TextResources.Culture and the UI culture follow it before reading one
			// translated string.
			string Text(string locale)
			{
				File.WriteAllText(file, $"<?xml version=\"1.0\" encoding=\"utf-8\"?><configuration><appSettings><add key=\"{AppSettings.Default.LocaleConfigKey}\" value=\"{locale}\" /></appSettings></configuration>");
				ResourceService.Current.InitializeLanguage();
				Assert.Equal(locale, TextResources.Culture.Name);
				Assert.Equal(locale, Thread.CurrentThread.CurrentUICulture.Name);
				return TextResources.s019_c01_no0001;
			}
			try
			{
				Assert.Equal("画像・CSV出力", Text("ja-JP"));
				Assert.Equal("Picture and CSV Output", Text("en-US"));
			}
			finally
			{
				File.Delete(file);
				Thread.CurrentThread.CurrentCulture = c;
				Thread.CurrentThread.CurrentUICulture = uic;
			}
		}

		[Fact]
		public void LogLinesLandInTheDaysFile()
		{
			var dir = Path.Combine(Path.GetTempPath(), "dzimage-log-" + Guid.NewGuid().ToString("N"));
			AppSettings.Default.DataDir = dir;
			try
			{
				OperationLogClass.OperationLog.Write("操作 1");
				// The null entry still yields a line, so three lines are expected and the third
				// ends with a tab and trace.
				DebugLogClass.DebugLog.WriteLines(new[] { "[エラー]", null, "trace" });
				var day = DateTime.Now.ToString("yyyyMMdd") + ".log";
				Assert.EndsWith("\t操作 1", File.ReadAllLines(Path.Combine(AppSettings.Default.OperationLogDir, day))[0]);
				var debug = File.ReadAllLines(Path.Combine(AppSettings.Default.DebugLogDir, day));
				Assert.Equal(3, debug.Length);
				Assert.EndsWith("\ttrace", debug[2]);
			}
			finally { Directory.Delete(dir, true); }
		}

		[Fact]
		public void LogFailureDoesNotThrow()
		{
			var dir = Path.Combine(Path.GetTempPath(), "dzimage-log-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(dir);
			// A file named log stands where the log folder would be created, so creating it fails;
			// the test passes as long as neither call throws.
			File.WriteAllText(Path.Combine(dir, "log"), "");		// ログフォルダを作れない
			AppSettings.Default.DataDir = dir;
			try
			{
				OperationLogClass.OperationLog.Write("x");
				DebugLogClass.DebugLog.WriteLines(new[] { "x" });
			}
			finally { Directory.Delete(dir, true); }
		}

		[Fact]
		public void FirewallFailsWhereNetshCannotRun()
		{
			Assert.False(WindowsFirewallClass.OpenFirewall());
		}
	}
}
