/*
 * Writable mapping of the picture table. Id is the primary key, which LINQ to SQL needs to update
 * rows, as MainWindow does for Orientation.
 */
using System.Data.Linq.Mapping;

namespace DORDARIO.DzIMAGE.DzImageViewer.Models
{
	/// <summary>
	/// 画像情報テーブル (tbl_pictures_information)
	/// </summary>
	[Table(Name = "tbl_pictures_information")]
	public class PicturesInformation
	{
		[Column(Name = "id", IsPrimaryKey = true, UpdateCheck = UpdateCheck.Never)]
		public int Id { get; set; }
		[Column(Name = "col_delete_flag", UpdateCheck = UpdateCheck.Never)]
		public bool DeletFlag { get; set; }
		[Column(Name = "col_is_visible", UpdateCheck = UpdateCheck.Never)]
		public bool IsVisible { get; set; }
		[Column(Name = "col_orientation", UpdateCheck = UpdateCheck.Never)]
		public int? Orientation { get; set; }
		[Column(Name = "col_category_code", UpdateCheck = UpdateCheck.Never)]
		public int? CategoryCode { get; set; }
		[Column(Name = "col_category_name_en", UpdateCheck = UpdateCheck.Never)]
		public string CategoryNameEn { get; set; }
		[Column(Name = "col_parts_name_text", UpdateCheck = UpdateCheck.Never)]
		public string PartsNameText { get; set; }
		[Column(Name = "col_comment", UpdateCheck = UpdateCheck.Never)]
		public string Comment { get; set; }
		[Column(Name = "col_remark", UpdateCheck = UpdateCheck.Never)]
		public string Remark { get; set; }
		[Column(Name = "col_is_marked", UpdateCheck = UpdateCheck.Never)]
		public bool IsMarked { get; set; }
	}
}
