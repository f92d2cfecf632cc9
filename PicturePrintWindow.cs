/*
 * Prints one picture record as a fixed document, one A4 portrait page or more. DoPrint keeps a
 * single print dialog across calls and asks the user to print, preview or change settings. It then
 * runs ExecutePrint on the captured synchronization context behind a wait window. ExecutePrint
 * derives the margins from the printer's imageable area and loads the record. It then builds a
 * fresh PrintData control for each page and shows a clipped vertical slice of it, with
 * GetNormalizedPrintHeight moving each break up to a text line boundary. PrintData loads the
 * picture or a video frame, rotates it and overlays the marking.
 */
using System;
using System.Linq;
using System.Printing;
using System.Windows;
using System.Windows.Markup;
using System.Windows.Xps;
using System.Windows.Xps.Packaging;
using System.Windows.Xps.Serialization;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Data;
using DORDARIO.DzIMAGE.DzImageViewer.Models;
using System.IO;
using System.Windows.Media.Imaging;
using DORDARIO.DzIMAGE.DzImageViewer.PictureMarking;

namespace DORDARIO.DzIMAGE.DzImageViewer
{
	public class PicturePrintWindow
	{
		private int pic_id;
		private Func<Object, Object> ownerfunc;
		private bool print_marking = true;

		/// <summary>
		/// Static so the printer and ticket chosen through the settings dialog carry over to later
		/// calls; it is created on the first call only.
		/// </summary>
		static private System.Windows.Controls.PrintDialog _pd = null;

		private Size page_size;
		private Thickness uc_margin;
		private double uc_width;
		private VPicturesInformation info;

		static public void DoPrint(int pic_id, Func<Object, Object> ownerfunc, bool print_marking = true)
		{
			var w = new PicturePrintWindow();
			w.pic_id = pic_id;
			w.ownerfunc = ownerfunc;
			w.print_marking = print_marking;

			// ダイアログの準備
			if (_pd == null)
			{
				_pd = new System.Windows.Controls.PrintDialog();
				_pd.PrintQueue = new System.Printing.LocalPrintServer().DefaultPrintQueue;
				_pd.PrintTicket = _pd.PrintQueue.DefaultPrintTicket;
				// If the queue rejects the A4 portrait settings, the exception is swallowed and
				// the queue's default ticket stays in effect.
				try
				{
					// 初期値は A4 縦
					_pd.PrintTicket.PageMediaSize = new System.Printing.PageMediaSize(System.Printing.PageMediaSizeName.ISOA4);
					_pd.PrintTicket.PageOrientation = System.Printing.PageOrientation.Portrait;
				}
				catch
				{
				}
			}

			// メッセージボックス
			bool preview = false;
			var mb = new PrintMessageBoxWindow();
			mb.textBlock_Printer.Text = _pd.PrintQueue.Name;
			mb.ShowDialog();
			// Closing the box without pressing a button also returns, because the result starts as
			// CANCEL; SETTING continues only when the printer dialog is confirmed, and then prints
			// without a preview.
			switch (mb.Result)
			{
				case PrintMessageBoxWindowResult.PRINT:
					break;
				case PrintMessageBoxWindowResult.PREVIEW:
					preview = true;
					break;
				case PrintMessageBoxWindowResult.SETTING:
					if (_pd.ShowDialog() != true) return;
					break;
				case PrintMessageBoxWindowResult.CANCEL:
				default:
					return;
			}

			// 印刷処理
			var ctx = SynchronizationContext.Current;
			var wait = new WaitWindow.WaitParams();
			wait.func = o =>
			{
				bool result = false;
				// Send blocks until the delegate finishes on the captured context, so result is
				// already set when the lambda returns it; the WPF elements are built on that
				// context's thread.
				ctx.Send(state =>
				{
					try
					{
						w.ExecutePrint(_pd, preview);
						result = true;
					}
					catch (Exception e)
					{
						DebugLogClass.DebugLog.WriteLines(new string[] { "[印刷]", e.Message });
					}
				}, null);
				return result;
			};
			// False means ExecutePrint threw, which includes a missing record or a video that
			// failed to load; the exception text is only logged.
			if (!(bool)WaitWindow.DoWait(wait))
			{
				MessageBox.Show(I18n.TextResources.s002_c99_no0002, I18n.TextResources.s002_c99_no0001, MessageBoxButton.OK, MessageBoxImage.Error);
				return;
			}
		}

