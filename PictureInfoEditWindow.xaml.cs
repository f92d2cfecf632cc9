/*
 * Shows a modal dialog that edits the category, parts name, comment and remark of one or more
 * picture records. The static DoEdit methods build the window and show it as a dialog. The window
 * preloads its fields only when it is given exactly one ID. When OK is pressed, the control values
 * go into a fresh record, which is written to every ID through a SimpleDBWriter while a WaitWindow
 * is shown. The culture picks the category column: ja-JP saves the category code, and any other
 * culture saves the English category name.
 */
using System;
using System.Collections.Generic;
using System.Data.Linq;
using System.Linq;
using System.Linq.Expressions;
using System.Windows;
using System.Windows.Controls;
using DORDARIO.DzIMAGE.DzImageViewer.I18n;
using DORDARIO.DzIMAGE.DzImageViewer.Models;
using DORDARIO.DzIMAGE.DzImageViewer.SimpleDBAccess;

namespace DORDARIO.DzIMAGE.DzImageViewer
{
	/// <summary>
	/// PictureInfoEditWindow.xaml の相互作用ロジック
	/// </summary>
	public partial class PictureInfoEditWindow : Window
	{
		/// <summary>
		/// Holds the IDs from the constructor, and updatefunc writes one UPDATE for each of them.
		/// </summary>
		private IEnumerable<int> m_items;

		public bool Update
		{
			get
			{
				return m_update;
			}
		}
		private bool m_update = false;

		/// <summary>
		/// Update処理の引数
		/// </summary>
		private class updateparams
		{
			public IEnumerable<int> items;
			public PicturesInformation info;
		}

		/// <summary>
		/// コンストラクタ
		/// </summary>
		/// <param name="items">編集対象画像ID</param>
		public PictureInfoEditWindow(IEnumerable<int> items = null)
		{
			InitializeComponent();

			///// 編集対象情報を保存
			this.m_items = items;
			// For zero IDs, several IDs or null, the fields start blank. Saving then overwrites
			// each record with what was typed, and any blank box becomes null. For example, {5}
			// loads record 5, but {5, 7} starts empty.
			var info = (this.m_items != null && this.m_items.Count() == 1) ? this.LoadPictureInfo(this.m_items.First()) : new PicturesInformation();

			///// 画面設定
			this.InitializeUI(info);
		}

		/// <summary>
		/// プリント情報読込
		/// </summary>
		/// <param name="id"></param>
		/// <returns></returns>
		private PicturesInformation LoadPictureInfo(int id)
		{
			var dba = new LinqDBAccess();
			dba.cbfunc = (LinqDBAccess.CustomDataContext ctx) =>
				{
					// Looks only at rows not flagged deleted, and Single expects exactly one
					// match.
					return ctx.GetTable<PicturesInformation>().Single(t =>
						t.Id == id
						&& t.DeletFlag == false
						);
				};
			return dba.DoAccess() as PicturesInformation;
		}

		/// <summary>
		/// 情報編集ダイアログを表示し、更新有無を返します
		/// </summary>
		/// <param name="item">編集対象画像ID</param>
		/// <returns></returns>
		static public bool DoEdit(int item)
		{
			return PictureInfoEditWindow.DoEdit(new int[] { item });
		}

		/// <summary>
		/// プリント情報編集ダイアログを表示し、更新有無を返します
		/// </summary>
		/// <param name="items">編集対象画像ID配列</param>
		/// <returns></returns>
		static public bool DoEdit(IEnumerable<int> items)
		{
			var dialog = new PictureInfoEditWindow(items);
			dialog.ShowDialog();

			return dialog.Update;
		}

		/// <summary>
		/// 「カテゴリ検索」ボタン押下時の処理
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void buttonCategorySearch_Click(object sender, RoutedEventArgs e)
		{
			// The button's own caption is passed to the search window. A null result means nothing
			// was chosen, so the current category stays as it is.
			var result = CategorySearchWindow.DoSearch(this.buttonCategorySearch.Content.ToString());
			if (result == null) return;

			// DoUpdate casts Tag to int? to get the code it saves, while Text carries the name it
			// saves outside ja-JP.
			this.textBlockCategoryName.Tag = result.Code;
			this.textBlockCategoryName.Text = result.Name;
		}

		/// <summary>
		/// 「カテゴリ解除」ボタン押下時の処理
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void buttonCategoryClear_Click(object sender, RoutedEventArgs e)
		{
			// Clearing both makes the next save write a null category code or a null English name.
			this.textBlockCategoryName.Tag = null;
			this.textBlockCategoryName.Text = null;
		}

