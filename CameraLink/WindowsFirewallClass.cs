/*
 * Adds an inbound allow rule to Windows Firewall for the running assembly's file by launching
 * netsh, and returns whether netsh reported success.
 */
using System.Diagnostics;
using System.Reflection;

namespace DORDARIO.DzIMAGE.DzImageViewer.CameraLink
{
    /// <summary>
    /// Windows ファイアウォール設定（インストール後に管理者権限で実行される）
    /// </summary>
    public static class WindowsFirewallClass
    {
        const string RuleName = "DzImageViewer";

        /// <summary>
        /// このプログラムの受信を許可する規則を追加する
        /// </summary>
        public static bool OpenFirewall()
        {
            string program = Assembly.GetExecutingAssembly().Location;
            // netsh exits with 0 when the rule is added. Any other code, or -1 when Netsh could
            // not launch it, makes this return false.
            return Netsh($"advfirewall firewall add rule name=\"{RuleName}\" dir=in action=allow program=\"{program}\" enable=yes profile=any") == 0;
        }

        // netsh を実行して終了コードを返す。実行できなければ -1
        static int Netsh(string args)
        {
            try {
                // netsh runs without a shell and without a console window. The calling thread
                // blocks until it exits.
                var psi = new ProcessStartInfo("netsh", args) { UseShellExecute = false, CreateNoWindow = true };
                using (var p = Process.Start(psi)) {
                    p.WaitForExit();
                    return p.ExitCode;
                }
            } catch {
                return -1;
            }
        }
    }
}
