/*
 * Read-side mapping of the picture view, which joins picture, category and patient columns for the
 * main list. No column is marked as the primary key, and orientation changes are written through
 * PicturesInformation instead.
 */
using System;
using System.Data.Linq.Mapping;

namespace DORDARIO.DzIMAGE.DzImageViewer.Models
{
	/// <summary>
	/// 画像情報ビュー (v_pictures_information)
	/// </summary>
	[Table(Name = "v_pictures_information")]
	public class VPicturesInformation
	{
		[Column(Name = "id", UpdateCheck = UpdateCheck.Never)]
		public int Id { get; set; }
		[Column(Name = "col_delete_flag", UpdateCheck = UpdateCheck.Never)]
		public bool DeletFlag { get; set; }
		[Column(Name = "col_doctor_code", UpdateCheck = UpdateCheck.Never)]
		public string DoctorCode { get; set; }
		[Column(Name = "col_patient_code", UpdateCheck = UpdateCheck.Never)]
		public string PatientCode { get; set; }
		[Column(Name = "col_capture_date", UpdateCheck = UpdateCheck.Never)]
		public DateTime? CaptureDate { get; set; }
		[Column(Name = "col_orientation", UpdateCheck = UpdateCheck.Never)]
		public int? Orientation { get; set; }
		/// <summary>
		/// The pixel length stored as a fraction. ExifUtils.NormalizePixelLength fills PixelLength
		/// from it when the denominator is non-zero.
		/// </summary>
		[Column(Name = "col_pixel_length_numerator", UpdateCheck = UpdateCheck.Never)]
		public int? PixelLengthNumerator { get; set; }
		[Column(Name = "col_pixel_length_demoninator", UpdateCheck = UpdateCheck.Never)]
		public int? PixelLengthDemoninator { get; set; }
		[Column(Name = "col_pixel_length", UpdateCheck = UpdateCheck.Never)]
		public double? PixelLength { get; set; }
		[Column(Name = "col_category_code", UpdateCheck = UpdateCheck.Never)]
		public int? CategoryCode { get; set; }
		/// <summary>
		/// MainWindow binds the category column to this exact property name for non-Japanese
		/// cultures, so renaming it breaks that binding silently.
		/// </summary>
		[Column(Name = "col_category_name_en", UpdateCheck = UpdateCheck.Never)]
		public string _CategoryNameEn { get; set; }
		[Column(Name = "col_category_name", UpdateCheck = UpdateCheck.Never)]
		public string CategoryName { get; set; }
		[Column(Name = "col_parts_name_text", UpdateCheck = UpdateCheck.Never)]
		public string PartsNameText { get; set; }
		[Column(Name = "col_comment", UpdateCheck = UpdateCheck.Never)]
		public string Comment { get; set; }
		[Column(Name = "col_remark", UpdateCheck = UpdateCheck.Never)]
		public string Remark { get; set; }
		/// <summary>
		/// File name under the configured image folder. ImagePath combines the two on every read,
		/// and a rooted name is returned as it stands.
		/// </summary>
		[Column(Name = "col_file_physical_name", UpdateCheck = UpdateCheck.Never)]
		public string FilePhysicalName { get; set; }
		[Column(Name = "col_is_movie", UpdateCheck = UpdateCheck.Never)]
		public bool IsMovie { get; set; }
		[Column(Name = "col_is_marked", UpdateCheck = UpdateCheck.Never)]
		public bool IsMarked { get; set; }
		[Column(Name = "col_full_name", UpdateCheck = UpdateCheck.Never)]
		public string FullName { get; set; }
		[Column(Name = "col_birth_date", UpdateCheck = UpdateCheck.Never)]
		public DateTime? BirthDate { get; set; }
		[Column(Name = "col_gender", UpdateCheck = UpdateCheck.Never)]
		public string Gender { get; set; }
		[Column(Name = "col_patient_remark", UpdateCheck = UpdateCheck.Never)]
		public string PatientRemark { get; set; }
		[Column(Name = "col_age", UpdateCheck = UpdateCheck.Never)]
		public int? Age { get; set; }

		/// <summary>
		/// 画像ファイルのフルパス
		/// </summary>
		public string ImagePath { get { return System.IO.Path.Combine(AppSettings.Default.ImageFileDir, FilePhysicalName); } }
	}
}
