/*
 * Modal category picker. DoSearch fills the list, blocks in ShowDialog, and returns the field that
 * OK sets. Closing the dialog any other way returns null. Pressing OK with nothing selected leaves
 * the dialog open, and a search replaces the list with a filtered one.
 */
using System.Windows;

namespace DORDARIO.DzIMAGE.DzImageViewer
{
	/// <summary>
	/// CategorySearchWindow.xaml の相互作用ロジック
	/// </summary>
	public partial class CategorySearchWindow : Window
	{
		private PictureWindow.CategorySearchResult result = null;

		public CategorySearchWindow()
		{
			InitializeComponent();
		}

		/// <summary>
		/// 事例検索ダイアログを表示し、選択された事例を返します（キャンセル時は null）
		/// </summary>
		public static PictureWindow.CategorySearchResult DoSearch(string title)
		{
			var w = new CategorySearchWindow();
			w.Title = title;
			w.listBoxResult.ItemsSource = PictureWindow.GetCategoryList();
			w.ShowDialog();
			return w.result;
		}

		private void buttonSearch_Click(object sender, RoutedEventArgs e)
		{
			listBoxResult.ItemsSource = PictureWindow.GetCategoryList(textBoxSearch.Text);
		}

		private void buttonOK_Click(object sender, RoutedEventArgs e)
		{
			result = listBoxResult.SelectedItem as PictureWindow.CategorySearchResult;
			if (result != null) Close();
		}
	}
}
