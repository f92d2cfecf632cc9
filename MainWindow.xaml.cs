/*
 * Main list window. It loads non-deleted pictures newest first, hands the selected ids to the
 * child dialogs, and answers child-window requests through OwnerFunc. Rotation requests rewrite
 * the stored orientation codes; refresh and mark requests reload the list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using DORDARIO.DzIMAGE.DzImageViewer.I18n;
using DORDARIO.DzIMAGE.DzImageViewer.Models;

namespace DORDARIO.DzIMAGE.DzImageViewer
{
	/// <summary>
	/// MainWindow.xaml の相互作用ロジック
	/// </summary>
	public partial class MainWindow : Window
	{
		public MainWindow()
		{
			// columnCategory and listViewPictures exist only after InitializeComponent, so it runs
			// first.
			InitializeComponent();
			// 日本語表示以外は事例の英語名を表示
			if (TextResources.Culture.Name != "ja-JP") columnCategory.DisplayMemberBinding = new Binding("_CategoryNameEn");
			LoadList();
		}

		/// <summary>
		/// 画像一覧の読込（撮影日の新しい順）
		/// </summary>
		private void LoadList()
		{
			var lda = new LinqDBAccess();
			lda.cbfunc = ctx => ctx.GetTable<VPicturesInformation>().Where(t => !t.DeletFlag).OrderByDescending(t => t.CaptureDate).ToList();
			// DoAccess returns null on a database error, which leaves the list empty.
			listViewPictures.ItemsSource = lda.DoAccess() as List<VPicturesInformation>;
		}

		private List<int> SelectedIds()
		{
			return listViewPictures.SelectedItems.Cast<VPicturesInformation>().Select(o => o.Id).ToList();
		}

		private void buttonPicture_Click(object sender, RoutedEventArgs e)
		{
			// 選択画像から一覧の全画像を順に表示
			if (listViewPictures.SelectedIndex < 0) return;
			// The viewer receives every listed id in display order and starts at the selected
			// index.
			var ids = listViewPictures.Items.Cast<VPicturesInformation>().Select(o => o.Id).ToList();
			PictureWindow.DoPicture(ids, listViewPictures.SelectedIndex, this, OwnerFunc);
		}

		private void buttonEdit_Click(object sender, RoutedEventArgs e)
		{
			var ids = SelectedIds();
			if (ids.Count > 0 && PictureInfoEditWindow.DoEdit(ids)) LoadList();
		}

		private void buttonPrint_Click(object sender, RoutedEventArgs e)
		{
			var item = listViewPictures.SelectedItem as VPicturesInformation;
			if (item != null) PicturePrintWindow.DoPrint(item.Id, null);
		}

		private void buttonOutput_Click(object sender, RoutedEventArgs e)
		{
			var ids = SelectedIds();
			if (ids.Count > 0) PictureAndCsvOutputWindow.DoOutput(ids);
		}

		private void buttonBackup_Click(object sender, RoutedEventArgs e)
		{
			BackupWindow.DoBackup(OwnerFunc);
		}

		/// <summary>
		/// 子画面からの要求
		/// </summary>
		private object OwnerFunc(string command, object arg)
		{
			switch (command)
			{
				case "RotateImage":
					var ria = arg as PictureWindow.RotateImagesArgsClass;
					var ids = ria.pic_ids.ToList();
					var lda = new LinqDBAccess();
					lda.cbfunc = ctx =>
					{
						foreach (var pic in ctx.GetTable<PicturesInformation>().Where(t => ids.Contains(t.Id) && !t.DeletFlag).ToList())
							pic.Orientation = RotateOrientation(pic.Orientation, ria.degree);
						// Only non-deleted pictures in the request are changed, and all of them
						// are saved in one SubmitChanges.
						ctx.SubmitChanges();
						return new object();
					};
					lda.DoAccess();
					break;
				case "RefreshTabData":
				case "UpdateMark":
					LoadList();
					break;
				// "ClosePicturesWindow", "CloseAllTabs", "StopCameraAuto": この画面に対象なし
			}
			// Every command, handled or not, returns null.
			return null;
		}

		/// <summary>
		/// EXIF の向きを時計回りに degree 度回転（1:0°, 6:90°, 3:180°, 8:270°, 未設定・その他は 1）
		/// </summary>
		private static int RotateOrientation(int? orientation, int degree)
		{
			var codes = new int[] { 1, 6, 3, 8 };
			var i = Math.Max(0, Array.IndexOf(codes, orientation ?? 1));
			// Codes advance one step per 90 degrees and wrap in both directions. Orientation 6
			// turned 180 goes to step 1+2=3, code 8. Orientation 1 turned -90 gives -1%4 = -1,
			// plus 4 is 3, code 8. An unknown code counts as step 0, and 45 degrees truncates to
			// no turn.
			return codes[((i + degree / 90) % 4 + 4) % 4];
		}
	}
}
