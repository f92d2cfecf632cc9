/*
 * Makes all hidden, non-deleted patients and pictures visible by queuing one UPDATE per table in a
 * single writer. The result is DoWrite's success flag.
 */
using DORDARIO.DzIMAGE.DzImageViewer.SimpleDBAccess;

namespace DORDARIO.DzIMAGE.DzImageViewer.ImageUtils
{
	public static class RegistUtils
	{
		/// <summary>
		/// 削除されていない非表示の患者・画像をすべて表示にする
		/// </summary>
		public static bool MakePatientsAndPicturesVisible()
		{
			var writer = new SimpleDBWriter();
			foreach (var table in new string[] { "tbl_patients_information", "tbl_pictures_information" })
			{
				var c = writer.NewCommand();
				c.kind = SimpleDBWriter.CommandKind.UPDATE;
				c.tablename = table;
				c.fields.Add("col_is_visible", 1);
				c.where.format = "col_is_visible = 0 AND col_delete_flag = 0";
				writer.CommandList.Add(c);
			}
			return writer.DoWrite();
		}
	}
}