		private void ExecutePrint(PrintDialog pd, bool preview)
		{
			var pq = pd.PrintQueue;
			var pt = pd.PrintTicket;
			// 96 device-independent units per inch divided by 2.54 gives 37.795 per centimetre, so
			// no margin is ever smaller than 1 cm.
			var cen_to_dev = 37.79527559055118d; // Centimeter to Device units in XPS

			var xpsdw = PrintQueue.CreateXpsDocumentWriter(pq);
			var ia = pq.GetPrintCapabilities(pt).PageImageableArea;
			page_size = new Size(pd.PrintableAreaWidth, pd.PrintableAreaHeight);
			// Each margin is the gap between the page edge and the imageable area, raised to at
			// least 1 cm; for example, an imageable origin of 0.5 cm (18.9) becomes a margin of
			// 37.8.
			var ial_w = Math.Max(ia.OriginWidth, cen_to_dev);
			var iar_w = Math.Max(page_size.Width - (ia.OriginWidth + ia.ExtentWidth), cen_to_dev);
			var iat_h = Math.Max(ia.OriginHeight, cen_to_dev);
			var iab_h = Math.Max(page_size.Height - (ia.OriginHeight + ia.ExtentHeight), cen_to_dev);
			// Only the left and right margins go on the control; the top margin is applied through
			// the canvas margin, and the bottom one only shortens uc_height.
			uc_margin = new Thickness(ial_w, 0, iar_w, 0);
			uc_width = page_size.Width - (uc_margin.Left + uc_margin.Right);
			var uc_height = page_size.Height - (iat_h + iab_h);

			var lda = new LinqDBAccess();
			// Single throws unless exactly one row with this id is not flagged as deleted; DoPrint
			// catches the exception.
			lda.cbfunc = ctx => ctx.GetTable<VPicturesInformation>().Where(t => t.Id == pic_id && t.DeletFlag == false).Single();
			info = lda.DoAccess() as VPicturesInformation;

			var fd = new FixedDocument();
			double split_top = 0;
			// -1 means not yet measured; the total content height is taken from the first control
			// built.
			double rest_height = -1;
			do
			{
				// A new control is built for each page because a visual can have only one parent;
				// every copy lays out identically.
				var pdw = MakePrintData();
				if (rest_height < 0) rest_height = pdw.GetActualHeight();

				// 印刷高さ取得
				double uc_print_height = pdw.GetNormalizedPrintHeight(split_top, uc_height);

				var c = new Canvas();
				c.Width = page_size.Width;
				c.Height = uc_print_height;
				c.Margin = new Thickness(0, iat_h, 0, 0);
				c.ClipToBounds = true;
				// Shifting the control up by split_top inside a clipped canvas prints only the
				// band from split_top to split_top + uc_print_height.
				Canvas.SetTop(pdw, -split_top);
				c.Children.Add(pdw);

				var fp = new FixedPage();
				fp.Width = page_size.Width;
				fp.Height = page_size.Height;
				fp.Children.Add(c);

				var pc = new PageContent();
				pc.Child = fp;

				fd.Pages.Add(pc);

				// Example: with 2000 of content and a uc_height of 1000, the first break may be
				// pulled back to 950, which leaves 1050 to print starting from 950; the loop ends
				// once nothing remains.
				rest_height -= uc_print_height;
				split_top += uc_print_height;
			}
			while (rest_height > 0);

			// 印刷プレビュー
			if (preview)
			{
				var pw = new PrintPreviewWindow();
				pw.viewer.Document = fd;
				pw.viewer.FitToMaxPagesAcross(1);
				// Closing the preview without its Print command cancels the whole job.
				if (pw.ShowDialog() != true) return;
			}

			// 印刷
			xpsdw.Write(fd, pt);
		}

		private PrintData MakePrintData()
		{
			var ret = new PrintData();
			// The fixed width makes the text wrap at the printable width, and the full page size
			// is offered so that the height grows to fit the content.
			ret.Width = uc_width;
			ret.Margin = uc_margin;
			ret.DataContext = info;
			ret.LoadImage(ownerfunc);
			if (this.print_marking) ret.LoadMarkingImage();

			ret.Measure(page_size);
			ret.Arrange(new Rect(page_size));
			ret.UpdateLayout();

			return ret;
		}
	}

