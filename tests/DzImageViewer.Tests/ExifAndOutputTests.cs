/*
 * Builds small JPEG files in memory whose TIFF/Exif block holds entries marked private, kept or
 * replaced by zero bytes, then checks ExifUtils and the picture and CSV export. The export tests
 * seed patients, a category and pictures, write the JPEGs into the image folder and run the
 * non-public output_func of PictureAndCsvOutputWindow through reflection. Because the zeroed
 * variant keeps every length and offset, a correct scrub must give exactly Jpeg(be, false), byte
 * for byte.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using DORDARIO.DzIMAGE.DzImageViewer;
using DORDARIO.DzIMAGE.DzImageViewer.ImageUtils;
using DORDARIO.DzIMAGE.DzImageViewer.Models;
using Xunit;

namespace DzImageViewer.Tests
{
	[Collection("DataDir")]
	public class ExifAndOutputTests
	{
		// SOI, APP0, APP1 Exif (IFD0 / Exif IFD / GPS IFD), SOS + scan bytes, EOI.
		// keepPrivate = false gives the same file with the private values as zero bytes.
		static byte[] Jpeg(bool be, bool keepPrivate, bool badGps = false)
		{
			// Offsets stored in t count from its first byte. IFD0 at 8 with 5 entries ends at 8 +
			// 2 + 60 = 70, the Exif IFD at 74 ends at 112 and the GPS IFD at 116 ends at 154, each
			// followed by 4 zero bytes, so long values start at 158.
			var t = new byte[300];
			var data = 158;
			// Put writes the low n bytes of v at position at, highest byte first when be is set,
			// else lowest first; Num does the same for each value into a new array.
			void Put(int at, long v, int n) { for (var i = 0; i < n; i++) t[at + i] = (byte)(v >> (8 * (be ? n - 1 - i : i))); }
			byte[] Num(int size, params long[] vs) { var b = new byte[size * vs.Length]; for (var j = 0; j < vs.Length; j++) for (var i = 0; i < size; i++) b[j * size + i] = (byte)(vs[j] >> (8 * (be ? size - 1 - i : i))); return b; }
			byte[] Asc(string s) => Encoding.ASCII.GetBytes(s + "\0");
			// Writes the entry count, then 12-byte entries of tag, type, count and value; values
			// up to 4 bytes sit in the entry, longer ones are copied to data with their offset
			// stored, so the 12-byte first string of IFD0 lands at 158 and data moves to 170.
			void Ifd(int at, params (int tag, int type, int count, byte[] val, bool priv)[] es)
			{
				Put(at, es.Length, 2);
				for (var i = 0; i < es.Length; i++)
				{
					var e = at + 2 + i * 12;
					Put(e, es[i].tag, 2); Put(e + 2, es[i].type, 2); Put(e + 4, es[i].count, 4);
					// Private values become zero bytes of the same length, so data advances the
					// same way and every offset matches in both variants.
					var v = es[i].priv && !keepPrivate ? new byte[es[i].val.Length] : es[i].val;
					if (v.Length <= 4) Array.Copy(v, 0, t, e + 8, v.Length);
					else { Put(e + 8, data, 4); Array.Copy(v, 0, t, data, v.Length); data += v.Length; }
				}
			}
			// Header: byte-order mark, 42 and first IFD offset 8, all in the chosen byte order.
			t[0] = t[1] = (byte)(be ? 'M' : 'I');
			Put(2, 42, 2); Put(4, 8, 4);
			// The entries holding 74 and 116 point to the other two IFDs; badGps moves the second
			// to 0xFFFF, outside the 300-byte block.
			Ifd(8, (0x010E, 2, 12, Asc("Yamada Taro"), true), (0x010F, 2, 6, Asc("Maker"), false), (0x013B, 2, 4, Asc("Dr1"), true),
				(0x8769, 4, 1, Num(4, 74), false), (0x8825, 4, 1, Num(4, badGps ? 0xFFFF : 116), false));
			Ifd(74, (0x9003, 2, 20, Asc("2020:05:06 07:08:09"), false), (0x9286, 7, 12, Encoding.ASCII.GetBytes("ASCII\0\0\0memo"), true), (0x927C, 7, 6, new byte[] { 9, 8, 7, 6, 5, 4 }, true));
			Ifd(116, (0x0000, 1, 4, new byte[] { 2, 3, 0, 0 }, true), (0x0001, 2, 2, Asc("N"), true), (0x0002, 5, 3, Num(4, 35, 1, 41, 1, 2250, 100), true));

			// The length field counts itself, the 6-byte Exif header and t: 2 + 6 + 300 = 308,
			// always written high byte first.
			var app1 = new byte[] { 0xFF, 0xE1, (byte)((8 + t.Length) >> 8), (byte)(8 + t.Length) }.Concat(Encoding.ASCII.GetBytes("Exif\0\0")).Concat(t);
			var app0 = new byte[] { 0xFF, 0xE0, 0, 16, (byte)'J', (byte)'F', (byte)'I', (byte)'F', 0, 1, 1, 0, 0, 1, 0, 1, 0, 0 };
			var scan = new byte[] { 0xFF, 0xDA, 0, 8, 1, 1, 0, 0, 0x3F, 0, 0x12, 0xFF, 0x00, 0x34, 0xFF, 0xD9 };
			return new byte[] { 0xFF, 0xD8 }.Concat(app0).Concat(app1).Concat(scan).ToArray();
		}

		[Fact]
		public void OutputWritesScrubbedPicturesAndOneCsvLinePerPicture()
		{
			TestDatabase.Create();
			TestDatabase.Execute("INSERT INTO tbl_category_masters (col_code, col_name) VALUES (5, '術前')");
			// a.jpg's capture date falls one day before P1's 40th birthday, so its row expects age
			// 39; rows without a capture date expect an empty age.
			TestDatabase.Execute("INSERT INTO tbl_patients_information (col_code, col_gender_flag, col_birth_date, col_remark) VALUES ('P1', 0, @p0, 'r1'), ('P2', 1, NULL, NULL)", new DateTime(1980, 5, 7));
			var sql = "INSERT INTO tbl_pictures_information (col_doctor_code, col_patient_code, col_capture_date, col_orientation, col_parts_name_text, col_category_code, col_comment, col_file_physical_name) VALUES (@p0, @p1, @p2, @p3, @p4, @p5, @p6, @p7); SELECT last_insert_rowid()";
			// The ids go to the export in this order, which fixes the _00001 to _00003 numbering.
			var ids = new[]
			{
				TestDatabase.Execute(sql, "D1", "P1", new DateTime(2020, 5, 6, 7, 8, 9), 6, "顔", 5, "a,\"b\"", "a.jpg"),
				TestDatabase.Execute(sql, "D2", "P2", null, 2, null, null, null, "b.jpg"),
				TestDatabase.Execute(sql, null, "P1", null, null, null, null, null, "c.JPG"),
			}.Select(i => (int)i).ToArray();
			File.WriteAllBytes(Path.Combine(AppSettings.Default.ImageFileDir, "a.jpg"), Jpeg(false, true));
			File.WriteAllBytes(Path.Combine(AppSettings.Default.ImageFileDir, "b.jpg"), Jpeg(true, true));
			File.WriteAllBytes(Path.Combine(AppSettings.Default.ImageFileDir, "c.JPG"), Jpeg(false, true));
			var dst = Directory.CreateDirectory(Path.Combine(AppSettings.Default.DataDir, "out")).FullName;

			var r = RunOutput(ids, dst);

			Assert.Null(r.e);
			Assert.Equal(3, r.num);
			var csv = Directory.GetFiles(dst, "*.csv").Single();
			var stamp = Path.GetFileNameWithoutExtension(csv);
			// Each picture is renamed to the CSV's stamp plus its position and keeps its
			// extension's case, as in .JPG.
			Assert.Equal(new[] { stamp + "_00001.jpg", stamp + "_00002.jpg", stamp + "_00003.JPG", stamp + ".csv" }.OrderBy(n => n),
				Directory.GetFiles(dst).Select(Path.GetFileName).OrderBy(n => n));
			// Little- and big-endian sources must both come out with their private values zeroed;
			// the third file is checked by name only.
			Assert.Equal(Jpeg(false, false), File.ReadAllBytes(Path.Combine(dst, stamp + "_00001.jpg")));
			Assert.Equal(Jpeg(true, false), File.ReadAllBytes(Path.Combine(dst, stamp + "_00002.jpg")));
			// The first column repeats _00001 for the third row, which shares patient P1;
			// orientation 6 stays while 2 and NULL give 1; category 5 becomes its master name;
			// inner quotes are doubled; gender flags 0 and 1 give 男性 and 女性.
			Assert.Equal(new[]
			{
				$"\"{stamp}_00001\",\"D1\",\"20200506070809\",\"6\",\"顔\",\"術前\",\"a,\"\"b\"\"\",\"{stamp}_00001.jpg\",\"男性\",\"r1\",\"39\"",
				$"\"{stamp}_00002\",\"D2\",\"\",\"1\",\"\",\"\",\"\",\"{stamp}_00002.jpg\",\"女性\",\"\",\"\"",
				$"\"{stamp}_00001\",\"\",\"\",\"1\",\"\",\"\",\"\",\"{stamp}_00003.JPG\",\"男性\",\"r1\",\"\"",
			}, File.ReadAllLines(csv, Encoding.UTF8));
		}

		[Fact]
		public void OutputToAMissingFolderReturnsTheErrorAndTheCountSoFar()
		{
			TestDatabase.Create();
			var id = (int)TestDatabase.Execute("INSERT INTO tbl_pictures_information (col_file_physical_name) VALUES ('a.jpg'); SELECT last_insert_rowid()");
			File.WriteAllBytes(Path.Combine(AppSettings.Default.ImageFileDir, "a.jpg"), Jpeg(false, true));

			// The destination does not exist, so the error comes back in e with num 0 instead of
			// being thrown.
			var r = RunOutput(new[] { id }, Path.Combine(AppSettings.Default.DataDir, "missing"));

			Assert.IsType<DirectoryNotFoundException>(r.e);
			Assert.Equal(0, r.num);
		}

		[Fact]
		public void RemovePrivateExifDataZeroesBigEndianGpsAndPrivateTagsOnly()
		{
			var data = Jpeg(true, true);
			// The upper-case .JPEG extension is expected to be handled, and the array is scrubbed
			// in place.
			ExifUtils.RemovePrivateExifData(data, ".JPEG");
			Assert.Equal(Jpeg(true, false), data);
		}

		[Fact]
		public void RemovePrivateExifDataLeavesOtherFilesAndBadOffsetsAlone()
		{
			var data = Jpeg(false, true);
			// A .png is left alone, and an out-of-range GPS pointer must leave the whole file
			// unchanged, IFD0's private entries included.
			ExifUtils.RemovePrivateExifData(data, ".png");
			Assert.Equal(Jpeg(false, true), data);

			data = Jpeg(false, true, badGps: true);
			ExifUtils.RemovePrivateExifData(data, ".jpg");
			Assert.Equal(Jpeg(false, true, badGps: true), data);
		}

		[Fact]
		public void NormalizePixelLengthDividesOnlyAUsableFraction()
		{
			// 1 / 4 replaces PixelLength with 0.25; a zero denominator keeps the old 9, and a null
			// argument must not throw.
			var info = new VPicturesInformation { PixelLengthNumerator = 1, PixelLengthDemoninator = 4, PixelLength = 9 };
			ExifUtils.NormalizePixelLength(info);
			Assert.Equal((double?)0.25, info.PixelLength);

			info = new VPicturesInformation { PixelLengthNumerator = 1, PixelLengthDemoninator = 0, PixelLength = 9 };
			ExifUtils.NormalizePixelLength(info);
			Assert.Equal((double?)9, info.PixelLength);
			ExifUtils.NormalizePixelLength(null);
		}

		/// <summary>
		/// Finds the nested type output_params and the static output_func by name, so renaming them
		/// breaks these tests only at run time; num and e are read from the result the same way.
		/// </summary>
		static (int num, Exception e) RunOutput(int[] ids, string dst)
		{
			var type = typeof(PictureAndCsvOutputWindow);
			var ptype = type.GetNestedType("output_params", BindingFlags.NonPublic);
			var p = Activator.CreateInstance(ptype, true);
			ptype.GetField("items").SetValue(p, ids);
			ptype.GetField("dst_dir").SetValue(p, dst);
			var r = type.GetMethod("output_func", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new[] { p });
			return ((int)r.GetType().GetField("num").GetValue(r), (Exception)r.GetType().GetField("e").GetValue(r));
		}
	}
}
