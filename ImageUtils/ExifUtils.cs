/*
 * Image metadata helpers. RemovePrivateExifData walks a JPEG's marker segments up to the start of
 * scan. For each Exif APP1 segment, ClearTiff walks the main, Exif and GPS directories and
 * collects the byte ranges of selected tags. Those ranges are zeroed only after every walk
 * succeeds, so a malformed segment is left unchanged.
 */
using DORDARIO.DzIMAGE.DzImageViewer.Models;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace DORDARIO.DzIMAGE.DzImageViewer.ImageUtils
{
	public static class ExifUtils
	{
		// TIFF の型番号ごとの 1 要素のバイト数
		private static readonly int[] TypeSizes = { 0, 1, 1, 2, 4, 8, 1, 1, 2, 4, 8, 4, 8 };

		public static void NormalizePixelLength(VPicturesInformation info)
		{
			// A missing numerator, or a missing or zero denominator, leaves PixelLength unchanged.
			// For example, 1/10 gives 0.1.
			if (info?.PixelLengthNumerator != null && (info.PixelLengthDemoninator ?? 0) != 0)
			{
				info.PixelLength = (double)info.PixelLengthNumerator.Value / info.PixelLengthDemoninator.Value;
			}
		}

		// JPEG の Exif にある個人情報になり得るタグの値を 0 で埋める (配列をその場で書き換える)
		public static void RemovePrivateExifData(byte[] data, string extension)
		{
			var ext = (extension ?? "").ToLowerInvariant();
			if (data == null || (ext != ".jpg" && ext != ".jpeg") || data.Length < 4 || data[0] != 0xFF || data[1] != 0xD8) return;

			var pos = 2;
			while (pos + 4 <= data.Length && data[pos] == 0xFF)
			{
				var marker = data[pos + 1];
				if (marker == 0xFF) { pos++; continue; }
				if (marker == 0xD9 || marker == 0xDA) return;
				if (marker == 0x01 || (marker >= 0xD0 && marker <= 0xD7)) { pos += 2; continue; }

				// The big-endian length counts its own two bytes, so the segment spans pos to
				// pos+2+len.
				var len = data[pos + 2] << 8 | data[pos + 3];
				if (len < 2 || pos + 2 + len > data.Length) return;
				// 16 is 2 length bytes plus the 6-byte Exif header plus the 8-byte TIFF header.
				// TIFF data starts at pos+10.
				if (marker == 0xE1 && len >= 16 && Encoding.ASCII.GetString(data, pos + 4, 6) == "Exif\0\0")
				{
					ClearTiff(data, pos + 10, pos + 2 + len);
				}
				pos += 2 + len;
			}
		}

		// d[t..end) の TIFF 構造を調べ、範囲外を指すオフセットがあれば何も変えない
		private static void ClearTiff(byte[] d, int t, int end)
		{
			if (d[t] != d[t + 1] || (d[t] != 'I' && d[t] != 'M')) return;
			var be = d[t] == 'M';
			var zero = new List<long[]>();
			long exif = -1, gps = -1;

			void Check(long p, long n)
			{
				// Every read or cleared range must lie inside [t, end). A violation throws, and
				// the catch below abandons the segment.
				if (p < t || p + n > end) throw new InvalidDataException();
			}
			long Read(long p, int n)
			{
				Check(p, n);
				long v = 0;
				// Example: the big-endian bytes 00 2A read as 42, the TIFF magic number checked
				// below.
				for (var i = 0; i < n; i++) v |= (long)d[p + i] << (8 * (be ? n - 1 - i : i));
				return v;
			}
			void Walk(long ifd, Func<long, bool> isPrivate)
			{
				var n = Read(ifd, 2);
				for (var e = ifd + 2; e < ifd + 2 + n * 12; e += 12)
				{
					var tag = Read(e, 2);
					var type = Read(e + 2, 2);
					if (tag == 0x8769) exif = t + Read(e + 8, 4);
					if (tag == 0x8825) gps = t + Read(e + 8, 4);
					if (!isPrivate(tag)) continue;
					if (type < 1 || type >= TypeSizes.Length) throw new InvalidDataException();

					// Byte count is the element count times the element size. Values of up to 4
					// bytes sit in the entry itself; larger ones sit at an offset from t. For
					// example, 3 elements of 2 bytes make 6 bytes, which are read from the offset.
					var size = Read(e + 4, 4) * TypeSizes[type];
					var at = size <= 4 ? e + 8 : t + Read(e + 8, 4);
					Check(at, size);
					zero.Add(new[] { at, size });
				}
			}

			try
			{
				if (Read(t + 2, 2) != 42) return;
				// Main directory: ImageDescription and Artist. Exif directory: UserComment and
				// MakerNote. GPS directory: every tag. Sub-directory offsets are found while
				// walking the main directory.
				Walk(t + Read(t + 4, 4), tag => tag == 0x010E || tag == 0x013B);
				if (exif >= 0) Walk(exif, tag => tag == 0x9286 || tag == 0x927C);
				if (gps >= 0) Walk(gps, tag => true);
			}
			catch (InvalidDataException)
			{
				return;
			}

			foreach (var z in zero) Array.Clear(d, (int)z[0], (int)z[1]);
		}
	}
}
