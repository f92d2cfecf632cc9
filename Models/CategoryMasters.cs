/*
 * Read-only LINQ to SQL mapping of the category master table. UpdateCheck.Never keeps each column
 * out of the concurrency check that LINQ to SQL builds for updates.
 */
using System.Data.Linq.Mapping;

namespace DORDARIO.DzIMAGE.DzImageViewer.Models
{
	/// <summary>
	/// 事例マスタ (tbl_category_masters)
	/// </summary>
	[Table(Name = "tbl_category_masters")]
	public class CategoryMasters
	{
		[Column(Name = "col_code", UpdateCheck = UpdateCheck.Never)]
		public int Code { get; set; }
		[Column(Name = "col_name", UpdateCheck = UpdateCheck.Never)]
		public string Name { get; set; }
		[Column(Name = "col_name_kana", UpdateCheck = UpdateCheck.Never)]
		public string NameKana { get; set; }
		[Column(Name = "col_change_classification", UpdateCheck = UpdateCheck.Never)]
		public int ChangeClassification { get; set; }
		[Column(Name = "col_delete_flag", UpdateCheck = UpdateCheck.Never)]
		public bool DeletFlag { get; set; }
	}
}
