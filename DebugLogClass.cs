/*
 * Sends debug lines to the shared daily log writer, which drops them unless debug logging is
 * enabled in the settings.
 */
namespace DORDARIO.DzIMAGE.DzImageViewer
{
    /// <summary>
    /// デバッグログ（EnableDebugLog のときだけ日毎のファイルに追記）
    /// </summary>
    public class DebugLogClass
    {
        public static DebugLogClass DebugLog { get; } = new DebugLogClass();

        public void WriteLines(string[] lines)
        {
            OperationLogClass.Append(true, lines);
        }
    }
}
