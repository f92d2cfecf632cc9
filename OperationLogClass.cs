/*
 * Appends timestamped lines to one file per day per folder. The operation and debug logs share a
 * single lock, and every failure is swallowed.
 */
using System;
using System.Globalization;
using System.IO;
using System.Text;

namespace DORDARIO.DzIMAGE.DzImageViewer
{
    /// <summary>
    /// 操作ログ（日毎のファイルに追記）
    /// </summary>
    public class OperationLogClass
    {
        public static OperationLogClass OperationLog { get; } = new OperationLogClass();

        static readonly object lockobj = new object();

        public void Write(string text)
        {
            Append(false, new[] { text });
        }

        // 時刻付きでログフォルダの yyyyMMdd.log に追記する。ワーカースレッドからも呼ばれ、失敗しても例外は投げない
        internal static void Append(bool debug, string[] lines)
        {
            try {
                if (debug && !AppSettings.Default.EnableDebugLog) return;
                string dir = debug ? AppSettings.Default.DebugLogDir : AppSettings.Default.OperationLogDir;
                DateTime now = DateTime.Now;
                var sb = new StringBuilder();
                // All lines of one call get the same timestamp followed by a tab. InvariantCulture
                // keeps the format fixed whatever thread culture InitializeLanguage set.
                foreach (var l in lines) sb.Append(now.ToString("yyyy/MM/dd HH:mm:ss.fff\t", CultureInfo.InvariantCulture)).AppendLine(l);
                // The lock covers folder creation and the append, so lines from one call stay
                // together. Timestamps are taken before locking, so file order can differ slightly
                // from timestamp order.
                lock (lockobj) {
                    Directory.CreateDirectory(dir);
                    File.AppendAllText(Path.Combine(dir, now.ToString("yyyyMMdd", CultureInfo.InvariantCulture) + ".log"), sb.ToString(), Encoding.UTF8);
                }
            } catch { }
        }
    }
}
