/*
 * Starts the viewer only when it can take two named mutexes, one for the session and one for the
 * whole machine (the Global\ name), and holds both until exit. With the /InitializeAfterInstall
 * argument it skips the window, runs the administrator setup and shuts down with that result as
 * the exit code. Otherwise it logs the start, logs unhandled exceptions, prepares the database,
 * runs the database upgrade and shows the main window.
 */
using System;
using System.Data.SQLite;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Windows;

namespace DORDARIO.DzIMAGE.DzImageViewer
{
    /// <summary>
    /// App.xaml の相互作用ロジック
    /// </summary>
    public partial class App : Application
    {
        System.Threading.Mutex mutex_local = null;
        System.Threading.Mutex mutex_global = null;

        /// <summary>
        /// Skip(1) drops the executable path, so only the real arguments are searched.
        /// </summary>
        private bool initialize_after_install = Environment.GetCommandLineArgs().Skip(1).Contains("/InitializeAfterInstall");

        private void Application_Startup(object sender, StartupEventArgs e)
        {
            bool local_acquired = false;
            try {
                mutex_local = new System.Threading.Mutex(false, "DORDARIO.DzIMAGE.DzImageViewerC.Local");
                // A zero timeout makes WaitOne return false at once if another process in this
                // session owns the mutex. An AbandonedMutexException means the last owner quit
                // without releasing it, and this thread now owns it.
                if (mutex_local.WaitOne(0, false)) {/*pass（アプリ初回起動)*/ local_acquired = true; }
            } catch (System.Threading.AbandonedMutexException) { /*pass:例外でMutext取得したので問題なし*/ local_acquired = true; }
            catch { }
            // A second copy in the same session exits quietly with -1. The mutex is closed without
            // ReleaseMutex because this thread does not own it.
            if (!local_acquired) {/*even（アプリ２回目以降の起動)*/
                if (mutex_local != null) { mutex_local.Close(); mutex_local = null; }
                this.Shutdown(-1); return;
            }

            bool global_acquired = false;
            try {
                mutex_global = new System.Threading.Mutex(false, @"Global\DORDARIO.DzIMAGE.DzImageViewerC");
                if (mutex_global.WaitOne(0, false)) {/*pass*/ global_acquired = true; }
            } catch (System.Threading.AbandonedMutexException) { /*pass:例外でMutext取得したので問題なし*/ global_acquired = true; }
            catch {}
            // Another session on the machine is already running the viewer, so the exit code is
            // -2. The local mutex is owned here, so it is released before it is closed.
            if (!global_acquired) {
                if (!initialize_after_install) MessageBox.Show(I18n.TextResources.s099_c01_no0003, "D'z IMAGE Viewer", MessageBoxButton.OK, MessageBoxImage.Error);
                if (mutex_global != null) { mutex_global.Close(); mutex_global = null; }
                if (mutex_local != null) { mutex_local.ReleaseMutex(); mutex_local.Close(); mutex_local = null; }
                this.Shutdown(-2); return;
            }

            // The install result (0 to 3) becomes the process exit code.
            if (initialize_after_install) {
                int rtn = InitializeAfterInstall();
                this.Shutdown(rtn);
            } else {
                OperationLogClass.OperationLog.Write("アプリ起動");
                AppDomain.CurrentDomain.UnhandledException += (_s, _e) => {
                        var ex = _e.ExceptionObject as Exception;
                        DebugLogClass.DebugLog.WriteLines(new string[] { "[アプリエラー]", ex.Message, ex.StackTrace });
                };
                // This must run before the upgrade below, because it creates the database file
                // that the upgrade opens; a failed upgrade exits with -3.
                InitializeApp();

                //バージョンアップ
                if (!new VersionUpHelper.DBVersionUpClass().DoVersionUp() || !ImageUtils.RegistUtils.MakePatientsAndPicturesVisible()) { MessageBox.Show(I18n.TextResources.s099_c01_no0004, "D'z IMAGE Viewer", MessageBoxButton.OK, MessageBoxImage.Error); this.Shutdown(-3); return; }

                MainWindow = new MainWindow();
                MainWindow.Show();
            }
        }

        private void Application_Exit(object sender, ExitEventArgs e)
        {
            // mutex_global is non-null only when both mutexes were taken. The global mutex is
            // released first, then the local one.
            if (mutex_global != null) {
                if (!initialize_after_install) OperationLogClass.OperationLog.Write("アプリ終了");
                mutex_global.ReleaseMutex();
                mutex_global.Close();
                mutex_global = null;
            }
            if (mutex_local != null) {
                mutex_local.ReleaseMutex();
                mutex_local.Close();
                mutex_local = null;
            }
        }

        private void InitializeApp()
        {
            //言語 初期設定
            I18n.ResourceService.Current.InitializeLanguage();

            //ディレクトリ作成・初期DBのコピー
            string db_dir = AppSettings.Default.DBFileDir;
            string db_path = AppSettings.Default.DBFileFullPath;
            if (!Directory.Exists(db_dir)) Directory.CreateDirectory(db_dir);
            // The bundled InitialDB.sqlite3 is copied and opened without a password, then
            // ChangePassword encrypts it. Later connections must use ConnectionString, which
            // appends the password.
            if (!File.Exists(db_path)) {
                string dir = System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                File.Copy(System.IO.Path.Combine(dir, "InitialDB.sqlite3"), db_path);
                using (SQLiteConnection con = new SQLiteConnection()) {
                    con.ConnectionString = AppSettings.Default.ConnectionString_NoPassword;
                    con.Open();
                    con.ChangePassword(AppSettings.Default.DBFilePassword);
                }
            }
        }

        /// <summary>
        /// インストール後の初期化（管理者権限で実行される）
        /// </summary>
        private int InitializeAfterInstall()
        {
            //管理者権限での実行がされていない場合はエラー
            if (!AppSettings.Default.IsAdministrator) return 1;

            //データファイル作成
            string data_dir = AppSettings.Default.DataDir;
            // DataDir is null when the DataDir config file was missing and could not be written.
            // Return codes: 1 not administrator, 2 no data folder, 3 firewall failed.
            if (data_dir == null) { return 2; }

            //Windowsファイアウォール設定
            if (!DzImageViewer.CameraLink.WindowsFirewallClass.OpenFirewall()) { return 3; }

            return 0;
        }
    }
}
