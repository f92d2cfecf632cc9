/*
 * Edits and draws overlay markings for one picture at a time. Points are stored in unrotated image
 * pixels. The layer canvas carries a transform that rotates, scales and centers them over the
 * picture, so positions read with GetPosition(layer) come back in stored pixels. Each committed
 * change serializes items to JSON and pushes the previous JSON for undo, and IsModified compares
 * that JSON with the last loaded or saved one. LoadMarking must succeed before editing or saving,
 * and ReleaseResources resets everything.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using System.Windows.Threading;
using DORDARIO.DzIMAGE.DzImageViewer.SimpleDBAccess;

namespace DORDARIO.DzIMAGE.DzImageViewer.PictureMarking
{
	/// <summary>
	/// 画像に重ねて描くマーキング（文字・マーク・矢印・多角形）。
	/// 座標は回転前の画像のピクセル座標で持ち、JSON で tbl_picture_markings に保存する
	/// </summary>
	public class PictureMarkingClass
	{
		/// <summary>
		/// DataContractJsonSerializer writes enum values as numbers, so reordering these members
		/// changes the meaning of saved markings. NONE makes MouseLeftButtonDown discard the new
		/// marking.
		/// </summary>
		public enum Kind { NONE, TEXT, ARROW_SOLIDTRIANGLE, ARROW_OPENTRIANGLE, POLYLINE }

		[DataContract]
		private class MarkingData
		{
			[DataMember(Name = "kind")] public Kind kind;
			[DataMember(Name = "color")] public string color;
			/// <summary>
			/// FromJson drops entries with fewer than 2 values, or fewer than 4 for
			/// ARROW_OPENTRIANGLE.
			/// </summary>
			[DataMember(Name = "points")] public List<double> points;	// x0, y0, x1, y1, ...
			/// <summary>
			/// Only TEXT markings set this; null is omitted from the JSON.
			/// </summary>
			[DataMember(Name = "text", EmitDefaultValue = false)] public string text;
		}

		private static readonly DataContractJsonSerializer serializer = new DataContractJsonSerializer(typeof(List<MarkingData>));

		/// <summary>
		/// Receives event names such as "Selected" or "Moved". It is also asked for "GetCursorFn"
		/// and "GetTempEnableSaveFn", and a delegate is expected back.
		/// </summary>
		public Func<object, object> ownerfunc = null;
		/// <summary>
		/// Set to true by Shapes_MouseLeftButtonDown; nothing in this class resets it.
		/// </summary>
		public bool MouseLeftButtonDown_handled { get; set; }

		private readonly Canvas canvas;	// MarkingCanvas
		private readonly Canvas layer = new Canvas();	// 回転前ピクセル座標 → 表示座標の変換を持つ層
		private readonly Canvas shapes = new Canvas();	// マーキングの図形（選択可否を切り替える）
		/// <summary>
		/// List order is drawing order, and each index is stored in its element's Tag for hit
		/// testing.
		/// </summary>
		private List<MarkingData> items = new List<MarkingData>();
		/// <summary>
		/// Holds earlier JSON snapshots; each change that alters the JSON pushes one.
		/// </summary>
		private readonly Stack<string> undo = new Stack<string>();
		private string json = null;	// 現在のマーキング
		private string savedJson = null;	// ロード・保存したマーキング
		private int pic_id = -1;
		private int angle = 0;
		/// <summary>
		/// With a 90 or 270 degree angle, this swaps the displayed bitmap's width and height.
		/// </summary>
		private Size pix;	// 回転前の画像サイズ
		/// <summary>
		/// Index into items, or -1 when nothing is selected.
		/// </summary>
		private int selected = -1;
		private MarkingData creating = null;	// 作成中のマーキング
		private TextBox textbox = null;
		private int drag = 0;	// 0:なし 1:移動 2:矢印の作成
		private Point dragStart;
		/// <summary>
		/// Copy of the selected points at drag start, so each move is offset from the original
		/// rather than accumulated.
		/// </summary>
		private List<double> dragOrig;

		private double u { get { return Unit(pix); } }

		public PictureMarkingClass(Canvas canvas)
		{
			this.canvas = canvas;
			layer.Children.Add(shapes);
			canvas.Children.Add(layer);
			canvas.SizeChanged += (s, e) => UpdateTransform();
			// Releasing capture raises LostMouseCapture, which runs EndDrag, so a mouse-up is what
			// finishes a move or an open arrow.
			canvas.MouseLeftButtonUp += (s, e) => canvas.ReleaseMouseCapture();
			canvas.LostMouseCapture += (s, e) => EndDrag();
			(canvas.Parent as UIElement).MouseMove += OnMouseMove;
			shapes.MouseLeftButtonDown += Shapes_MouseLeftButtonDown;
		}

		public bool IsVisible
		{
			get { return canvas.Visibility == Visibility.Visible; }
			// Hidden rather than Collapsed keeps the canvas's layout size, which UpdateTransform
			// reads.
			set { canvas.Visibility = value ? Visibility.Visible : Visibility.Hidden; }
		}
		public bool IsHitTestVisible { get { return canvas.IsHitTestVisible; } }
		public bool IsSelected { get { return selected >= 0; } }
		public bool IsUndoable { get { return undo.Count > 0; } }
		public bool IsModified { get { return json != savedJson; } }

		public void SetMarkingHitTestVisible(bool visible)
		{
			shapes.IsHitTestVisible = visible;
		}

		// ---------------------------------------------------------
		// ロード・保存
		// ---------------------------------------------------------
		public bool LoadMarking(int pic_id, int orientation)
		{
			// Clearing first means a failed load leaves pic_id at -1, and SaveToDb then refuses.
			ReleaseResources();
			var src = ((canvas.Parent as Panel)?.Children.OfType<Image>().FirstOrDefault())?.Source as BitmapSource;
			if (src == null) return false;	// 動画など
			var list = Read(pic_id);
			if (list == null) return false;
			this.pic_id = pic_id;
			angle = Angle(orientation);
			// Example: with a 3000x4000 displayed bitmap and orientation 6 (90 degrees), pix is
			// 4000x3000.
			pix = (angle % 180 == 0) ? new Size(src.PixelWidth, src.PixelHeight) : new Size(src.PixelHeight, src.PixelWidth);
			items = list;
			// Both JSON values start equal and the undo stack is empty, so a fresh load is not
			// modified and cannot be undone.
			json = savedJson = ToJson(items);
			shapes.Cursor = (ownerfunc?.Invoke("GetCursorFn") as Func<string, Cursor>)?.Invoke("tool_move_cur");
			UpdateTransform();
			Rebuild();
			return true;
		}

		public object GetMarkingObjects()
		{
			return json;
		}

		/// <summary>
		/// 旧レコードを削除扱いにし、新レコードを追加する（ワーカースレッドから呼ばれる）
		/// </summary>
		public bool SaveToDb(object markingobjects)
		{
			// A caller can pass a snapshot taken earlier from GetMarkingObjects; otherwise the
			// current JSON is used. pic_id is copied so one value is used for both commands.
			var j = (markingobjects as string) ?? json;
			var id = pic_id;
			if ((j == null) || (id < 0)) return false;
			var w = new SimpleDBWriter();
			var c = w.NewCommand();
			c.kind = SimpleDBWriter.CommandKind.UPDATE;
			c.tablename = "tbl_picture_markings";
			c.fields.Add("col_delete_flag", 1);
			c.where.format = "col_picture_id = @pic_id AND col_delete_flag = 0";
			c.where.args.Add("@pic_id", id);
			w.CommandList.Add(c);
			c = w.NewCommand();
			c.kind = SimpleDBWriter.CommandKind.INSERT;
			c.tablename = "tbl_picture_markings";
			c.fields.Add("col_picture_id", id);
			c.fields.Add("col_object_json", j);
			w.CommandList.Add(c);
			if (!w.DoWrite()) return false;
			// savedJson changes only after a successful write, so IsModified stays true on
			// failure.
			savedJson = j;
			return true;
		}

		public void ReleaseResources()
		{
			// drag is reset before capture is released, so the resulting EndDrag neither commits a
			// move nor finishes an arrow.
			drag = 0;
			canvas.ReleaseMouseCapture();
			creating = null;
			RemoveTextBox();
			items = new List<MarkingData>();
			undo.Clear();
			json = savedJson = null;
			pic_id = -1;
			selected = -1;
			shapes.Children.Clear();
		}

		/// <summary>
		/// 印刷用：size（回転後のピクセルサイズ）の透明画像にマーキングを描く。マーキングがなければ null
		/// </summary>
		public static ImageSource MakeMarkingImage(int pic_id, Size size, int orientation)
		{
			// Returns null both when there are no markings and when reading fails.
			var list = Read(pic_id);
			if ((list == null) || (list.Count == 0)) return null;
			var a = Angle(orientation);
			// size is the rotated size, so p is the unrotated one. For example, 4000x3000 with
			// orientation 6 gives 3000x4000.
			var p = (a % 180 == 0) ? size : new Size(size.Height, size.Width);
			// No scaling is applied here, so one unit equals one output pixel when rendered at 96
			// dpi.
			var layer = new Canvas() { RenderTransform = new MatrixTransform(OrientMatrix(p, a)) };
			foreach (var m in list) AddElement(layer, m, p, a, -1, false, false);
			var root = new Canvas();
			root.Children.Add(layer);
			root.Measure(size);
			root.Arrange(new Rect(size));
			var rtb = new RenderTargetBitmap((int)size.Width, (int)size.Height, 96, 96, PixelFormats.Pbgra32);
			rtb.Render(root);
			// Frozen, so the image can be used from threads other than the one that drew it.
			rtb.Freeze();
			return rtb;
		}

		// ---------------------------------------------------------
		// 編集
		// ---------------------------------------------------------
		public void MouseLeftButtonDown(MouseButtonEventArgs e, Kind kind, string colorcode)
		{
			// p is in unrotated pixels because layer carries the display transform.
			var p = e.GetPosition(layer);
			if ((creating?.kind == Kind.POLYLINE) && (kind == Kind.POLYLINE) && (drag == 0))
			{
				// 多角形の頂点追加、ダブルクリックで終了
				if (e.ClickCount >= 2) EndPending();
				else
				{
					// The last point is the vertex that follows the mouse. The click pins it and a
					// new follower is appended. Example: click A, then B, then double-click C
					// gives A,B,C plus a follower, and the second click of the double-click
					// removes the follower, leaving A,B,C.
					SetLast(creating.points, p);
					AddPoint(creating.points, p);
					Rebuild();
				}
				return;
			}
			// A pending marking that gets added consumes this click. If it was dropped, creation
			// of the new kind continues.
			if (EndPending()) return;	// 入力中の文字を確定した

			selected = -1;
			// Without a color code, new markings are opaque yellow.
			creating = new MarkingData() { kind = kind, color = colorcode ?? "#FFFFFF00", points = new List<double>() };
			AddPoint(creating.points, p);
			switch (kind)
			{
				case Kind.ARROW_SOLIDTRIANGLE:
					// A solid arrow needs only the click point, so it is finished at once.
					EndCreate(true);
					break;
				case Kind.ARROW_OPENTRIANGLE:
					AddPoint(creating.points, p);	// 矢の先（ドラッグで移動）
					// If capture fails, the arrow is dropped and the next Rebuild draws nothing
					// for it.
					if (canvas.CaptureMouse()) drag = 2;
					else creating = null;
					Rebuild();
					break;
				case Kind.POLYLINE:
					AddPoint(creating.points, p);	// マウスに追従する頂点
					Rebuild();
					break;
				case Kind.TEXT:
					StartText(p);
					break;
				default:
					creating = null;
					break;
			}
		}

		public void UnselectAllMarkings()
		{
			EndPending();
			if (selected < 0) return;
			selected = -1;
			Rebuild();
			ownerfunc?.Invoke("Unselected");
		}

		public void RemoveMarking()
		{
			if (selected < 0) return;
			items.RemoveAt(selected);
			selected = -1;
			Commit();
			ownerfunc?.Invoke("Removed");
		}

		public void UpdateMarkingColor(string colorcode)
		{
			if (colorcode == null) return;
			if (creating != null)
			{
				// A change to a marking being created is not committed until creation ends.
				creating.color = colorcode;
				Rebuild();
			}
			if (selected < 0) return;
			items[selected].color = colorcode;
			Commit();
			ownerfunc?.Invoke("Changed");
		}

		public void UndoMarking()
		{
			// A pending marking is finalized first, so when it gets added, the pop below removes
			// it again instead of undoing an older change.
			EndPending();
			if (undo.Count == 0) return;
			json = undo.Pop();
			items = FromJson(json);
			selected = -1;
			Rebuild();
			ownerfunc?.Invoke("Undone");
		}

		private void Shapes_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			// 既存のマーキングを選択し、ドラッグで移動
			if (!((e.Source as FrameworkElement)?.Tag is int i) || (i < 0) || (drag != 0)) return;
			// Preview elements have Tag -1 and selection frames are not hit-testable, so only
			// committed markings get here.
			MouseLeftButtonDown_handled = true;
			selected = i;
			dragStart = e.GetPosition(layer);
			dragOrig = new List<double>(items[i].points);
			// If capture fails, the marking is selected but cannot be moved.
			if (canvas.CaptureMouse()) drag = 1;
			Rebuild();
			ownerfunc?.Invoke("Selected");
		}

		private void OnMouseMove(object sender, MouseEventArgs e)
		{
			// A polyline being created follows the mouse without capture; every other case needs a
			// drag in progress.
			if ((drag == 0) && (creating?.kind != Kind.POLYLINE)) return;
			var p = e.GetPosition(layer);
			if (drag == 1)
			{
				var d = p - dragStart;
				var pts = items[selected].points;
				// Example: original x 100.0 dragged by 12.34 gives 112.3; all points are kept to
				// one decimal.
				for (int i = 0; i < pts.Count; i++) pts[i] = Math.Round(dragOrig[i] + ((i % 2 == 0) ? d.X : d.Y), 1);
			}
			else SetLast(creating.points, p);
			Rebuild();
		}

		private void EndDrag()
		{
			var d = drag;
			drag = 0;
			if (d == 1)
			{
				// A click without movement leaves the JSON unchanged, so Commit pushes no undo
				// entry.
				Commit();	// 移動は1回の元に戻す単位
				ownerfunc?.Invoke("Moved");
			}
			else if ((d == 2) && (creating != null))
			{
				var l = creating.points;
				// An open arrow is kept only if it is at least 2 units long. For example, an image
				// 5000 pixels wide gives u = 20, so the arrow needs 40 pixels.
				EndCreate((new Point(l[0], l[1]) - new Point(l[2], l[3])).Length >= u * 2);
			}
		}

		private void StartText(Point p)
		{
			// Sizes scale with the image. With u = 16, the font is 96 pixels. The -angle rotation
			// keeps the text upright on screen.
			var tb = textbox = new TextBox()
			{
				FontSize = u * 6,
				MinWidth = u * 12,
				Foreground = MakeBrush(creating.color),
				Background = Brushes.Transparent,
				RenderTransform = new RotateTransform(-angle),
			};
			tb.BorderBrush = tb.Foreground;
			Canvas.SetLeft(tb, p.X);
			Canvas.SetTop(tb, p.Y);
			tb.KeyDown += (s, e) => { if (e.Key == Key.Enter) EndPending(); };
			// Tells the owner whether there is any text to save yet.
			tb.TextChanged += (s, e) => (ownerfunc?.Invoke("GetTempEnableSaveFn") as Action<bool>)?.Invoke(tb.Text.Length > 0);
			layer.Children.Add(tb);
			// 同じクリックでウィンドウがフォーカスを外すので、その後でフォーカスを移す
			tb.Dispatcher.BeginInvoke(DispatcherPriority.Input, new Action(() =>
			{
				// The textbox may have been removed before this queued action runs. The focus-loss
				// handler is attached only after focusing, so the initial loss of focus does not
				// end input.
				if (textbox != tb) return;
				tb.Focus();
				tb.LostKeyboardFocus += (s, e) => { if (textbox == tb) EndPending(); };
			}));
		}

		private void RemoveTextBox()
		{
			if (textbox == null) return;
			var tb = textbox;
			textbox = null;
			layer.Children.Remove(tb);
		}

		/// <summary>
		/// 作成中のマーキングを確定する。追加したら true
		/// </summary>
		private bool EndPending()
		{
			// Nothing is finalized while a drag holds capture.
			if ((creating == null) || (drag != 0)) return false;
			// Removes the vertex that follows the mouse; 4 values (2 points) are then needed.
			if (creating.kind == Kind.POLYLINE) creating.points.RemoveRange(creating.points.Count - 2, 2);
			return EndCreate(creating.points.Count >= 4);
		}

		private bool EndCreate(bool ok)
		{
			var m = creating;
			creating = null;
			if (textbox != null)
			{
				m.text = textbox.Text;
				// For text, the point-count result is replaced by a non-blank check.
				ok = (m.text.Trim().Length > 0);
				RemoveTextBox();
			}
			if (ok) items.Add(m);
			// Commit runs even when the marking is dropped. The JSON is then unchanged, so no undo
			// entry is pushed, and Rebuild removes the preview.
			Commit();
			if (ok) ownerfunc?.Invoke("EndCreateNew");
			return ok;
		}

		private void Commit()
		{
			var j = ToJson(items);
			if (j != json)
			{
				// Pushes the previous JSON, which is null if nothing has been loaded.
				undo.Push(json);
				json = j;
			}
			Rebuild();
		}

		// ---------------------------------------------------------
		// 描画
		// ---------------------------------------------------------
		private void Rebuild()
		{
			// Every change rebuilds all elements. Committed markings carry their index, and the
			// preview carries -1.
			shapes.Children.Clear();
			for (int i = 0; i < items.Count; i++) AddElement(shapes, items[i], pix, angle, i, i == selected, false);
			// Text being typed is shown by the textbox, not by a preview.
			if ((creating != null) && (creating.kind != Kind.TEXT)) AddElement(shapes, creating, pix, angle, -1, false, true);
		}

		/// <summary>
		/// 回転前ピクセル座標 → 回転 → _PictureImage が Uniform で描く位置
		/// </summary>
		private void UpdateTransform()
		{
			// The map runs from unrotated pixels to rotated pixels (OrientMatrix), then to DIPs,
			// then is centered like a Uniform stretch. Example: a 4000x3000 bitmap at 96 dpi in an
			// 800x600 canvas gives k 0.2, a scale of 0.2 and no offset.
			var src = ((canvas.Parent as Panel)?.Children.OfType<Image>().FirstOrDefault())?.Source as BitmapSource;
			if ((src == null) || (pic_id < 0)) return;
			var m = OrientMatrix(pix, angle);
			var k = Math.Min(canvas.ActualWidth / src.Width, canvas.ActualHeight / src.Height);
			var w = src.Width * k;
			var h = src.Height * k;
			m.Scale(w / src.PixelWidth, h / src.PixelHeight);
			m.Translate((canvas.ActualWidth - w) / 2, (canvas.ActualHeight - h) / 2);
			layer.RenderTransform = new MatrixTransform(m);
		}

		private static void AddElement(Panel panel, MarkingData m, Size pix, int angle, int index, bool isselected, bool preview)
		{
			var u = Unit(pix);
			var brush = MakeBrush(m.color);
			// FromJson and the creation paths give at least one point, so pts[0] exists.
			var pts = Enumerable.Range(0, m.points.Count / 2).Select(i => new Point(m.points[2 * i], m.points[2 * i + 1])).ToArray();
			var p0 = pts[0];
			var t = Matrix.Identity;	// 文字とマークは画像の回転を打ち消して正立させる
			FrameworkElement el;
			Rect bounds;
			if (m.kind == Kind.TEXT)
			{
				var tb = new TextBlock() { Text = m.text, FontSize = u * 6, Foreground = brush, Background = Brushes.Transparent };
				panel.Children.Add(tb);
				tb.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
				bounds = new Rect(tb.DesiredSize);
				t.Rotate(-angle);
				// Text is rotated about its top-left corner at p0.
				t.Translate(p0.X, p0.Y);
				el = tb;
			}
			else
			{
				var g = new PathGeometry();
				var path = new Path() { Data = g, Stroke = brush, StrokeThickness = u };
				switch (m.kind)
				{
					case Kind.ARROW_SOLIDTRIANGLE:
						// クリック位置を指す下向きの三角形
						g.Figures.Add(Figure(true, p0, new Point(p0.X - u * 4, p0.Y - u * 8), new Point(p0.X + u * 4, p0.Y - u * 8)));
						// The triangle is 8 units tall and 8 units wide, with its tip at p0.
						// Rotating it about p0 by -angle keeps it pointing down on screen for
						// every orientation.
						path.Fill = brush;
						t.RotateAt(-angle, p0.X, p0.Y);
						break;
					case Kind.ARROW_OPENTRIANGLE:
						// p0 が矢の根元、pts[1] が矢の先
						var v = p0 - pts[1];
						// v points from the tip back toward the base, scaled to 6 units; if base
						// and tip coincide, it stays zero. Turning it by +25 and -25 degrees gives
						// the two barb corners, and the shaft ends midway between them.
						if (v.Length > 0) v *= u * 6 / v.Length;
						var r = Matrix.Identity;
						r.Rotate(25);
						var w1 = pts[1] + r.Transform(v);
						r.Rotate(-50);
						var w2 = pts[1] + r.Transform(v);
						g.Figures.Add(Figure(false, p0, w1 + (w2 - w1) / 2));
						g.Figures.Add(Figure(true, pts[1], w1, w2));
						break;
					default:
						g.Figures.Add(Figure(!preview, pts));
						// Committed polylines are closed; the preview is left open.
						if (!preview) path.Fill = Brushes.Transparent;	// 内側のクリックでも選択できる
						break;
				}
				bounds = g.Bounds;
				// The selection frame is the shape's bounds grown by one unit on each side. Two
				// outlines are drawn, white solid and then black dashed over it, both with the
				// same transform as the shape.
				bounds.Inflate(u, u);
				el = path;
				panel.Children.Add(el);
			}
			el.RenderTransform = new MatrixTransform(t);
			el.Tag = index;
			if (!isselected) return;
			// 選択中は破線の枠
			foreach (var dash in new[] { false, true })
				panel.Children.Add(new Path()
				{
					Data = new RectangleGeometry(bounds),
					Stroke = dash ? Brushes.Black : Brushes.White,
					StrokeThickness = u / 2,
					StrokeDashArray = dash ? new DoubleCollection() { 4, 4 } : null,
					RenderTransform = new MatrixTransform(t),
					IsHitTestVisible = false,
				});
		}

		private static PathFigure Figure(bool closed, params Point[] pts)
		{
			// pts must hold at least one point; the first is the start and the rest are joined by
			// line segments.
			return new PathFigure(pts[0], new PathSegment[] { new PolyLineSegment(pts.Skip(1), true) }, closed);
		}

		private static Brush MakeBrush(string colorcode)
		{
			try
			{
				return new SolidColorBrush((Color)ColorConverter.ConvertFromString(colorcode));
			}
			catch
			{
				// Color codes that cannot be parsed draw in yellow.
				return Brushes.Yellow;
			}
		}

		/// <summary>
		/// 線幅・文字・マークの大きさの単位（画像の大きさに比例）
		/// </summary>
		private static double Unit(Size pix)
		{
			// Example: a 5000x3750 image gives u = 20, so lines are 20 pixels wide and text is 120
			// pixels.
			return Math.Max(pix.Width, pix.Height) / 250;
		}

		/// <summary>
		/// col_orientation → 画像の時計回りの回転角（PictureWindow.LoadPicture と同じ）
		/// </summary>
		private static int Angle(int orientation)
		{
			// Codes other than 3, 6 and 8, including 1, mean no rotation.
			switch (orientation)
			{
				case 3: return 180;
				case 6: return 90;
				case 8: return 270;
				default: return 0;
			}
		}

		/// <summary>
		/// 回転前ピクセル座標 → 回転後ピクセル座標
		/// </summary>
		private static Matrix OrientMatrix(Size pix, int angle)
		{
			// Rotates about the origin, then shifts the rotated bounds back to start at 0.
			// Example: 3000x4000 at 90 degrees maps (x, y) to (4000 - y, x), inside a 4000x3000
			// area.
			var m = Matrix.Identity;
			m.Rotate(angle);
			var b = Rect.Transform(new Rect(pix), m);
			m.Translate(-b.X, -b.Y);
			return m;
		}

		private static void AddPoint(List<double> l, Point p)
		{
			l.Add(0);
			l.Add(0);
			SetLast(l, p);
		}

		private static void SetLast(List<double> l, Point p)
		{
			// Coordinates are rounded to 0.1 pixel, which keeps the JSON short and stable.
			l[l.Count - 2] = Math.Round(p.X, 1);
			l[l.Count - 1] = Math.Round(p.Y, 1);
		}

		// ---------------------------------------------------------
		// DB・JSON
		// ---------------------------------------------------------
		/// <summary>
		/// 画像の有効なマーキングを読む。読めなければ null
		/// </summary>
		private static List<MarkingData> Read(int pic_id)
		{
			// A database failure gives null, and no saved row gives an empty list, so callers can
			// tell the two apart.
			var lda = new Models.LinqDBAccess();
			lda.cbfunc = ctx => ctx.GetTable<Models.PictureMarkings>()
				.Where(t => t.PictureId == pic_id && !t.DeletFlag)
				.OrderByDescending(t => t.Id).Select(t => t.ObjectJson).ToList();
			var rows = lda.DoAccess() as List<string>;
			if (rows == null) return null;
			try
			{
				// Only the newest non-deleted row is used; SaveToDb flags older rows as deleted.
				return (rows.Count == 0) ? new List<MarkingData>() : FromJson(rows[0]);
			}
			catch (Exception e)
			{
				DebugLogClass.DebugLog.WriteLines(new string[] { "[マーキング]", e.Message });
				return null;
			}
		}

		private static string ToJson(List<MarkingData> list)
		{
			using (var ms = new System.IO.MemoryStream())
			{
				serializer.WriteObject(ms, list);
				return Encoding.UTF8.GetString(ms.ToArray());
			}
		}

		private static List<MarkingData> FromJson(string s)
		{
			using (var ms = new System.IO.MemoryStream(Encoding.UTF8.GetBytes(s)))
			{
				var list = (serializer.ReadObject(ms) as List<MarkingData>) ?? new List<MarkingData>();
				// Null entries and entries without enough points are dropped, so AddElement can
				// always read pts[0], and pts[1] for open arrows.
				list.RemoveAll(m => (m?.points == null) || (m.points.Count < ((m.kind == Kind.ARROW_OPENTRIANGLE) ? 4 : 2)));
				return list;
			}
		}
	}
}
