/*
 * Saved marking sets, one JSON document per row. Rows are flagged as deleted rather than removed,
 * and PictureMarkingClass reads the non-deleted row with the highest Id.
 */
using System.Data.Linq.Mapping;

namespace DORDARIO.DzIMAGE.DzImageViewer.Models
{
	/// <summary>
	/// 画像のマーキング (tbl_picture_markings)
	/// </summary>
	[Table(Name = "tbl_picture_markings")]
	public class PictureMarkings
	{
		[Column(Name = "id", IsPrimaryKey = true, UpdateCheck = UpdateCheck.Never)]
		public int Id { get; set; }
		[Column(Name = "col_picture_id", UpdateCheck = UpdateCheck.Never)]
		public int PictureId { get; set; }
		[Column(Name = "col_object_json", UpdateCheck = UpdateCheck.Never)]
		public string ObjectJson { get; set; }
		[Column(Name = "col_delete_flag", UpdateCheck = UpdateCheck.Never)]
		public bool DeletFlag { get; set; }
	}
}
