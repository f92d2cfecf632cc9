/*
 * Zips the application's data directory into a time-stamped archive in a folder the user picks,
 * showing progress and allowing cancellation. After the folder is chosen and the start is
 * confirmed, the owner is asked to close its views and the archive is written by ExecuteBackup on
 * a pool thread. Each step is sent through DoNotify, which posts a snapshot to BackupCB on the UI
 * thread captured at start. The cancel field is shared between threads: 0 while running, 1 once a
 * cancel is accepted, -1 after the worker has finished. While busy is set the window refuses to
 * close.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.IO;
using System.IO.Compression;

using System.Windows;
using System.Windows.Controls;

using Microsoft.WindowsAPICodePack.Dialogs;
using System.Windows.Interop;
using System.Runtime.InteropServices;      /* DllImportを使用するために必要 */

namespace DORDARIO.DzIMAGE.DzImageViewer
{
    /// <summary>
    /// BackupWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class BackupWindow : Window
    {
        /// <summary>
        /// Written by the worker only; DoNotify copies both counters into each posted snapshot, so
        /// the UI never reads them directly.
        /// </summary>
        int num_max = 0;    /* 総ファイル(フォルダ)数 進捗表示用の欄です */
        int num_now = 0;    /* 現在のファイル(フォルダ)数 進捗表示用の欄でです */

        private const int WM_CLOSE = 0x0010;
        private const int WM_COMMAND = 0x0111;
        private const int ID_NO = 7;

        /// <summary>
        /// The window-search and message-sending functions from user32, used by CloseWindow.
        /// </summary>
        [DllImport("user32.dll", SetLastError = true)]
        private static extern IntPtr FindWindow(string lpClassName, string lpWindowName);
        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        private static extern int SendMessage(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam);

        /* --------------------------------------------------------------------
         * メニューを選択し、バックアップ処理の窓を出します (static)
         */
        public static void DoBackup(Func<string, object, object> ownerfunc)
        {
            // Shows the dialog modally, so DoBackup returns only after the window is closed;
            // ownerfunc receives the command strings sent in buttonStart_Click.
            var win = new BackupWindow();
            win.OwnerFunc = ownerfunc;
            win.ShowDialog();
        }

        Func<string, object, object> OwnerFunc = null;

        string dst_dir = null;
        SynchronizationContext context = null;
        string zipfilename = null;

        bool busy = false;
        long cancel = 0;
        /* ----------------------------------------------------------------- */

        public BackupWindow()
        {
            InitializeComponent();
        }

        private void buttonDstPathSelect_Click(object sender, RoutedEventArgs e)
        {
            using (var cofd = new CommonOpenFileDialog())                                                               // フォルダー選択ダイアログを表示
            {
                cofd.Title = I18n.TextResources.s016_c03_no0001;
                cofd.IsFolderPicker = true;
                cofd.InitialDirectory = @"::{20D04FE0-3AEA-1069-A2D8-08002B30309D}";

                /* コモンダイアログでOKが押されなければ処理を抜ける */
                if (cofd.ShowDialog(this) != CommonFileDialogResult.Ok)
                    return;

                /* コモンダイアログに入力された文字列をTextBoxに代入する。 */
                textBlockDstPath.Text = dst_dir = cofd.FileName;
                // Once a destination exists the hint is hidden and the backup can be started.
                textBlockDstPathSelectInform.Visibility = Visibility.Collapsed;
                buttonStart.IsEnabled = true;
            }
        }

        private async void buttonStart_Click(object sender, RoutedEventArgs e)
        {
            // 確認ダイアログ
            if( MessageBox.Show
                ( I18n.TextResources.s016_c05_no0001
                , Title
                , MessageBoxButton.OKCancel
                , MessageBoxImage.Asterisk
                ) != MessageBoxResult.OK )
                return;

            busy = true;
            cancel = 0;
            // The run state is set before any work: Start is replaced by Cancel, and folder
            // selection and Close are locked.
            buttonStart.Visibility = Visibility.Hidden;
            buttonCancel.Visibility = Visibility.Visible;
            buttonSelect.IsEnabled = buttonClose.IsEnabled = false;

            /*
             * 進捗状況をUIスレッドに送るためにキャプチャしておく
             */
            context = SynchronizationContext.Current;
            // The context must be captured before this first DoNotify, because DoNotify posts
            // through it.
            DoNotify(BackupCBStatus.INITIAL);

            // The owner is asked to close its views and stop the camera before the data files are
            // read; any return values are ignored.
            OwnerFunc?.Invoke("ClosePicturesWindow", null);
            OwnerFunc?.Invoke("CloseAllTabs", null);
            OwnerFunc?.Invoke("StopCameraAuto", null);

            // The archive is written off the UI thread so the posted progress updates can still be
            // drawn.
            var ret = await Task.Run(() => ExecuteBackup());

            /* バックアップ窓を閉じる */
            CloseWindow(Title);

            /* 失敗したらバックアップ失敗したファイルを消す */
            switch( ret.status)
            {
                // On error or cancel the partly written archive is deleted; any exception from the
                // delete is ignored.
                case BackupCBStatus.ERROR:
                case BackupCBStatus.ERROR_UNAUTHORIZEDACCESS:
                case BackupCBStatus.CANCELED:
                    try { File.Delete(zipfilename); } catch { }
                    break;
            }
            // Joins both progress lines and trims trailing newlines, e.g. "done" + "\n" + "\n\n"
            // left from INITIAL gives just "done". Only the two error statuses get the error icon;
            // a cancel is shown as information.
            MessageBox.Show
                ( String.Join("\n", new[] { textBlockProgress1.Text, textBlockProgress2.Text }).TrimEnd('\n')
                , Title
                , MessageBoxButton.OK
                , (ret.status == BackupCBStatus.ERROR || ret.status == BackupCBStatus.ERROR_UNAUTHORIZEDACCESS) ? MessageBoxImage.Error : MessageBoxImage.Information
                );
            // Clearing busy here is what lets Window_Closing allow the window to close again.
            buttonClose.IsEnabled = true;
            buttonCancel.IsEnabled = false;
            busy = false;

            return;
        }

        private void buttonCancel_Click(object sender, RoutedEventArgs e)
        {
            // 確認ダイアログ
            if ( MessageBox.Show
                ( I18n.TextResources.s016_c05_no0002
                , Title
                , MessageBoxButton.YesNo
                , MessageBoxImage.Question
                , MessageBoxResult.No) != MessageBoxResult.Yes 
                )
                return;

            // Disabled at once so the request is made only once; the flag itself is set later, on
            // the UI thread, in BackupCB.
            buttonCancel.IsEnabled = false;
            DoNotify(BackupCBStatus.CANCELLING);
        }

        private void buttonClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Returns the final snapshot, whose status buttonStart_Click uses to decide on deleting
        /// the archive and on the result icon.
        /// </summary>
        BackupCBClass ExecuteBackup()
        /* ----------------------------------------------------------------- */
        {
            DoNotify(BackupCBStatus.PREPAREING);

            try
            {
                // Forces a collection and waits for finalizers, so objects released by the owner
                // callbacks have been finalized before the data files are opened.
                GC.Collect();
                GC.WaitForPendingFinalizers();

                zipfilename = Path.Combine(dst_dir, string.Format("DzIMAGEViewerCBackup_{0:yyyy-MM-dd-HH-mm-ss}.zip", DateTime.Now));

                using (var zip = ZipFile.Open(zipfilename, ZipArchiveMode.Create))
                {
                    // Length plus one drops the directory and its separator: with DataDir
                    // "C:\Data" (7 chars) prefix is 8, so "C:\Data\a\b.jpg" becomes the entry
                    // "a/b.jpg".
                    int prefix = AppSettings.Default.DataDir.Length + 1;
                    var dirs = Directory.EnumerateDirectories(AppSettings.Default.DataDir, "*", SearchOption.AllDirectories);
                    var files = Directory.EnumerateFiles(AppSettings.Default.DataDir, "*", SearchOption.AllDirectories);

                    // The total counts every subdirectory and file, so the bar reaches its maximum
                    // only after all entries are written.
                    num_max = dirs.Count() + files.Count();
                    num_now = 0;
                    DoNotify(BackupCBStatus.READY);

                    foreach (var i in dirs)
                    {
                        // Cancellation is checked only between entries; a file being compressed is
                        // finished first.
                        if (Interlocked.Read(ref cancel) == 1)
                            return DoNotify(BackupCBStatus.CANCELED);

                        // Posted before the counter is incremented, so the first item shows 0 of
                        // the total.
                        DoNotify(BackupCBStatus.INPROGRESS);

                        // Directories become explicit entries ending in "/", which keeps empty
                        // folders in the archive.
                        string entryname = i.Substring(prefix).Replace(@"\", @"/") + @"/";
                        zip.CreateEntry(entryname);

                        /* 進捗状況を報告する */
                        num_now++;
                    }

                    foreach (var i in files)
                    {
                        if (Interlocked.Read(ref cancel) == 1)
                            return DoNotify(BackupCBStatus.CANCELED);

                        DoNotify(BackupCBStatus.INPROGRESS);

                        string entryname = i.Substring(prefix).Replace(@"\", @"/");
                        zip.CreateEntryFromFile(i, entryname, CompressionLevel.Optimal);

                        /* 進捗状況を報告する */
                        num_now++;
                    }

                    // Swapping in -1 decides the race with a late cancel: if the flag was already
                    // 1 the result is CANCELED; otherwise any later CANCELLING only raises it to 0
                    // and is ignored.
                    return DoNotify((Interlocked.Exchange(ref cancel, -1) == 1) ? BackupCBStatus.CANCELED : BackupCBStatus.DONE);
                }

            }
            catch (System.UnauthorizedAccessException )
            {
                return DoNotify(BackupCBStatus.ERROR_UNAUTHORIZEDACCESS);
            }
            catch  
            {
                return DoNotify(BackupCBStatus.ERROR);
            }
        }

        /// <summary>
        /// An immutable-by-use snapshot of status and counters, made fresh for each post so a
        /// queued update is not changed by the worker's later progress.
        /// </summary>
        class BackupCBClass
        {
            public BackupCBStatus status;
            public int num_max;
            public int num_now;
        }

        enum BackupCBStatus
        {
            INITIAL,
            PREPAREING,
            READY,
            INPROGRESS,
            DONE,
            ERROR,
            ERROR_UNAUTHORIZEDACCESS,
            CANCELLING,
            CANCELED,
        }

        /// <summary>
        /// Posts asynchronously, so the worker never waits for the UI; the same snapshot is
        /// returned so final statuses can be both shown and returned.
        /// </summary>
        BackupCBClass DoNotify(BackupCBStatus status)
        /* ----------------------------------------------------------------- */
        {
            var res = new BackupCBClass { status = status, num_max = num_max, num_now = num_now };

            /* UIスレッドに送る */
            context.Post(BackupCB, res);
            
            /* スレッドにも返しておく */
            return res;
        }

        void BackupCB(object o)
        /* ----------------------------------------------------------------- */
        {
            var res = o as BackupCBClass;

            // The final error and cancel statuses are drawn first, so they appear even after a
            // cancel has been accepted.
            switch (res.status)
            {
                case BackupCBStatus.ERROR:
                    textBlockProgress1.Text = I18n.TextResources.s016_c04_no0005;
                    return;
                case BackupCBStatus.ERROR_UNAUTHORIZEDACCESS:
                    textBlockProgress1.Text = I18n.TextResources.s016_c04_no0004;
                    textBlockProgress2.Text = string.Format( I18n.TextResources.s016_c04_no0004b, AppSettings.Default.DataDir);
                    return;
                case BackupCBStatus.CANCELED:
                    textBlockProgress1.Text = I18n.TextResources.s016_c04_no0007;
                    return;
            }

            // After a cancel is accepted, progress updates no longer overwrite the cancelling
            // message.
            if (Interlocked.Read(ref cancel) == 1)
                return;

            /* キャンセルされたか */
            if (res.status == BackupCBStatus.CANCELLING)
            {
                // Only the step from 0 to 1 shows the message; once the worker has set -1 the
                // increment gives 0 and nothing changes.
                if ( Interlocked.Increment(ref cancel) == 1)
                    textBlockProgress1.Text = I18n.TextResources.s016_c04_no0006;
                return ;
            }

            switch (res.status)
            {
                case BackupCBStatus.INITIAL:
                    textBlockProgress1.Text = "";
                    textBlockProgress2.Text = "\n\n";
                    progressBar.Value = 0;
                    /* 進捗バーの設定。初期は0から1の間。 */
                    progressBar.Maximum = 1;
                    break;
                case BackupCBStatus.PREPAREING:
                    /* 進捗状態を記述する欄です開始/待機中を記載しています */
                    textBlockProgress1.Text = I18n.TextResources.s016_c04_no0001;
                    break;
                case BackupCBStatus.READY:
                    progressBar.Maximum = res.num_max;
                    // Cancel is enabled only once counting is done and the entries are about to be
                    // written.
                    buttonCancel.IsEnabled = true;
                    break;
                case BackupCBStatus.INPROGRESS:
                    progressBar.Value = res.num_now;
                    textBlockProgress1.Text = string.Format(I18n.TextResources.s016_c04_no0002, res.num_now, res.num_max);
                    break;
                case BackupCBStatus.DONE:
                    progressBar.Value = res.num_now;
                    textBlockProgress1.Text = I18n.TextResources.s016_c04_no0003;
                    textBlockProgress2.Text = string.Format(I18n.TextResources.s016_c04_no0003b, Path.GetFileName(zipfilename));
                    break;
            }
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Blocks every close, including the title-bar button, while the backup and its result
            // message are running.
            e.Cancel = busy;
        }

        /* --------------------------------------------------------------------
         * ウィンドウを閉じる
         */
        public	void CloseWindow(string caption)
        {
            // Finds the first top-level window whose caption matches and sends it a command with
            // the No button id, which a message box with a No button treats as that button being
            // pressed.
            IntPtr hWnd = FindWindow(null, caption);
            if (hWnd != IntPtr.Zero)
            {
                SendMessage(hWnd, WM_COMMAND, (IntPtr)ID_NO, IntPtr.Zero);    /* IDNOを送る */
            }
        }
    }
}