		/// <summary>
		/// 画面設定
		/// </summary>
		/// <param name="info">プリント情報</param>
		private void InitializeUI(PicturesInformation info)
		{
			///// カテゴリ取得 (日本語表示以外の場合、小分類の英語名を使用する。)
			var dba = new LinqDBAccess();
			// In Japanese, the name is looked up in CategoryMasters by code, skipping deleted rows
			// and rows with ChangeClassification 1. Other cultures show the stored English name
			// directly.
			if (TextResources.Culture.Name == "ja-JP")
			{
				// A code that is not positive skips the lookup and leaves the category blank.
				if (info.CategoryCode > 0)
				{
					dba.cbfunc = (LinqDBAccess.CustomDataContext ctx) =>
						{
							return ctx.GetTable<CategoryMasters>().Single(t =>
								t.Code == info.CategoryCode
								&& t.ChangeClassification != 1
								&& t.DeletFlag == false
								).Name;
						};

					var result = dba.DoAccess() as string;
					if (result != null)
					{
						this.textBlockCategoryName.Tag = info.CategoryCode;
						this.textBlockCategoryName.Text = result;
					}
				}
			}
			else
			{
				// In this culture only the name is saved, so a Tag of 0 simply marks that a name
				// is present.
				if (info.CategoryNameEn != null)
					this.textBlockCategoryName.Tag = 0;

				this.textBlockCategoryName.Text = info.CategoryNameEn;
			}

			///// 部位名称
			this.textBoxParts.Text = info.PartsNameText;

			///// プリント本体コメント
			this.textBoxComment.Text = info.Comment;

			///// 備考
			this.textBoxRemark.Text = info.Remark;
		}

		/// <summary>
		/// 情報更新作業
		/// </summary>
		/// <returns>true の場合は正常終了。</returns>
		private bool DoUpdate()
		{
			///// update対象情報
			var info = new PicturesInformation()
			{
				CategoryCode = (int?)this.textBlockCategoryName.Tag,
				CategoryNameEn = ModelUtils.EmptyStringToNull(this.textBlockCategoryName.Text),
				PartsNameText = ModelUtils.EmptyStringToNull(this.textBoxParts.Text),
				Comment = ModelUtils.EmptyStringToNull(this.textBoxComment.Text),
				Remark = ModelUtils.EmptyStringToNull(this.textBoxRemark.Text),
			};

			///// update引数
			var p = new updateparams()
			{
				items = m_items,
				info = info,
			};

			///// 処理実行
			var waitParams = new WaitWindow.WaitParams();
			// WaitWindow hands obj back to func, which is why the cast to updateparams holds.
			waitParams.func = (o) => this.updatefunc((updateparams)o);
			waitParams.obj = p;
			waitParams.title = this.Title;
			var result = (bool)WaitWindow.DoWait(waitParams);
			if (!result)
			{
				// On failure the dialog stays open, so the user can retry or cancel.
				MessageBox.Show(TextResources.s013_c04_no0001, this.Title, MessageBoxButton.OK, MessageBoxImage.Error);
			}
			return result;
		}

		/// <summary>
		/// Update処理
		/// </summary>
		/// <param name="p">パラメータ</param>
		/// <returns></returns>
		private bool updatefunc(updateparams p)
		{
			var dba = new SimpleDBWriter();
			foreach (int item in p.items)
			{
				var c = dba.NewCommand();
				c.kind = SimpleDBWriter.CommandKind.UPDATE;
				c.tablename = "tbl_pictures_information";
				if (TextResources.Culture.Name == "ja-JP")
					c.fields.Add("col_category_code", p.info.CategoryCode);
				else
					c.fields.Add("col_category_name_en", p.info.CategoryNameEn);

				c.fields.Add("col_parts_name_text", p.info.PartsNameText);
				c.fields.Add("col_comment", p.info.Comment);
				c.fields.Add("col_remark", p.info.Remark);

				// Deleted records are excluded by the filter and are left unchanged.
				c.where.format = "id = @id AND col_delete_flag = 0";
				c.where.args.Add("@id", item);
				dba.CommandList.Add(c);
			}
			// All the queued commands go through one DoWrite call, and its result becomes the
			// success flag.
			return dba.DoWrite();
		}

		/// <summary>
		/// 「OK」ボタン押下時の処理
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void buttonOK_Click(object sender, RoutedEventArgs e)
		{
			// m_update is set only after a successful write, so Update stays false if saving
			// fails.
			if (!this.DoUpdate()) return;

			// 正常に更新できた場合は、この画面を閉じる
			this.m_update = true;

			this.Close();
		}


		/// <summary>
		/// 「キャンセル」ボタン押下時の処理
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void buttonCancel_Click(object sender, RoutedEventArgs e)
		{
			// Closing without a successful OK leaves Update false, so DoEdit reports that nothing
			// changed.
			this.Close();
		}
	}
}