	public partial class PrintData : UserControl
	{
		public PrintData()
		{
			InitializeComponent();
		}

		public void LoadImage(Func<Object, Object> ownerfunc)
		{
			var info = this.DataContext as VPicturesInformation;
			if (info == null) return;
			WriteableBitmap bmp = null;

			if (info.IsMovie)
			{
				var mp = new System.Windows.Media.MediaPlayer();
				mp.ScrubbingEnabled = true;
				mp.Open(new Uri(info.ImagePath, UriKind.Absolute));
				mp.Pause();
				// ownerfunc must return a TimeSpan; the frame at that position is printed, or the
				// first frame when ownerfunc is null.
				if (ownerfunc != null) mp.Position = (TimeSpan)ownerfunc(null);
				int count = 100;
				// Polls every 100 ms, up to about 10 s, until the video has loaded and reports its
				// size, then waits one more second so the frame has time to render.
				while (mp.DownloadProgress < 1 || mp.NaturalVideoWidth == 0 || mp.NaturalVideoHeight == 0)
				{
					Task.Delay(100).Wait();
					if (--count <= 0) { mp.Close(); throw new Exception("動画の読み込みに失敗しました。"); }
				}
				Task.Delay(1000).Wait();
				var size = new Size(mp.NaturalVideoWidth, mp.NaturalVideoHeight);
				var dv = new DrawingVisual();
				using (DrawingContext dc = dv.RenderOpen())
				{
					dc.DrawVideo(mp, new Rect(size));
				}
				// The frame is drawn at the video's native pixel size at 96 dpi, then
				// round-tripped through PNG into a frozen, decoded bitmap.
				var rtb = new RenderTargetBitmap((int)size.Width, (int)size.Height, 96, 96, PixelFormats.Pbgra32);
				rtb.Render(dv);
				mp.Close();
				var enc = new PngBitmapEncoder();
				enc.Frames.Add(BitmapFrame.Create(rtb));

				using (var ms = new MemoryStream())
				{
					enc.Save(ms);
					ms.Seek(0, SeekOrigin.Begin);
					BitmapDecoder dec = BitmapDecoder.Create(ms, BitmapCreateOptions.None, BitmapCacheOption.OnLoad);
					bmp = new WriteableBitmap(dec.Frames[0]);
					bmp.Freeze();
				}
			}
			else
			{
				using (var f = new FileStream(info.ImagePath, FileMode.Open, FileAccess.Read))
				{
					// OnLoad decodes the pixels immediately, so the file can be closed when the
					// using block ends.
					BitmapDecoder decoder = BitmapDecoder.Create(f, BitmapCreateOptions.None, BitmapCacheOption.OnLoad);
					bmp = new WriteableBitmap(decoder.Frames[0]);
					bmp.Freeze();
				}
			}

			RotateTransform rot = null;
			// EXIF orientation 3, 6 and 8 map to 180, 90 and 270 degree rotations; null and every
			// other value leave the bitmap as it is.
			switch (info.Orientation)
			{
				case 3:
					rot = new RotateTransform(180);
					break;
				case 6:
					rot = new RotateTransform(90);
					break;
				case 8:
					rot = new RotateTransform(270);
					break;
			}
			if (rot == null)
			{
				this.PrintDataImage.Source = bmp;
				this.PrintDataImage.UpdateLayout();
				return;
			}

			TransformedBitmap tmbmp = new TransformedBitmap();
			tmbmp.BeginInit();
			tmbmp.Source = bmp;
			tmbmp.Transform = rot;
			tmbmp.EndInit();
			this.PrintDataImage.Source = tmbmp;
			this.PrintDataImage.UpdateLayout();
		}

		public double GetActualHeight()
		{
			return this.PrintDataGrid.ActualHeight;
		}

		private struct tbinfo
		{
			public double Top;
			public double Height;
			public int LineCount;
		}

