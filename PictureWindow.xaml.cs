/*
 * Modal viewer that shows one entry at a time from a list of picture ids. A still image is rotated
 * by its stored orientation; a movie gets play, pause, stop and a seek slider. The window also
 * offers zoom, drag-scrolling, a full-screen mode, editable detail fields and drawn marking
 * objects. Navigation, printing and closing all pass through QueryTransition, which compares the
 * UI fields and marking state with what is stored, asks whether to save, and writes through
 * SaveInfo before the window may move on. Each picture loads in the order LoadPictureInfo,
 * LoadInfoDetail, LoadPicture, LoadMarking, because later steps read the info record and image
 * source that earlier steps set. Requests that need the calling window, such as rotation, tab
 * refresh and mark updates, are sent by name through ownerfunc.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using System.Threading.Tasks;
using Models = DORDARIO.DzIMAGE.DzImageViewer.Models;
using PictureMarking = DORDARIO.DzIMAGE.DzImageViewer.PictureMarking;
using TextResources = DORDARIO.DzIMAGE.DzImageViewer.I18n.TextResources;
using ExifUtils = DORDARIO.DzIMAGE.DzImageViewer.ImageUtils.ExifUtils;

namespace DORDARIO.DzIMAGE.DzImageViewer
{
	/// <summary>
	/// PictureWindow.xaml の相互作用ロジック
	/// </summary>
	public partial class PictureWindow : Window
	{
		#region ウィンドウ呼び出しインターフェース

		/// <summary>
		/// Opens the viewer on the first id of the list.
		/// </summary>
		public static void DoPicture(IEnumerable<int> pic_ids, Window owner, Func<string, object, object> ownerfunc)
		{
			DoPicture(pic_ids, 0, owner, ownerfunc);
		}

		/// <summary>
		/// Builds the window, hands it the id list, starting index and callback, and blocks in
		/// ShowDialog until it closes; pic_index must be a valid position in pic_ids, since every
		/// load reads pic_ids.ElementAt(pic_index).
		/// </summary>
		public static void DoPicture(IEnumerable<int> pic_ids, int pic_index, Window owner, Func<string, object, object> ownerfunc)
		{
			var w = new PictureWindow();
			w.pic_ids = pic_ids;
			w.pic_index = pic_index;
			w.Owner = owner;
			w.ownerfunc = ownerfunc;

			w.ShowDialog();
		}

		/// <summary>
		/// The ids that Next and Back step through; it is enumerated with Count and ElementAt on
		/// each use.
		/// </summary>
		private IEnumerable<int> pic_ids;
		/// <summary>
		/// Zero-based position in pic_ids of the picture on show; Next and Back move it by one
		/// within 0..Count-1.
		/// </summary>
		private int pic_index = 0;
		/// <summary>
		/// Record of the current picture, reread by LoadPictureInfo after every move and used as
		/// the window's binding source.
		/// </summary>
		private Models.VPicturesInformation info = null;

		/// <summary>
		/// Callback to the owner, called with a command name and an argument; "RotateImage",
		/// "RefreshTabData" and "UpdateMark" are the names sent from here, and each call site uses
		/// ?. so a null callback just skips them.
		/// </summary>
		private Func<string, object, object> ownerfunc = null;
		#endregion

		// ---------------------------------------------------------
		// 初期化
		// ---------------------------------------------------------
		public PictureWindow()
		{
			InitializeComponent();
		}

		/// <summary>
		/// ウィンドウのロード
		/// </summary>
		private async void Window_Loaded(object sender, RoutedEventArgs e)
		{
			// A negative Top puts the title bar above the screen, so it is pulled back to 0. The
			// marking helper and category list are built before any picture loads, and LoadMarking
			// runs last because it needs info.Id and the image source that LoadPicture sets.
			if (this.Top < 0)
			{
				// タイトルバーが画面上にない
				// 位置を調整する
				this.Top = 0;
			}
			InitializeMarking();
			InitializeInfoDetail();

			LoadPictureInfo();
			LoadInfoDetail();
			// 画像のロード
			await LoadPicture();
			// マーキングファイルのロード
			LoadMarking();
		}

		/// <summary>
		/// ウィンドウを閉じる前の処理
		/// </summary>
		private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			// ウィンドウを閉じる前に変更をチェック
			if (!QueryTransition(querytransitionmode.all))
			{
				e.Cancel = true;	// ウィンドウが閉じるのをキャンセル
			}
		}

		/// <summary>
		/// ウィンドウを閉じた時の処理
		/// </summary>
		private void Window_Closed(object sender, EventArgs e)
		{
			// ウィンドウを閉じた
			ReleaseMarking();
		}

		/// <summary>
		/// ウィンドウ内のクリック
		/// </summary>
		private void Window_MouseDown(object sender, MouseButtonEventArgs e)
		{
			// フォーカスを外す
			Keyboard.ClearFocus();
		}


		// ---------------------------------------------------------
		// ロード・アンロード
		// ---------------------------------------------------------

		private Models.VPicturesInformation GetPictureInfo()
		{
			// Queries the information view for the id at pic_index that is not flagged deleted;
			// Single makes the query fail unless exactly one such row exists, and the object from
			// DoAccess is cast with as, so any other type gives null.
			var lda = new Models.LinqDBAccess();
			lda.cbfunc = delegate (Models.LinqDBAccess.CustomDataContext ctx)
			{
				return ctx.GetTable<Models.VPicturesInformation>()
					.Where(t => t.Id == pic_ids.ElementAt(pic_index) && !t.DeletFlag).Single();
			};
			return lda.DoAccess() as Models.VPicturesInformation;
		}

		private void LoadPictureInfo()
		{
			info = GetPictureInfo();
			ExifUtils.NormalizePixelLength(info);
			// The window's bindings read from this record, and LoadInfoDetail and LoadPicture both
			// read info, so this must run first.
			this.DataContext = info;
		}

		/// <summary>
		/// Shows the current record as a movie or a still; data, when given, is decoded instead of
		/// the file at info.ImagePath and only affects the still path. Movie controls from the
		/// previous picture are torn down first, so their timer and slider handler stop touching
		/// the media element.
		/// </summary>
		private async Task LoadPicture(byte[] data = null)
		{
			/* MediaElementを閉じる
			 */
			ReleaseMovieControl();
			_PictureMediaElement.Source = null;

			// Movie path: the window is disabled while the media opens, and the element starts
			// paused so nothing plays before the controls are ready.
			if (info.IsMovie == true)
			{
				/* 動画表示
				 */
				this.IsEnabled = false;

				_PictureImage.Source = null;
				_PictureImage.Visibility = Visibility.Hidden;
				_PictureMediaElement.Visibility = Visibility.Visible;

				// MediaOpened and MediaFailed both point at one handler, which completes this task
				// with true only for MediaOpened; awaiting it leaves the UI thread free while the
				// file opens.
				_tcs_mediaopened = new TaskCompletionSource<bool>();
				_PictureMediaElement.LoadedBehavior = System.Windows.Controls.MediaState.Pause;
				_PictureMediaElement.MediaOpened += _PictureMediaElement_MediaOpened;
				_PictureMediaElement.MediaFailed += _PictureMediaElement_MediaOpened;
				_PictureMediaElement.Source = new Uri(info.ImagePath, UriKind.Absolute);
				// On failure the media source is cleared, and the image source was cleared above,
				// so _loadpicture_valid is false and marking stays disabled for this entry.
				if (await _tcs_mediaopened.Task == true)
				{
					// 再生コントロールの設定
					await InitializeMovieControl();
				}
				else
				{
					// 再生エラー
					_PictureMediaElement.Source = null;
				}

				this.IsEnabled = true;
				this.Focus();
			}
			else
			{
				_PictureMediaElement.Visibility = Visibility.Hidden;
				_PictureImage.Visibility = Visibility.Visible;

				try
				{
					// The stream closes at the end of the using block; BitmapCacheOption.OnLoad
					// decodes the pixels during Create, so the bitmap remains usable after that.
					using (var fs = (data != null)
						? (System.IO.Stream)new System.IO.MemoryStream(data)
						: new System.IO.FileStream(info.ImagePath, System.IO.FileMode.Open, System.IO.FileAccess.Read))
					{
						var decoder = BitmapDecoder.Create(fs, BitmapCreateOptions.None, BitmapCacheOption.OnLoad);
						// Only the first frame is shown; it is copied into a WriteableBitmap and
						// frozen, making it read-only before it is used as a TransformedBitmap
						// source.
						var src = decoder.Frames[0];
						var wbmp = new System.Windows.Media.Imaging.WriteableBitmap(src);
						wbmp.Freeze();

						// Orientation follows the EXIF values 3, 6 and 8, mapped to 180, 90 and
						// 270 degree turns; any other value, including null, shows the bitmap as
						// decoded.
						switch(info.Orientation)
						{
							case 3: // 180度回転
								var tb180 = new TransformedBitmap();
								tb180.BeginInit();
								tb180.Source = wbmp;
								tb180.Transform = new RotateTransform(180);
								tb180.EndInit();
								tb180.Freeze();
								_PictureImage.Source = tb180;
								break;
							case 6: // 90度回転
								var tb90 = new TransformedBitmap();
								tb90.BeginInit();
								tb90.Source = wbmp;
								tb90.Transform = new RotateTransform(90);
								tb90.EndInit();
								tb90.Freeze();
								_PictureImage.Source = tb90;
								break;
							case 8: // 270度回転
								var tb270 = new TransformedBitmap();
								tb270.BeginInit();
								tb270.Source = wbmp;
								tb270.Transform = new RotateTransform(270);
								tb270.EndInit();
								tb270.Freeze();
								_PictureImage.Source = tb270;
								break;
							default: // 回転なし
								_PictureImage.Source = wbmp;
								break;
						}
					}
				}
				catch
				{
					// Any failure to open or decode leaves the image empty, which makes
					// _loadpicture_valid false and so disables marking for this picture.
					_PictureImage.Source = null;
				}
			}
		}

		/// <summary>
		/// Completed by _PictureMediaElement_MediaOpened; a fresh source is created for each movie
		/// load.
		/// </summary>
		private TaskCompletionSource<bool> _tcs_mediaopened;
		/// <summary>
		/// Handles both MediaOpened and MediaFailed. Both subscriptions are removed first so the
		/// next load does not stack duplicates; TrySetResult tolerates a second completion. The
		/// result is true only when the routed event's name is "MediaOpened".
		/// </summary>
		private void _PictureMediaElement_MediaOpened(object sender, RoutedEventArgs e)
		{
			_PictureMediaElement.MediaOpened -= _PictureMediaElement_MediaOpened;
			_PictureMediaElement.MediaFailed -= _PictureMediaElement_MediaOpened;
			_tcs_mediaopened.TrySetResult(e.RoutedEvent.Name == "MediaOpened");
		}

		/// <summary>
		/// Handed to the print window as a callback so it can read the movie position at print
		/// time.
		/// </summary>
		private TimeSpan GetMoviePosition()
		{
			return _PictureMediaElement.Position;
		}

		/// <summary>
		/// True when either the still image or the media element holds a source;
		/// NormalizeMarkingButton uses it to allow marking only after a successful load.
		/// </summary>
		private bool _loadpicture_valid
		{
			get
			{
				return (_PictureImage.Source != null) || (_PictureMediaElement.Source != null);
			}
		}

		// ---------------------------------------------------------
		// NEXT、BACKボタン、矢印キー
		// ---------------------------------------------------------
		private void NormalizeButtonNextBack()
		{
			// The Next and Back buttons live in the scroll viewer's template, so they are found by
			// name there; a template without them yields null, which the overload ignores.
			NormalizeButtonNextBack(PictureScrollViewer.Template.FindName("Button_Next", PictureScrollViewer)as Button);
			NormalizeButtonNextBack(PictureScrollViewer.Template.FindName("Button_Back", PictureScrollViewer) as Button);
		}
		private void NormalizeButtonNextBack(Button btn)
		{
			// NEXT,BACKボタン有効/無効を設定
			if (btn == null) return;
			// The part after the first underscore in the name picks the rule, e.g. "Button_Next"
			// gives "Next"; any other name returns without touching the button.
			switch (btn.Name.Split('_')[1])
			{
				case "Next":
					// Tag holds enablement as the string "True" or "False", read back by
					// bool.Parse in the click handler; with three ids and pic_index 2, Next gets
					// "False" and Back "True".
					btn.Tag = (pic_index < pic_ids.Count() - 1).ToString();
					break;
				case "Back":
					btn.Tag = (pic_index > 0).ToString();
					break;
				default:
					return;
			}
			// With a single picture both buttons are collapsed.
			btn.Visibility = (pic_ids.Count() > 1) ? Visibility.Visible : Visibility.Collapsed;
		}

		private void ButtonNextBack_Loaded(object sender, RoutedEventArgs e)
		{
			NormalizeButtonNextBack(sender as Button);
		}

		private async void ButtonNextBack_Click(object sender, RoutedEventArgs e)
		{
			var btn = sender as Button;
			// A click on a button whose Tag is "False" does nothing; Tag must be one of the two
			// strings written by NormalizeButtonNextBack.
			if (bool.Parse(btn.Tag as string) == false) return;

			// 変更チェック
			if (!QueryTransition(querytransitionmode.all)) return;

			switch (btn.Name.Split('_')[1])
			{
				case "Next":
					pic_index++;
					break;
				case "Back":
					pic_index--;
					break;
				// Asks the owner to rotate just the current picture by 270 degrees, then falls
				// through to the reload below, which rereads the record.
				case "RotateLeft":
					var ria = new RotateImagesArgsClass();
					ria.pic_ids = new List<int>() { pic_ids.ElementAt(pic_index) };
					ria.degree = 270;
					ownerfunc?.Invoke("RotateImage", ria);
					break;
				default:
					return;
			}

			// After the index moves, zoom and markings are reset before anything loads, then the
			// load order of Window_Loaded is repeated; NormalizeButtonInfoSave runs after
			// LoadInfoDetail so the save button reflects the new record.
			NormalizeButtonNextBack();
			ResetZoom();
			ResetMarking();

			// 画像をロード
			LoadPictureInfo();
			LoadInfoDetail();
			NormalizeButtonInfoSave();
			await LoadPicture();
			LoadMarking();
		}

		/// <summary>
		/// Arrow keys step through pictures unless a TextBox is the source or the left button is
		/// held for a drawing tool; only the exact TextBox type is checked.
		/// </summary>
		private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
		{
			// フォーカスがある場合はサイドパネル内の操作
			if (e.OriginalSource.GetType() == typeof(TextBox)) return;
			// マウスの左ボタンがクリックされたままの場合は描画ツール使用中
			if (System.Windows.Input.Mouse.LeftButton == MouseButtonState.Pressed)
				return;

			string next_back;
			switch (e.Key)
			{
				case Key.Right:
					next_back = "_Next";
					break;
				case Key.Left:
					next_back = "_Back";
					break;
				default:
					return;
			}
			e.Handled = true;
			// A throwaway button named "_Next" or "_Back" splits to "Next" or "Back", so it goes
			// through the same Tag rule and click path as the real buttons; the click handler
			// never reads the null event args.
			var temp_btn = new Button { Name = next_back };
			NormalizeButtonNextBack(temp_btn);
			ButtonNextBack_Click(temp_btn, null);
		}

		// ---------------------------------------------------------
		// 拡大
		// ---------------------------------------------------------
		private int zoom_level = 0;
		/// <summary>
		/// Upper bound for zoom_level; with 2^(level/5) the range 0..20 gives magnifications from 1
		/// to 16.
		/// </summary>
		private int zoom_max = 20;
		/// <summary>
		/// Set between the press and release of a zoom or a scroll drag.
		/// </summary>
		private bool _zoom_now = false;
		private bool _scrollmousedown = false;
		/// <summary>
		/// State of the current zoom drag, filled on press and updated on each move; DoRectZoom
		/// reads its image and view points.
		/// </summary>
		private ZoomInfoClass _zoominfo;
		/// <summary>
		/// Start and latest mouse positions on ZoomCanvas for the drag rectangle; _scrollmousepoint
		/// is the last position used by drag-scrolling.
		/// </summary>
		private Point _zoom_start_pt;
		private Point _zoom_pt;
		private Point _scrollmousepoint;

		/// <summary>
		/// Single dispatcher for left presses on the picture: the marking helper gets the first
		/// chance, then the checked zoom tool chooses drag-scrolling, zoom-in or zoom-out, with
		/// Move taking precedence.
		/// </summary>
		private void PictureImage_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			/* いったん、全各部品に対してMouseLeftButtonDownイベントをハンドルし、
			 * ここで振り分ける
			 */
			if (Marking_MouseLeftButtonDown(sender, e))
			{
				/* マーキングツール絡みの処理に割り当てられた
				 */
			}
			else if (Zoom_Move.IsChecked == true)
			{
				/* 拡大・縮小カーソルの状態に寄らず、マウスドラッグで表示位置を移動
				 * （この処理は原版画像表示時も有効となる）
				 */
				MouseScroll_MouseLeftButtonDown(sender, e);
			}
			else if (Zoom_Expansion.IsChecked == true)
			{
				// 拡大カーソルの場合
				Zoom_MouseLeftButtonDown(sender, e);
			}
			else if (Zoom_Shrink.IsChecked == true)
			{
				// 縮小カーソルの場合
				Zoom_MouseLeftButtonDown(sender, e);
			}
		}

		/// <summary>
		/// Each level multiplies the scale by 2^(1/5), so five levels double it: level 0 gives 1,
		/// level 5 gives 2, level 10 gives 4.
		/// </summary>
		private double CalculateZoomMagnification(int level)
		{
			return Math.Pow(2, (double)level / 5);
		}

		private void DoZoom(int level_delta)
		{
			DoZoom(level_delta, 0.5, 0.5);
		}

		/// <summary>
		/// The scroll position is captured before the scale changes, and UpdateLayout is forced so
		/// NormalizePicturePosition sees the new extent; the point at the given viewport fraction
		/// then stays in place. This overload does not clamp the level.
		/// </summary>
		private void DoZoom(int level_delta, double offsetratio_x, double offsetratio_y)
		{
			var ppi_before = GetPicturePositionInfo();
			zoom_level += level_delta;
			var zoom_ratio = CalculateZoomMagnification(zoom_level);
			this.PictureImageScaleTransform.ScaleX = zoom_ratio;
			this.PictureImageScaleTransform.ScaleY = zoom_ratio;
			PictureImage.UpdateLayout();
			NormalizePicturePosition(ppi_before, offsetratio_x, offsetratio_y);
		}

		/// <summary>
		/// Steps above zoom_max or below 0 are ignored. When the zoomed image fits in the viewport,
		/// the cursor's fraction of the image is used; when it overflows, the cursor's fraction of
		/// the viewport is used, keeping the point under the cursor in place. E.g. x 300 in a
		/// 600-wide overflowing viewport gives 0.5.
		/// </summary>
		private void DoZoom(int level_delta, Point pt_image, Point pt_view)
		{
			if ((level_delta > 0) && (zoom_level == zoom_max)) return;
			if ((level_delta < 0) && (zoom_level == 0)) return;

			var ppi_before = GetPicturePositionInfo();

			var ox = (ppi_before.Extent.Width <= ppi_before.Viewport.Width) ?
				pt_image.X / ppi_before.Extent.Width :	// 表示領域内に拡大画像全体が収まっている場合は余白側にシフトしない
				pt_view.X / ppi_before.Viewport.Width;	// 表示領域から拡大画像がはみ出る場合は現在の表示中心のオフセットを求める
			var oy = (ppi_before.Extent.Height <= ppi_before.Viewport.Height) ?
				pt_image.Y / ppi_before.Extent.Height :
				pt_view.Y / ppi_before.Viewport.Height;
			DoZoom(level_delta, ox, oy);
		}

		private void DoZoom(int level_delta, MouseEventArgs e)
		{
			DoZoom(level_delta
				, e.GetPosition(PictureImage)
				, e.GetPosition(PictureScrollViewer));
		}

		private void Zoom_Expansion_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			DoZoom(1, e);
		}
		private void Zoom_Shrink_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			DoZoom(-1, e);
		}

		/// <summary>
		/// The event is marked handled before anything else, so the scroll viewer does not scroll.
		/// Each wheel event moves one zoom level by the sign of its delta, whatever its size, and
		/// is ignored while the left button is down.
		/// </summary>
		private void PictureImage_MouseWheel(object sender, MouseWheelEventArgs e)
		{
			e.Handled = true;
			if (System.Windows.Input.Mouse.LeftButton == MouseButtonState.Pressed)
				return;

			var delta = Math.Sign(e.Delta);
			if (delta == 0) return;

			DoZoom(delta, e);
		}

		/// <summary>
		/// Back to level 0 with scale 1 and the move tool selected; runs before each new picture
		/// loads.
		/// </summary>
		private void ResetZoom()
		{
			zoom_level = 0;
			this.PictureImageScaleTransform.ScaleX = 1.0f;
			this.PictureImageScaleTransform.ScaleY = 1.0f;
			Zoom_Move.IsChecked = true;
		}

		private void Zoom_Checked(object sender, RoutedEventArgs e)
		{
			NormalizeZoomCursor();
		}

		private RadioButton[] ZoomButtons()
		{
			return new RadioButton[] { Zoom_Expansion, Zoom_Shrink, Zoom_Move };
		}

		/// <summary>
		/// 拡大縮小カーソルの整合性を取る
		/// </summary>
		private void NormalizeZoomCursor()
		{
			// Returns early while PictureImage is not yet set. The cursor follows the first
			// enabled, checked zoom button; when the buttons are disabled or Move is checked, the
			// cursor is cleared.
			var grid = this.PictureImage;
			if (grid == null) return;

			var btn = Array.Find(ZoomButtons(), o => o.IsEnabled && (o.IsChecked.Value))?.Name.Split('_')[1];
			switch (btn)
			{
				case "Expansion":
					grid.Cursor = (this.Resources["tool_expansion_cur"] as FrameworkElement).Cursor;
					break;
				case "Shrink":
					grid.Cursor = (this.Resources["tool_shrink_cur"] as FrameworkElement).Cursor;
					break;
				default:
					grid.Cursor = null;
					break;
			}
		}

		/// <summary>
		/// 拡大縮小カーソルの操作可否を切り替える
		/// </summary>
		private void EnableZoomButton(bool enabled)
		{
			// Disabling the buttons also clears the zoom cursor through NormalizeZoomCursor.
			Array.ForEach(ZoomButtons(), o => o.IsEnabled = enabled);
			NormalizeZoomCursor();
		}

		/// <summary>
		/// Starts a zoom drag: the old rectangle is removed, start and end are set to the press
		/// point in source-pixel, image and viewer coordinates, and the pressed element captures
		/// the mouse and gets move and release handlers that Zoom_MouseLeftButtonUp removes again.
		/// </summary>
		private void Zoom_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			ZoomCanvas.Children.Clear();

			var elm = sender as FrameworkElement;
			_zoom_now = true;
			_zoominfo = new ZoomInfoClass();
			_zoominfo.end = _zoominfo.start = Zoom_GetImagePoint(e);
			_zoominfo.pt_image_end = _zoominfo.pt_image_start = e.GetPosition(PictureImage);
			_zoominfo.pt_view_end = _zoominfo.pt_view_start = e.GetPosition(PictureScrollViewer);
			_zoom_pt = _zoom_start_pt = e.GetPosition(ZoomCanvas);
			elm.Cursor = PictureImage.Cursor;
			elm.MouseMove += Zoom_MouseMove;
			elm.MouseLeftButtonUp += Zoom_MouseLeftButtonUp;
			elm.CaptureMouse();
		}

		/// <summary>
		/// Moves outside PictureImageGrid are ignored, so the end stays at the last in-bounds
		/// point. Only zoom-in draws a rectangle, and _zoom_pt changes only here; so a drag past
		/// the threshold means ZoomCanvas holds the rectangle that the release reads.
		/// </summary>
		private void Zoom_MouseMove(object sender, MouseEventArgs e)
		{
			if (!Zoom_CheckRegion(e)) return;

			_zoominfo.end = Zoom_GetImagePoint(e);
			_zoominfo.pt_image_end = e.GetPosition(PictureImage);
			_zoominfo.pt_view_end = e.GetPosition(PictureScrollViewer);
			if (Zoom_Expansion.IsChecked == true)
			{
				_zoom_pt = e.GetPosition(ZoomCanvas);
				Zoom_DrawRect(_zoom_start_pt, _zoom_pt);
			}
		}
		/// <summary>
		/// Ends the drag and undoes what the press set up. With zoom-in, a short press zooms one
		/// level at the cursor and a drag zooms to fit the drawn rectangle; with zoom-out, it zooms
		/// one level out only if released over the picture.
		/// </summary>
		private void Zoom_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
		{
			var elm = sender as FrameworkElement;
			_zoom_now = false;
			elm.Cursor = null;
			elm.MouseMove -= Zoom_MouseMove;
			elm.MouseLeftButtonUp -= Zoom_MouseLeftButtonUp;
			elm.ReleaseMouseCapture();

			if (Zoom_Expansion.IsChecked == true)
			{
				// 画像拡大機能
				if (!Zoom_CheckMouseMove())
				{
					// 拡大ボタンのクリック
					ZoomCanvas.Children.Clear();
					DoZoom(1, e);
				}
				else
				{
					// ドラッグによる領域選択
					var parent = new Size(PictureImage.ActualWidth, PictureImage.ActualHeight);
					// The rectangle drawn by Zoom_DrawRect is read back for its size before the
					// canvas is cleared.
					var rect = ZoomCanvas.Children[0] as System.Windows.Shapes.Rectangle;
					var child = new Size(rect.Width, rect.Height);
					ZoomCanvas.Children.Clear();
					DoRectZoom(parent, child);
				}
			}
			else if (Zoom_Shrink.IsChecked == true)
			{
				// 画像縮小機能
				if (Zoom_CheckRegion(e))
					DoZoom(-1, e);
			}
		}

		/// <summary>
		/// True once the drag has gone at least the system minimum drag distance on either axis.
		/// </summary>
		private bool Zoom_CheckMouseMove()
		{
			var vc = _zoom_pt - _zoom_start_pt;
			return
				(Math.Abs(vc.X) >= SystemParameters.MinimumHorizontalDragDistance) ||
				(Math.Abs(vc.Y) >= SystemParameters.MinimumVerticalDragDistance);
		}

		/// <summary>
		/// Uses half-open bounds, so a point exactly at ActualWidth or ActualHeight counts as
		/// outside.
		/// </summary>
		private bool Zoom_CheckRegion(MouseEventArgs e)
		{
			// カーソルが画像上にあるかどうかをチェックする
			var pos = e.GetPosition(PictureImageGrid);
			return (0 <= pos.X) && (pos.X < PictureImageGrid.ActualWidth) &&
			   (0 <= pos.Y) && (pos.Y < PictureImageGrid.ActualHeight);
		}

		private void Zoom_DrawRect(Point start, Point end)
		{
			ZoomCanvas.Children.Clear();

			// Rect orders the two corners, so dragging up or left still gives a positive width and
			// height; the rectangle stays hidden until the drag passes the threshold.
			var rect = new Rect(start, end);

			var r = new System.Windows.Shapes.Rectangle();
			r.Style = this.Resources["ZoomRectangleStyle"] as Style;
			r.Width = rect.Width;
			r.Height = rect.Height;
			if (!Zoom_CheckMouseMove()) r.Visibility = Visibility.Hidden;
			Canvas.SetLeft(r, rect.Left);
			Canvas.SetTop(r, rect.Top);
			ZoomCanvas.Children.Add(r);
		}

		/// <summary>
		/// Natural video size for movies, or the pixel size of the shown bitmap source for stills.
		/// </summary>
		private Size Zoom_GetImageSourceSize()
		{
			// 画像の原寸法を取得（回転描画は除く）
			int w, h;
			if (info.IsMovie)
			{
				w = _PictureMediaElement.NaturalVideoWidth;
				h = _PictureMediaElement.NaturalVideoHeight;
			}
			else
			{
				var source = _PictureImage.Source as BitmapSource;
				w = source.PixelWidth;
				h = source.PixelHeight;
			}
			return new Size(w, h);
		}

		/// <summary>
		/// 拡大縮小描画エリアから画像座標を求める
		/// </summary>
		private Point Zoom_GetImagePoint(MouseEventArgs e)
		{
			// Scales the cursor position on PictureImage to source pixels: for a 4000-pixel-wide
			// source shown 800 units wide, x 200 maps to 1000.
			var source_size = Zoom_GetImageSourceSize();
			var iw = PictureImage.ActualWidth;
			var ih = PictureImage.ActualHeight;
			var pos = e.GetPosition(PictureImage);
			return new Point((pos.X * source_size.Width) / iw, (pos.Y * source_size.Height) / ih);
		}

		/// <summary>
		/// 取得した内枠領域に収まるように画像を拡大
		/// </summary>
		private void DoRectZoom(Size parent, Size child)
		{
			// Finds the largest level step whose magnification stays at or below the current one
			// times the fit ratio. At level 0, an 800x600 image and a 200x100 rectangle give
			// ratios 4 and 6, so 4; levels up to 10 stay within 4 and level 11 is about 4.59, so
			// delta is 10. A zero-width or zero-height rectangle gives double.MaxValue and runs to
			// zoom_max.
			var ratiow = (child.Width != 0) ? parent.Width / child.Width : double.MaxValue;
			var ratioh = (child.Height != 0) ? parent.Height / child.Height : double.MaxValue;
			var ratio = Math.Min(ratiow, ratioh);
			var z = zoom_level;
			var mx = CalculateZoomMagnification(z);
			var mx_new = mx * ratio;

			int delta = 0;
			while (z + delta < zoom_max)
			{
				if (CalculateZoomMagnification(z + delta + 1) > mx_new) break;
				delta++;
			}

			// Centre of the dragged rectangle in image and viewer coordinates; the image centre is
			// also kept as a fraction of the image size to re-apply after the scale change.
			var pt_img_center = _zoominfo.pt_image_start + ((_zoominfo.pt_image_end - _zoominfo.pt_image_start) / 2.0);
			var pt_view_center = _zoominfo.pt_view_start + ((_zoominfo.pt_view_end - _zoominfo.pt_view_start) / 2.0);
			var ximg_ratio = pt_img_center.X / PictureImage.ActualWidth;
			var yimg_ratio = pt_img_center.Y / PictureImage.ActualHeight;

			if (delta > 0) DoZoom(delta, pt_img_center, pt_view_center);

			// 拡大、縮小後の表示中心が変化しないように画像をスクロール
			var ppi_after = GetPicturePositionInfo();
			// The rectangle's centre is scrolled to the middle of the viewport, e.g. fraction 0.25
			// of a 3200 extent with an 800 viewport scrolls to 800 - 400 = 400; this also runs
			// when delta is 0.
			PictureScrollViewer.ScrollToHorizontalOffset(ppi_after.Extent.Width * ximg_ratio - ppi_after.Viewport.Width / 2);
			PictureScrollViewer.ScrollToVerticalOffset(ppi_after.Extent.Height * yimg_ratio - ppi_after.Viewport.Height / 2);
		}

		/// <summary>
		/// Drag-scrolling: the press records the position relative to the scroll viewer, shows the
		/// move cursor and captures the mouse; the release handler removes the same handlers and
		/// the capture.
		/// </summary>
		private void MouseScroll_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			var elm = sender as FrameworkElement;
			_scrollmousedown = true;
			_scrollmousepoint = e.GetPosition(PictureScrollViewer);
			elm.Cursor = (this.Resources["tool_move_cur"] as FrameworkElement).Cursor;
			elm.MouseLeftButtonUp += MouseScroll_MouseLeftButtonUp;
			elm.MouseMove += MouseScroll_MouseMove;
			elm.CaptureMouse();
		}

		private void MouseScroll_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
		{
			var elm = sender as FrameworkElement;
			_scrollmousedown = false;
			elm.Cursor = null;
			elm.MouseLeftButtonUp -= MouseScroll_MouseLeftButtonUp;
			elm.MouseMove -= MouseScroll_MouseMove;
			elm.ReleaseMouseCapture();
		}

		/// <summary>
		/// Each move scrolls opposite to the mouse and stores the new point, so offsets accumulate
		/// step by step: moving the mouse 30 right from offset 500 scrolls to 470.
		/// </summary>
		private void MouseScroll_MouseMove(object sender, MouseEventArgs e)
		{
			if (e.LeftButton != MouseButtonState.Pressed) return;
			if (!_scrollmousedown) return;
			var pt_after = e.GetPosition(PictureScrollViewer);
			var vc = pt_after - _scrollmousepoint;
			var ppi_before = GetPicturePositionInfo();
			PictureScrollViewer.ScrollToHorizontalOffset(ppi_before.Offset.X - vc.X);
			PictureScrollViewer.ScrollToVerticalOffset(ppi_before.Offset.Y - vc.Y);
			_scrollmousepoint = pt_after;
		}

		/// <summary>
		/// Snapshot of the scroll viewer's viewport size, content extent and scroll offset, taken
		/// before a layout change so the position can be mapped afterwards.
		/// </summary>
		public class PicturePositionInfo
		{
			public Size Viewport;
			public Size Extent;
			public Point Offset;
		}

		private PicturePositionInfo GetPicturePositionInfo()
		{
			return new PicturePositionInfo()
			{
				Viewport = new Size() { Width = PictureScrollViewer.ViewportWidth, Height = PictureScrollViewer.ViewportHeight },
				Extent = new Size() { Width = PictureScrollViewer.ExtentWidth, Height = PictureScrollViewer.ExtentHeight },
				Offset = new Point() { X = PictureScrollViewer.HorizontalOffset, Y = PictureScrollViewer.VerticalOffset },
			};
		}

		private void NormalizePicturePosition(PicturePositionInfo ppi_before)
		{
			NormalizePicturePosition(ppi_before, 0.5, 0.5);
		}
		/// <summary>
		/// 縮小・拡大（グリッドサイズ変更）前後で、表示中心位置を一定に保つ
		/// </summary>
		private void NormalizePicturePosition(PicturePositionInfo ppi_before, double offsetratio_x, double offsetratio_y)
		{
			// 比較
			var ppi_after = GetPicturePositionInfo();
			// Any zero extent, as before the picture is laid out, leaves the scroll position
			// alone, avoiding a division by zero below.
			if (
				(ppi_before.Extent.Width == 0)
				|| (ppi_before.Extent.Height == 0)
				|| (ppi_after.Extent.Width == 0)
				|| (ppi_after.Extent.Height == 0))
				return;

			// The content point at the given fraction of the old viewport is scaled by the extent
			// growth and placed at the same fraction of the new one. With 0.5: offset 100 and
			// viewport 400 give 300; extent 1000 to 2000 moves it to 600; minus 200 gives offset
			// 400.
			var headx = ppi_before.Offset.X + ppi_before.Viewport.Width * offsetratio_x;
			var heady = ppi_before.Offset.Y + ppi_before.Viewport.Height * offsetratio_y;
			var x_after = headx * ppi_after.Extent.Width / ppi_before.Extent.Width;
			var y_after = heady * ppi_after.Extent.Height / ppi_before.Extent.Height;
			var tailx = x_after - ppi_after.Viewport.Width * offsetratio_x;
			var taily = y_after - ppi_after.Viewport.Height * offsetratio_y;
			PictureScrollViewer.ScrollToHorizontalOffset(tailx);
			PictureScrollViewer.ScrollToVerticalOffset(taily);
		}

		/// <summary>
		/// Keeps the centre of the view when the viewer is resized, using the same before/after
		/// mapping as zooming.
		/// </summary>
		private void PictureScrollViewer_SizeChanged(object sender, SizeChangedEventArgs e)
		{
			var ppi_before = GetPicturePositionInfo();
			PictureImage.UpdateLayout();
			NormalizePicturePosition(ppi_before);
		}

		/// <summary>
		/// Window state and style saved on entering full-screen display and restored on leaving it.
		/// </summary>
		private WindowState _windowstate;
		private WindowStyle _windowstyle;

		/// <summary>
		/// 原版表示をするとき切り替え
		/// </summary>
		private void Screen_Original_Checked(object sender, RoutedEventArgs e)
		{
			// Ignored until the window is loaded. Checked restores the saved state and style;
			// unchecked saves them and switches to a borderless maximized window, with markings
			// frozen and hidden. The window is hidden during the switch, and a maximized window
			// goes to Normal first so Maximized is applied again after the style change.
			if (!IsLoaded) return;
			if ((sender as RadioButton).IsChecked == true)
			{
				// 通常表示
				FreezeMarking(false);
				this.Visibility = Visibility.Hidden;
				this.WindowState = _windowstate;
				this.WindowStyle = _windowstyle;
				this.Visibility = Visibility.Visible;
			}
			else
			{
				// 原版表示
				FreezeMarking(true);
				_windowstyle = this.WindowStyle;
				_windowstate = this.WindowState;
				this.Visibility = Visibility.Hidden;
				if (_windowstate == WindowState.Maximized) this.WindowState = WindowState.Normal;
				this.WindowStyle = WindowStyle.None;
				this.WindowState = WindowState.Maximized;
				this.Visibility = Visibility.Visible;
			}
		}

		#region 詳細情報

		/// <summary>
		/// Fills the category combo box once per window; LoadInfoDetail later only picks the entry
		/// for each picture.
		/// </summary>
		private void InitializeInfoDetail()
		{
			// 事例マスタをロード
			LoadCategoryMasters();
		}
		/// <summary>
		/// SelectionChanged is detached while SelectedItem is cleared, so the handler neither
		/// overwrites Tag nor refreshes the save button mid-load. Tag, not SelectedItem, carries
		/// the category that GetUIInfo reads; when the current category is not found, Items[0], the
		/// blank entry inserted by LoadCategoryMasters, is used.
		/// </summary>
		private void LoadInfoDetail()
		{
			// 詳細情報をロード
			comboBoxCategory.SelectionChanged -= comboBoxCategory_SelectionChanged;
			comboBoxCategory.SelectedItem = null;	// 項目がなくてもItemSourceが変わっても、項目が外れると内蔵バリデーションエラーが解除されない
			comboBoxCategory.Tag = GetCurrentCategoryMaster() ??
				comboBoxCategory.Items[0];
			comboBoxCategory.SelectionChanged += comboBoxCategory_SelectionChanged;
		}

		/// <summary>
		/// A null selection, as when the list is replaced, keeps the previous Tag.
		/// </summary>
		private void comboBoxCategory_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			// 他のDataContextからの比較を避けるため、
			// UI上の選択オブジェクトをTagにコピーしておく
			var item = comboBoxCategory.SelectedItem;
			if (item != null) comboBoxCategory.Tag = item;
			NormalizeButtonInfoSave();
		}

		/// <summary>
		/// Under the ja-JP culture the category is looked up in CategoryMasters by
		/// info.CategoryCode, skipping deleted rows and rows whose ChangeClassification is 1;
		/// SingleOrDefault gives null when none matches. Other cultures build a result from the
		/// English name on the record, with Code left at 0.
		/// </summary>
		private CategorySearchResult GetCurrentCategoryMaster()
		{
			var lda = new Models.LinqDBAccess();
			lda.cbfunc = delegate (Models.LinqDBAccess.CustomDataContext ctx)
			{
				if (TextResources.Culture.Name == "ja-JP")
				{
					var o = ctx.GetTable<Models.CategoryMasters>()
						.Where(t => t.Code == info.CategoryCode && t.ChangeClassification != 1 && !t.DeletFlag).SingleOrDefault();
					return (o == null) ? null : new CategorySearchResult()
					{
						Code = o.Code,
						Name = o.Name,
					};
				}
				else
				{
					return (info._CategoryNameEn == null)
						? null
						: new CategorySearchResult()
						{
							Name = info._CategoryNameEn
						};
				}
			};
			return lda.DoAccess() as CategorySearchResult;
		}

		/// <summary>
		/// Replaces the item list with the search result for text, preceded by a blank entry with
		/// Code 0 and an empty Name, then scrolls the drop-down to its top-left when the template
		/// has that scroll viewer.
		/// </summary>
		private void LoadCategoryMasters(string text = null)
		{
			// 事例マスタをロード
			comboBoxCategory.ItemsSource = null;
			comboBoxCategory.SelectedItem = null;	// 項目がなくてもItemSourceが変わっても、項目が外れると内蔵バリデーションエラーが解除されない
			var items = GetCategoryList(text);
			items.Insert(0, new CategorySearchResult()
			{
				Code = 0,
				Name = "",
			});
			comboBoxCategory.ItemsSource = items;

			// ドロップダウンの項目スクロールを設定
			var scrollviewer = comboBoxCategory.Template.FindName("DropDownScrollViewer", comboBoxCategory) as ScrollViewer;
			if (scrollviewer == null) return;
			scrollviewer.ScrollToTop();
			scrollviewer.ScrollToLeftEnd();
		}

		/// <summary>
		/// Without text, all live entries come back in one sorted list. With text, three queries
		/// are concatenated: exact matches, then names starting with text, then names containing it
		/// elsewhere, each excluding the earlier groups and sorted on its own. For "ab" the order
		/// is "ab", then "abc", then "xab".
		/// </summary>
		internal static List<CategorySearchResult> GetCategoryList(string text = null)
		{
			var lda = new Models.LinqDBAccess();
			lda.cbfunc = delegate (Models.LinqDBAccess.CustomDataContext ctx)
			{
				// The ja-JP culture reads CategoryMasters, skipping deleted rows and
				// ChangeClassification 1, and sorts by NameKana.
				if (TextResources.Culture.Name == "ja-JP")
				{
					var tbl = ctx.GetTable<Models.CategoryMasters>();
					if (string.IsNullOrEmpty(text))
					{
						return tbl.Where(t => t.ChangeClassification != 1 && !t.DeletFlag)
							.OrderBy(t => t.NameKana)
							.Select(o => new CategorySearchResult()
							{
								Code = o.Code,
								Name = o.Name,
							}).ToList();
					}
					else
					{
						var ret = tbl	// 完全一致
							.Where(t => t.ChangeClassification != 1 && t.Name == text && !t.DeletFlag)
							.OrderBy(t => t.NameKana)
							.Select(o => new CategorySearchResult()
							{
								Code = o.Code,
								Name = o.Name,
							}).ToList();
						ret.AddRange(	// 前方一致(完全一致を除く)
							tbl.Where(t => t.ChangeClassification != 1 && t.Name != text && t.Name.StartsWith(text) && !t.DeletFlag)
							.OrderBy(t => t.NameKana)
							.Select(o => new CategorySearchResult()
							{
								Code = o.Code,
								Name = o.Name,
							}).ToList());
						ret.AddRange(	// 中間も含めた部分一致(完全一致、前方一致を除く)
							tbl.Where(t => t.ChangeClassification != 1 && t.Name != text && !t.Name.StartsWith(text) && t.Name.Contains(text) && !t.DeletFlag)
							.OrderBy(t => t.NameKana)
							.Select(o => new CategorySearchResult()
							{
								Code = o.Code,
								Name = o.Name,
							}).ToList());
						return ret;
					}
				}
				else
				{
					// Other cultures build the list from the distinct non-null CategoryNameEn
					// values of visible, undeleted pictures, sorted by name, with Code left at 0.
					var tbl = ctx.GetTable<Models.PicturesInformation>();
					if (string.IsNullOrEmpty(text))
					{
						return tbl.Where(t => t.CategoryNameEn != null && t.IsVisible && !t.DeletFlag)
							.Select(o => o.CategoryNameEn).Distinct()
							.OrderBy(o => o)
							.Select(o => new CategorySearchResult()
							{
								Name = o,
							}).ToList();
					}
					else
					{
						var ret = tbl	// 完全一致
							.Where(t => t.CategoryNameEn != null && t.CategoryNameEn == text && t.IsVisible && !t.DeletFlag)
							.Select(o => o.CategoryNameEn).Distinct()
							.OrderBy(o => o)
							.Select(o => new CategorySearchResult()
							{
								Name = o,
							}).ToList();
						ret.AddRange(	// 前方一致(完全一致を除く)
							tbl.Where(t => t.CategoryNameEn != null && t.CategoryNameEn != text && t.CategoryNameEn.StartsWith(text) && t.IsVisible && !t.DeletFlag)
							.Select(o => o.CategoryNameEn).Distinct()
							.OrderBy(o => o)
							.Select(o => new CategorySearchResult()
							{
								Name = o,
							}).ToList());
						ret.AddRange(	// 中間も含めた部分一致(完全一致、前方一致を除く)
							tbl.Where(t => t.CategoryNameEn != null && t.CategoryNameEn != text && !t.CategoryNameEn.StartsWith(text) && t.CategoryNameEn.Contains(text) && t.IsVisible && !t.DeletFlag)
							.Select(o => o.CategoryNameEn).Distinct()
							.OrderBy(o => o)
							.Select(o => new CategorySearchResult()
							{
								Name = o,
							}).ToList());
						return ret;
					}
				}
			};
			return lda.DoAccess() as List<CategorySearchResult>;
		}

		/// <summary>
		/// Return is marked handled, so it goes no further than the search text box.
		/// </summary>
		private void CaseSearchTextBox_KeyDown(object sender, KeyEventArgs e)
		{
			e.Handled = (e.Key == Key.Return);
		}

		/// <summary>
		/// The search button sits inside the text box's visual tree, so parents are walked until a
		/// TextBox is reached, and its text drives the search.
		/// </summary>
		private void CaseSearchButton_Click(object sender, RoutedEventArgs e)
		{
			// コンボボックス内の検索テキストボックスを取得
			var parent = sender as DependencyObject;
			do
			{
				parent = System.Windows.Media.VisualTreeHelper.GetParent(parent);
			}
			while (parent.GetType() != typeof(TextBox));
			LoadCategoryMasters((parent as TextBox).Text);
		}

		/// <summary>
		/// Outside ja-JP, the typed text can become a new category: the first item at or after it
		/// in ordinal order is found, and a new entry goes before it unless it already equals the
		/// text. With "", "apple", "cherry", "banana" gets index 2 and is inserted there; "zebra"
		/// finds none and is appended at 3.
		/// </summary>
		private void CaseDoneButton_Click(object sender, RoutedEventArgs e)
		{
			/* 日本語以外の場合のみ新規事例の登録を行う
			 */
			if (TextResources.Culture.Name == "ja-JP")
				return;

			var parent = sender as DependencyObject;
			do
			{
				parent = System.Windows.Media.VisualTreeHelper.GetParent(parent);
			}
			while (parent.GetType() != typeof(TextBox));
			var text = (parent as TextBox).Text;
			// Empty text adds nothing; because of this, the blank first item always sorts before
			// the text and is never matched.
			if (text.Length == 0) return;

			var items = (comboBoxCategory.ItemsSource as IEnumerable<CategorySearchResult>).ToList();
			var index = items.FindIndex(item => string.Compare(text, item.Name, StringComparison.Ordinal) <= 0);
			if (index >= 0)
			{
				// 検索テキスト以下の項目があった
				if (items[index].Name != text)
				{
					// テキストと完全一致ではなかった場合は新規項目作成
					items.Insert(index, new CategorySearchResult() { Name = text });
					comboBoxCategory.ItemsSource = items;
				}
			}
			else
			{
				// 検索テキスト以下の項目がなかった場合は新規項目作成
				items.Add(new CategorySearchResult() { Name = text });
				index = items.Count() - 1;
				comboBoxCategory.ItemsSource = items;
			}

			// 項目を選択し、ドロップダウンを閉じる
			comboBoxCategory.SelectedIndex = index;
			// Setting SelectedIndex raises SelectionChanged, which copies the item into Tag and
			// refreshes the save button.
			comboBoxCategory.IsDropDownOpen = false;
		}

		/// <summary>
		/// mode picks whether detail fields, markings or both are checked. Returns true when
		/// nothing changed or the user answers No (changes stay unsaved), false on Cancel, and
		/// otherwise the result of the save. With doconfirm false the dialog is skipped and changes
		/// are saved directly, as the save buttons do.
		/// </summary>
		private bool QueryTransition(querytransitionmode mode, bool doconfirm = true)
		{
			Models.VPicturesInformation uiinfo = null;
			object markingobject = null;

			if (mode == querytransitionmode.info || mode == querytransitionmode.all)
			{
				uiinfo = GetUIInfo();
				// uiinfo ends up null unless the fields differ from the stored record.
				if (!CheckInfoChanged(uiinfo)) uiinfo = null;		// 「はい」が選択されたとしても保存する情報がなければ保存無し
			}

			if (mode == querytransitionmode.mark || mode == querytransitionmode.all)
			{
				// Markings are unselected before the change check and before their objects are
				// collected for saving.
				UnselectMarking();
				if (CheckMarkingChanged()) markingobject = GetMarkingObjects();
			}

			if ((uiinfo == null) && (markingobject == null))
				// 情報の変更はなし、遷移して良い
				return true;

			// 確認メッセージ
			if (doconfirm)
			{
				// The message names what changed: the resource text when only the detail fields
				// changed, otherwise one of two fixed strings depending on whether the detail
				// fields changed as well.
				switch (MessageBox.Show
					(markingobject == null ? TextResources.s002_c99_no1002 :
					((uiinfo == null) ? "オブジェクトが変更されています。保存しますか？" : "詳細情報とオブジェクトが変更されています。保存しますか？")
					, TextResources.s002_c99_no1001, MessageBoxButton.YesNoCancel, MessageBoxImage.Question))
				{
					case MessageBoxResult.Yes: break;
					case MessageBoxResult.No: return true;
					default: return false;
				}
			}

			// 保存（失敗した場合は遷移しない）
			var saved = SaveInfo(uiinfo, markingobject);
			// A failed save shows an error and returns false, so navigation or closing stops; the
			// owner's tab data is refreshed whenever detail fields were part of the attempt, and
			// both button groups are refreshed.
			if (!saved) MessageBox.Show(TextResources.s013_c04_no0001, this.Title, MessageBoxButton.OK, MessageBoxImage.Error);
			if (uiinfo != null)
				ownerfunc?.Invoke("RefreshTabData", null);

			NormalizeButtonInfoSave();
			NormalizeMarkingButton();
			return saved;
		}

		/// <summary>
		/// Builds a record for the current id from the UI, with text passed through
		/// EmptyStringToNull. The category comes from the combo box Tag: a code of 0 or a missing
		/// Tag gives a null CategoryCode, and the Tag's name fills _CategoryNameEn.
		/// </summary>
		private Models.VPicturesInformation GetUIInfo()
		{
			var ret = new Models.VPicturesInformation();
			ret.Id = pic_ids.ElementAt(pic_index);
			ret.PartsNameText = Models.ModelUtils.EmptyStringToNull(TextBoxParts.Text);
			var cat = comboBoxCategory.Tag as CategorySearchResult;
			var cat_code = cat?.Code;
			ret.CategoryCode = (cat_code > 0) ? cat_code : null;
			ret._CategoryNameEn = Models.ModelUtils.EmptyStringToNull(cat?.Name);
			ret.Comment = Models.ModelUtils.EmptyStringToNull(TextBoxInfoComment.Text);
			ret.Remark = Models.ModelUtils.EmptyStringToNull(TextBoxInfoRemark.Text);
			return ret;
		}

		/// <summary>
		/// Reads the stored record again rather than using info and compares field by field; the
		/// category is compared by code under ja-JP and by English name otherwise.
		/// </summary>
		private bool CheckInfoChanged(Models.VPicturesInformation uiinfo)
		{
			// 変更チェック
			var info = GetPictureInfo();
			return
				(uiinfo.PartsNameText != info.PartsNameText) ||
				((TextResources.Culture.Name == "ja-JP") && (uiinfo.CategoryCode != info.CategoryCode)) ||
				((TextResources.Culture.Name != "ja-JP") && (uiinfo._CategoryNameEn != info._CategoryNameEn)) ||
				(uiinfo.Comment != info.Comment) ||
				(uiinfo.Remark != info.Remark);
		}

		/// <summary>
		/// 変更内容のDB登録
		/// </summary>
		private bool SaveInfo(Models.VPicturesInformation uiinfo, object markingobject)
		{
			// Runs inside WaitWindow.DoWait, whose result is cast to bool. A null uiinfo skips the
			// record update and a null markingobject skips the marking save. The update writes the
			// category code or the English name by culture, and a null from DoAccess counts as
			// failure. Markings are saved even when the update failed; both results are combined
			// with &.
			var wp = new WaitWindow.WaitParams();
			wp.func = delegate (object o)
			{
				var res1 = true;
				if (uiinfo != null)
				{
					var lda = new Models.LinqDBAccess();
					lda.cbfunc = delegate (Models.LinqDBAccess.CustomDataContext ctx)
					{
						// 既存のレコードを更新
						var info = ctx.GetTable<Models.PicturesInformation>().Where(t => t.Id == uiinfo.Id && !t.DeletFlag).Single();
						if (TextResources.Culture.Name == "ja-JP") info.CategoryCode = uiinfo.CategoryCode;
						else info.CategoryNameEn = uiinfo._CategoryNameEn;
						info.PartsNameText = uiinfo.PartsNameText;
						info.Comment = uiinfo.Comment;
						info.Remark = uiinfo.Remark;
						ctx.SubmitChanges();
						return new object();
					};
					res1 = (lda.DoAccess() != null);
				}

				// マーキングファイルの保存
				var res2 = (markingobject == null) || SaveMarking(markingobject);

				return res1 & res2;
			};
			return (bool)WaitWindow.DoWait(wp);
		}

		/// <summary>
		/// Writes the toggle state to IsMarked only when it differs from the loaded record, so a
		/// toggle that just mirrors the record writes nothing. On success the local record and the
		/// owner are updated; on failure the toggle is set back, and if that re-enters here the
		/// states already match, so nothing is written.
		/// </summary>
		private void ButtonMark_Checked(object sender, RoutedEventArgs e)
		{
			var btn = sender as ToggleButton;
			var ismarked = btn.IsChecked.Value;
			if (info.IsMarked != ismarked)
			{
				var lda = new Models.LinqDBAccess();
				lda.cbfunc = delegate (Models.LinqDBAccess.CustomDataContext ctx)
				{
					ctx.GetTable<Models.PicturesInformation>().Where(t => t.Id == info.Id && !t.DeletFlag).Single().IsMarked = ismarked;
					ctx.SubmitChanges();
					return new object();
				};
				if (lda.DoAccess() != null)
				{
					info.IsMarked = ismarked;
					ownerfunc?.Invoke("UpdateMark", info);
				}
				else btn.IsChecked = !ismarked;
			}
		}

		private void TextBoxInfo_TextChanged(object sender, TextChangedEventArgs e)
		{
			NormalizeButtonInfoSave();
		}

		/// <summary>
		/// Shows the save button only while the UI differs from the stored record; any exception
		/// leaves its visibility unchanged.
		/// </summary>
		private void NormalizeButtonInfoSave()
		{
			try
			{
				var changed = CheckInfoChanged(GetUIInfo());
				ButtonInfoSave.Visibility = changed ? Visibility.Visible : Visibility.Hidden;
			}
			catch { }
		}

		/// <summary>
		/// Saves detail fields without asking; markings are left alone.
		/// </summary>
		private void ButtonInfoSave_Click(object sender, RoutedEventArgs e)
		{
			// 詳細情報の保存
			QueryTransition(querytransitionmode.info, false);
		}

		#endregion

		#region 印刷

		/// <summary>
		/// Unsaved changes are settled first; printing gets the current id, a callback for the
		/// movie position, and whether markings are shown.
		/// </summary>
		private void DoPrint()
		{
			// 変更チェック
			if (!QueryTransition(querytransitionmode.all)) return;
			PicturePrintWindow.DoPrint(pic_ids.ElementAt(pic_index), o => GetMoviePosition(), Marking_Visible.IsChecked.Value);
		}

		private void Print_Print_Click(object sender, RoutedEventArgs e)
		{
			DoPrint();
		}
		#endregion

		#region 動画操作

		/// <summary>
		/// Polls every 100 ms until the duration is known, since the slider range and time text
		/// need it. A brief Play and Pause in Manual mode, then a rewind to zero, leaves the movie
		/// paused at its start; only then are the timer and slider handler attached and the
		/// controls enabled.
		/// </summary>
		private async Task InitializeMovieControl()
		{
			ReleaseMovieControl();

			// 動画のレンダリング完了を待つ
			while (!_PictureMediaElement.NaturalDuration.HasTimeSpan)
				await Task.Delay(100);

			UpdateMovieTimeText();
			MovieSlider.Maximum = _PictureMediaElement.NaturalDuration.TimeSpan.TotalMilliseconds;

			// 1秒あたりの再生時間算出のため一度画面を更新
			_PictureMediaElement.LoadedBehavior = MediaState.Manual;
			_PictureMediaElement.Play();
			_PictureMediaElement.Pause();
			_PictureMediaElement.Position = TimeSpan.Zero;
			ControlMovie("Pause");
			SetMovieTimer(true);
			SetMovieSliderValueChangedEvent(true);
			MovieControl.IsEnabled = true;
		}

		/// <summary>
		/// Returns the controls to their empty state: stops the element only if playing, detaches
		/// timer and slider handler, zeroes the slider and time text, and shows the Play button.
		/// </summary>
		private void ReleaseMovieControl()
		{
			/* MediaElementを開放
			 */
			MovieControl.IsEnabled = false;
			if (moviestate == MoviesState.PLAY)
				_PictureMediaElement.Stop();

			moviestate = MoviesState.INITIAL;
			SetMovieTimer(false);
			SetMovieSliderValueChangedEvent(false);
			MovieSlider.Value = 0;
			MovieTimeTextBlock.Text = "00:00 / 00:00";
			NormalizeMovieControlButton();
		}
		/// <summary>
		/// Formats position and length as minutes and seconds, e.g. "01:05 / 03:20"; does nothing
		/// until the duration is known.
		/// </summary>
		private void UpdateMovieTimeText()
		{
			if (!_PictureMediaElement.NaturalDuration.HasTimeSpan)
				return;

			var total = _PictureMediaElement.NaturalDuration.TimeSpan;
			var current = _PictureMediaElement.Position;
			MovieTimeTextBlock.Text = $"{current:mm\\:ss} / {total:mm\\:ss}";
		}

		/// <summary>
		/// Detaches before attaching, so enabling twice still leaves a single handler.
		/// </summary>
		private void SetMovieSliderValueChangedEvent(bool enable)
		{
			MovieSlider.ValueChanged -= MovieSlider_ValueChanged;
			if (enable) MovieSlider.ValueChanged += MovieSlider_ValueChanged;
		}
		/// <summary>
		/// A user seek pauses the movie, moves it to the slider's millisecond value, and resumes
		/// only if it was playing.
		/// </summary>
		private void MovieSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
		{
			// スライダーを手動で移動
			_PictureMediaElement.Pause();
			_PictureMediaElement.Position = TimeSpan.FromMilliseconds(MovieSlider.Value);
			UpdateMovieTimeText();

			if (moviestate == MoviesState.PLAY)
				_PictureMediaElement.Play();
		}

		private void MovieControlButton_Click(object sender, RoutedEventArgs e)
		{
			ControlMovie((sender as Button).Name.Split('_')[1]);
		}

		/// <summary>
		/// Play at the end first rewinds through Stop. Stop sets the state to PAUSE and detaches
		/// the slider handler while zeroing, so the reset is not taken as a seek.
		/// </summary>
		private void ControlMovie(string cmd)
		{
			switch (cmd)
			{
				case "Play":
					if (IsMovieEnd()) ControlMovie("Stop");
					moviestate = MoviesState.PLAY;
					_PictureMediaElement.Play();
					break;
				case "Pause":
					moviestate = MoviesState.PAUSE;
					_PictureMediaElement.Pause();
					break;
				case "Stop":
					moviestate = MoviesState.PAUSE;
					_PictureMediaElement.Stop();
					SetMovieSliderValueChangedEvent(false);
					_PictureMediaElement.Position = TimeSpan.Zero;
					MovieSlider.Value = 0;
					UpdateMovieTimeText();
					SetMovieSliderValueChangedEvent(true);
					break;
			}
			NormalizeMovieControlButton();
		}

		private void NormalizeMovieControlButton()
		{
			// ボタンの表示・非表示を切り替え
			bool b = (moviestate == MoviesState.PLAY);
			Movie_Play.Visibility = b ? Visibility.Hidden : Visibility.Visible;
			Movie_Pause.Visibility = b ? Visibility.Visible : Visibility.Hidden;
		}

		/// <summary>
		/// Ticks every 100 ms on the UI thread while a movie is loaded.
		/// </summary>
		private DispatcherTimer movietimer = new DispatcherTimer()
		{
			Interval = TimeSpan.FromMilliseconds(100),
		};
		/// <summary>
		/// The handler is removed and the timer stopped first, so repeated enabling keeps one
		/// subscription.
		/// </summary>
		private void SetMovieTimer(bool enable)
		{
			// 再生時間表示更新用のタイマーを設定
			movietimer.Tick -= Movietimer_Tick;
			movietimer.Stop();
			if (enable)
			{
				movietimer.Tick += Movietimer_Tick;
				movietimer.Start();
			}
		}
		/// <summary>
		/// Refreshes the time text, then pauses a playing movie that has reached its end, or moves
		/// the slider to the current position with its handler detached so the update is not taken
		/// as a seek.
		/// </summary>
		private void Movietimer_Tick(object sender, EventArgs e)
		{
			// スライダー位置の更新
			UpdateMovieTimeText();
			if ((moviestate == MoviesState.PLAY) && IsMovieEnd())
			{
				ControlMovie("Pause");
			}
			else
			{
				SetMovieSliderValueChangedEvent(false);
				MovieSlider.Value = _PictureMediaElement.Position.TotalMilliseconds;
				SetMovieSliderValueChangedEvent(true);
			}
		}
		/// <summary>
		/// False while the duration is unknown.
		/// </summary>
		private bool IsMovieEnd()
		{
			// 再生が終わったかをチェックする
			if (!_PictureMediaElement.NaturalDuration.HasTimeSpan)
				return false;
			return _PictureMediaElement.Position >= _PictureMediaElement.NaturalDuration.TimeSpan;
		}

		/// <summary>
		/// INITIAL before the controls are set up, PAUSE when paused or stopped, PLAY while
		/// playing; only PLAY makes a seek resume playback and makes release stop the element.
		/// </summary>
		private enum MoviesState : int
		{
			INITIAL,
			PAUSE,
			PLAY,
		}

		private MoviesState moviestate = MoviesState.INITIAL;

		/// <summary>
		/// Tears down the movie controls when the media element is unloaded.
		/// </summary>
		private void _PictureMediaElement_Unloaded(object sender, RoutedEventArgs e)
		{
			ReleaseMovieControl();
		}
        #endregion

        #region マーキング機能

        /// <summary>
        /// Marking helper drawing on MarkingCanvas; InitializeMarking rebuilds it, and
        /// ReleaseMarking frees it and sets it to null on close.
        /// </summary>
        private PictureMarking.PictureMarkingClass pm = null;
        /// <summary>
        /// Result of the last pm.LoadMarking; false keeps the marking tools disabled.
        /// </summary>
        private bool _loadmarking_valid = false;
        /// <summary>
        /// Set during full-screen display to hide markings whatever the visibility toggle says.
        /// </summary>
        private bool _force_marking_invisible = false;
        /// <summary>
        /// Starts hidden; LoadMarking decides visibility once the picture is loaded.
        /// </summary>
        private void InitializeMarking()
        {
            ReleaseMarking();
            pm = new PictureMarking.PictureMarkingClass(MarkingCanvas);
            pm.ownerfunc = MarkingFunc;
            pm.IsVisible = false;
            Marking_Visible.IsChecked = true;
        }

        /// <summary>
        /// Clears tools and resources before the next picture; the same pm instance is reused.
        /// </summary>
        private void ResetMarking()
        {
            UncheckMarkingButtons();
            pm.ReleaseResources();
            pm.IsVisible = false;
        }

        private void LoadMarking()
        {
            // A missing orientation is passed as 0.
            _loadmarking_valid = pm.LoadMarking(info.Id, info.Orientation ?? 0);
            NormalizeMarkingButton();
            SetMarkingVisibility();
        }

        private void SetMarkingVisibility(bool force_invisible)
        {
            _force_marking_invisible = force_invisible;
            SetMarkingVisibility();
        }

        /// <summary>
        /// Shown only when not forced hidden and the visibility toggle is both enabled and checked.
        /// </summary>
        private void SetMarkingVisibility()
        {
            pm.IsVisible = ((!_force_marking_invisible)
                && Marking_Visible.IsEnabled && (Marking_Visible.IsChecked.Value));
        }

        private object GetMarkingObjects()
        {
            return pm?.GetMarkingObjects();
        }

        /// <summary>
        /// Nothing to save counts as success: with no helper or no modification it returns true
        /// without writing.
        /// </summary>
        private bool SaveMarking(object markingobjects = null)
        {
            return ((pm == null) || (!pm.IsModified) || pm.SaveToDb(markingobjects));
        }

        private void ReleaseMarking()
        {
            if (pm != null)
            {
                pm.ReleaseResources();
                pm = null;
            }
        }

        private void UnselectMarking()
        {
            pm?.UnselectAllMarkings();
        }

        private bool CheckMarkingChanged()
        {
            return pm?.IsModified ?? false;
        }

        private ToggleButton[] MarkingButtons()
        {
            return new ToggleButton[] { Marking_Text, Marking_Mark, Marking_Arrow, Marking_Polygon };
        }

        private void UncheckMarkingButtons()
        {
            Array.ForEach(MarkingButtons(), o => o.IsChecked = false);
        }

        private void FreezeMarking(bool freeze)
        {
            if (freeze)
            {
                UnselectMarking();
                UncheckMarkingButtons();
            }
            SetMarkingVisibility(freeze);
        }

        /// <summary>
        /// Marking is available only for a still whose image and marking both loaded. Delete needs
        /// a selection, Undo needs undo history, and Save only a change. Zoom tools are enabled
        /// when marking is off, or when nothing is selected and no marking tool is checked.
        /// </summary>
        private void NormalizeMarkingButton()
        {
            /* マーキング機能の利用可否を設定
			 */
            Marking_Visible.IsEnabled = (_loadpicture_valid && _loadmarking_valid && !info.IsMovie);

            // 各ボタンの有効/無効を設定
            var marking_enabled = Marking_Visible.IsEnabled && (Marking_Visible.IsChecked.Value);
            Marking_Color.IsEnabled = Marking_ColorSelect.IsEnabled = marking_enabled;
            Array.ForEach(MarkingButtons(), o => o.IsEnabled = marking_enabled);
            Marking_Delete.IsEnabled = marking_enabled && pm.IsSelected;
            Marking_Undo.IsEnabled = marking_enabled && pm.IsUndoable;
            Marking_Save.IsEnabled = Marking_Visible.IsEnabled && CheckMarkingChanged();
            EnableZoomButton(!marking_enabled	// マーキング機能が無効
					|| (!pm.IsSelected)	// or マーキング機能が有効だが物が選択されていない
					&& !Array.Exists(MarkingButtons(), o => o.IsChecked.Value) // かつマーキング機能のツールが未使用
				);
        }

        /// <summary>
        /// The part of the button name after the underscore picks the action. Color stores the
        /// chosen code in Marking_Color.Tag, where new markings read it, closes the picker, and
        /// recolours through pm. Turning visibility off also drops the selection and tools. Button
        /// states are refreshed after every action.
        /// </summary>
        private void ButtonMarking_Click(object sender, RoutedEventArgs e)
        {
            var btn = sender as ButtonBase;
            var type = btn.Name.Split('_')[1];
            switch (type)
            {
                case "Delete":
                    pm.RemoveMarking();
                    break;
                case "Undo":
                    pm.UndoMarking();
                    break;
                case "Visible":
                    SetMarkingVisibility();
                    if (!Marking_Visible.IsChecked.Value)
                    {
                        UnselectMarking();
                        UncheckMarkingButtons();
                    }
                    break;
                case "Color":
                    var colorcode = btn.Tag as string;
                    Marking_Color.Tag = colorcode;
                    Marking_ColorSelect.IsChecked = false;
                    pm.UpdateMarkingColor(colorcode);
                    break;
                case "Save":
                    // マーキング情報を保存
                    QueryTransition(querytransitionmode.mark, false);
                    break;
            }
            NormalizeMarkingButton();
        }

        /// <summary>
        /// The four tools act as one exclusive group: checking one unchecks the others, and
        /// clicking to select existing markings is turned off while any tool is checked.
        /// </summary>
        private void ButtonMarking_Checked(object sender, RoutedEventArgs e)
        {
            var btn = sender as ToggleButton;
            Array.ForEach(MarkingButtons(), o => { if (o != btn) o.IsChecked = false; });
            UnselectMarking();
            pm?.SetMarkingHitTestVisible(false);	// どれかのマーキングツールが選択されている場合は、マーキングの選択機能は無効化
            NormalizeMarkingButton();
        }

        /// <summary>
        /// Unchecking also fires for the old tool while switching, so hit testing comes back only
        /// when no tool is checked.
        /// </summary>
        private void ButtonMarking_Unchecked(object sender, RoutedEventArgs e)
        {
            if (Array.Exists(MarkingButtons(), o => o.IsChecked.Value)) return;
            pm?.SetMarkingHitTestVisible(true); // マーキングに関するツールが全部未選択になったらマーキングの選択機能再度有効
            NormalizeMarkingButton();
        }

        private void Marking_ColoerSelect_LostFocus(object sender, RoutedEventArgs e)
        {
            Marking_ColorSelect.IsChecked = false;
        }

        /// <summary>
        /// Command channel from pm. "EndCreateNew" drops the active tool after a marking is
        /// finished. The "Get..." commands return a cursor lookup, a save-button toggle or the
        /// Marking_Fake_Undo control, returning early without refreshing the buttons.
        /// </summary>
        private object MarkingFunc(object param)
        {
            // pm.ownerfuncから呼び出される
            switch (param as string)
            {
                case "EndCreateNew":
                    UncheckMarkingButtons();
                    break;
                case "GetCursorFn":
                    Func<string, Cursor> cursorfn = (string s) => GetMarkingCursor(s);
                    return cursorfn;
                case "GetTempEnableSaveFn":
                    Action<bool> tempenablesavefn = (bool b) => TempEnableMarkingSaveButton(b);
                    return tempenablesavefn;
                case "GetFakeUndoButton":
                    return Marking_Fake_Undo;
            }
            NormalizeMarkingButton();
            return null;
        }

        /// <summary>
        /// Returns true when the marking helper took the press, so the zoom and scroll tools skip
        /// it. The checked tool picks the kind of marking to create, tested in the order text,
        /// mark, arrow, polygon. With no tool, a press on the picture clears an existing selection.
        /// The helper's handled flag is cleared after each press.
        /// </summary>
        private bool Marking_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            bool handled;
            if ((pm == null) || pm.MouseLeftButtonDown_handled)
                // 呼び出されないのが普通
                handled = true;
            else if (!pm.IsVisible || !pm.IsHitTestVisible)
                // マーキング機能は無効。汎用機能に手渡し
                handled = false;
            else
            {
                var kind = PictureMarking.PictureMarkingClass.Kind.NONE;
                if (Marking_Text.IsChecked.Value)
                {
                    kind = PictureMarking.PictureMarkingClass.Kind.TEXT;
                }
                else if (Marking_Mark.IsChecked.Value)
                {
                    kind = PictureMarking.PictureMarkingClass.Kind.ARROW_SOLIDTRIANGLE;
                }
                else if (Marking_Arrow.IsChecked.Value)
                {
                    kind = PictureMarking.PictureMarkingClass.Kind.ARROW_OPENTRIANGLE;
                }
                else if (Marking_Polygon.IsChecked.Value)
                {
                    kind = PictureMarking.PictureMarkingClass.Kind.POLYLINE;
                }

                if (kind != PictureMarking.PictureMarkingClass.Kind.NONE)
                {
                    /* マーキングに関するツールが選択されている場合は、新規マーキングの作成になる
					 */
                    pm.MouseLeftButtonDown(e, kind, Marking_Color.Tag as string);
                    handled = true;
                }
                else if (pm.IsSelected)
                {
                    // 画像上の何もないところをクリックしたらマーキングの選択解除
                    UnselectMarking();
                    handled = true;
                }
                else
                    // それ以外の処理に開放
                    handled = false;
            }
            pm.MouseLeftButtonDown_handled = false;

            if (handled) NormalizeMarkingButton();
            return handled;
        }

        private Cursor GetMarkingCursor(string key)
        {
            // Cursor from a window resource element with the given key; null when the resource is
            // not a FrameworkElement.
            return (this.Resources[key] as FrameworkElement)?.Cursor;
        }

        /// <summary>
        /// マーキング保存ボタンを一時的に有効にする
        /// </summary>
        private void TempEnableMarkingSaveButton(bool enable)
        {
            // The save button stays enabled while markings are modified, whatever enable says.
            Marking_Save.IsEnabled = (CheckMarkingChanged() | enable);
        }

		#endregion
		/// <summary>
		/// Which parts QueryTransition checks: detail fields, markings, or both.
		/// </summary>
		private enum querytransitionmode : int
		{
			info = 0,
			mark = 1,
			all = 2,
		}

		/// <summary>
		/// One zoom drag: start and end in source pixels, then in PictureImage and
		/// PictureScrollViewer coordinates.
		/// </summary>
		private class ZoomInfoClass
		{
			public Point start;
			public Point end;
			public Point pt_image_start;
			public Point pt_image_end;
			public Point pt_view_start;
			public Point pt_view_end;
		}

		/// <summary>
		/// Combo box category entry; Code is 0 for the blank entry and for every non-ja-JP entry,
		/// which are told apart by Name.
		/// </summary>
		public class CategorySearchResult
		{
			public int Code
			{
				get;
				set;
			}
			public string Name
			{
				get;
				set;
			}
		}

		/// <summary>
		/// Argument sent with the owner's "RotateImage" command: the ids to rotate and the angle in
		/// degrees.
		/// </summary>
		public class RotateImagesArgsClass
		{
			public IEnumerable<int> pic_ids
			{
				get;
				set;
			}
			public int degree;
		}
	}
}
