/*
 * Shows a modal wait dialog while a caller-supplied function runs on a thread-pool thread, then
 * returns its result. DoWait fills the dialog from WaitParams and blocks in ShowDialog until the
 * work finishes.
 */
using System;
using System.ComponentModel;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Interop;

using DORDARIO.DzIMAGE.DzImageViewer.I18n;

namespace DORDARIO.DzIMAGE.DzImageViewer {
	/// <summary>
	/// WaitWindow.xaml の相互作用ロジック
	/// </summary>
	public partial class WaitWindow : Window {
		public class WaitParams {
			public WaitFunc func = (o) => {
				return null;
			};
			public object obj = null;
			public string caption = TextResources.s099_c01_no0002;
			public string title = "D'z IMAGE Viewer C";
			public WaitWindow window = null;
			public SynchronizationContext context = null;
		}

		// デリゲート型の定義
		public delegate object WaitFunc(object obj);

		private WaitParams wp = null;

		public WaitWindow() {
			InitializeComponent();
		}

		public static object DoWait(WaitParams wp) {
			WaitWindow dlg = new WaitWindow();
			dlg.wp = wp;
			dlg.label.Text = dlg.wp.caption;
			dlg.Title = dlg.wp.title;
			dlg.ShowDialog();
			return dlg.ret;

		}

		private object ret = null;
		private bool busy = true;
		private async void Window_ContentRendered(object sender, EventArgs e) {
			// Exposed so func can reach the dialog and its UI context while running.
			wp.window = this;
			wp.context = SynchronizationContext.Current;
			var bgTask = Task.Run(() => wp.func(wp.obj));
			// Keeps the dialog up for at least one second, even if func returns at once.
			var waitTask = Task.Delay(1000);

			// 両方のタスクが完了するのを待つ
			await Task.WhenAll(bgTask , waitTask);

			// 戻り値を確保
			ret = bgTask.Result;

			busy = false;
			Close();
		}

		private void Window_Closing(object sender , CancelEventArgs e) {
			// Refuses closing while work runs; the handler's own Close succeeds only because busy
			// is cleared just before it.
			e.Cancel = busy;
		}

		public string Caption {
			get { return label.Text; }
			set { label.Text = value; }
		}

		public static void WaitForPostCompletion(SynchronizationContext sc) {
			using(var cts = new CancellationTokenSource()) {
				try {
					sc.Post(s => cts.Cancel() , null); // キャンセリングをポスト
					// Blocks until sc runs the posted callback; the catch swallows the
					// cancellation that ends the wait.
					Task.Delay(int.MaxValue , cts.Token).Wait(); // キャンセルされるまで待機
				} catch {
				}
			}
		}
	}
}