		private tbinfo GetTextBlockInfo(TextBlock tb)
		{
			var ret = new tbinfo();

			ret.Top = tb.TranslatePoint(new Point(0, 0), this.PrintDataGrid).Y;
			ret.Height = tb.ActualHeight;
			int lines;
			// Moving by int.MaxValue goes as far as possible, and lines receives the number of
			// line starts crossed, so the line count is that number plus one.
			tb.ContentStart.GetLineStartPosition(int.MaxValue, out lines);
			ret.LineCount = lines + 1;

			return ret;
		}

		/// <summary>
		/// Returns the height to print from top, which is at most height. For the comment or remark
		/// block that straddles the page bottom, it assumes equal line heights and picks the lowest
		/// line boundary that still fits. Example: Top 900, Height 200, 10 lines, bottom 1000:
		/// boundaries start at 1080 and step down by 20 until 1000, so it returns 1000 - top.
		/// </summary>
		public double GetNormalizedPrintHeight(double top, double height)
		{
			var ret = top + height;
			foreach (var tb in new TextBlock[] { this.TextBlockComment, this.TextBlockRemark })
			{
				var info = GetTextBlockInfo(tb);
				// Skips blocks that lie entirely below or entirely above the page bottom.
				if (info.Top >= ret || info.Top + info.Height <= ret)
				{
					continue;
				}
				for (int line = info.LineCount - 1; line > 0; line--)
				{
					var b = info.Top + (info.Height * line / info.LineCount);
					if (b <= ret) return b - top;
				}
			}
			return height;
		}

		/// <summary>
		/// Must run after LoadImage, since the overlay takes its size from the displayed bitmap,
		/// which is already rotated; videos get no overlay.
		/// </summary>
		public void LoadMarkingImage()
		{
			var info = this.DataContext as VPicturesInformation;
			if (info.IsMovie) return;

			var bmp = PrintDataImage.Source as BitmapSource;
			this.MarkingImage.Source = PictureMarkingClass.MakeMarkingImage(info.Id, new Size(bmp.PixelWidth, bmp.PixelHeight), info.Orientation ?? 0);
		}
	}

	public class ImageWidthToHeightConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			// Gives a 4:3 height, for example a width of 800 becomes 600.
			return (double)value * 3.0 / 4.0;
		}

		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			throw new NotSupportedException();
		}
	}

	public class AgeConverter : IMultiValueConverter
	{
		/// <summary>
		/// values[0] is the birth date and values[1] the reference date. parameter is a format
		/// string taking {0} years and {1} months. Example for months: birth month 5, day 20
		/// against month 3, day 10 gives -2, then -3 because the day is not reached yet, then +12,
		/// which is 9.
		/// </summary>
		public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			if (values[0] == null || values[1] == null) return null;

			var bornTime = (DateTime)values[0];
			var curTime = (DateTime)values[1];

			var year = curTime.Year - bornTime.Year;
			if (bornTime > curTime.AddYears(-year)) year--;
			var month = curTime.Month - bornTime.Month;
			if (curTime.Day < bornTime.Day) month--;
			if (month < 0) month += 12;

			string text = System.Convert.ToString(parameter);
			return String.Format(text, year, month);
		}

		public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
		{
			throw new NotSupportedException();
		}
	}

	public partial class PrintMessageBoxWindow : Window
	{
		public PrintMessageBoxWindowResult Result { get { return this._result; } }
		private PrintMessageBoxWindowResult _result = PrintMessageBoxWindowResult.CANCEL;

		public PrintMessageBoxWindow()
		{
			InitializeComponent();
		}

		private void button_Click(object sender, RoutedEventArgs e)
		{
			// Each button's x:Name must match an enum member exactly, or Enum.Parse throws.
			this._result = (PrintMessageBoxWindowResult)Enum.Parse(typeof(PrintMessageBoxWindowResult), (sender as Button).Name);
			this.Close();
		}
	}

	public enum PrintMessageBoxWindowResult { PRINT, PREVIEW, SETTING, CANCEL }

	// OKボタンでDialogResultがtrueになるように細工をした印刷プレビューウインドウ
	public partial class PrintPreviewWindow : Window
	{
		public PrintPreviewWindow()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Handling ApplicationCommands.Print here replaces the viewer's own printing, so
		/// ExecutePrint writes the document once, with the chosen ticket.
		/// </summary>
		private void CommandBinding_Print_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			this.DialogResult = true;
			this.Close();
		}
	}
}
