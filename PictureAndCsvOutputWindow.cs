/*
 * Exports selected picture records to a folder the user picks, copying each image under a
 * timestamp-based name and writing one CSV row per image. DoOutput loops on a folder picker and
 * runs output_func inside a wait window. On success it reports the count and saves the folder; on
 * failure it shows a message chosen by exception type and asks for a folder again. output_func
 * builds each row's quoted fields through csv_fields.
 */
using DORDARIO.DzIMAGE.DzImageViewer.I18n;
using DORDARIO.DzIMAGE.DzImageViewer.ImageUtils;
using DORDARIO.DzIMAGE.DzImageViewer.Models;
using Microsoft.WindowsAPICodePack.Dialogs;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;

namespace DORDARIO.DzIMAGE.DzImageViewer
{
	public class PictureAndCsvOutputWindow
	{
		public static int DoOutput(IEnumerable<int> items)
		{
			var title = TextResources.s019_c01_no0001;
			var initial_dir = UserSettings.Default.PictureOutputPath;
			// Counts images written across all attempts, including those copied before a failed
			// attempt.
			var num = 0;

			while (true)
			{
				using (var dialog = new CommonOpenFileDialog())
				{
					dialog.Title = TextResources.s019_c02_no0001;
					dialog.IsFolderPicker = true;
					// Uses the saved folder if it still exists, otherwise a fixed shell location
					// string.
					dialog.InitialDirectory = !string.IsNullOrEmpty(initial_dir) && Directory.Exists(initial_dir) ? initial_dir : "::{20D04FE0-3AEA-1069-A2D8-08002B30309D}";
					// Cancelling the picker returns the running count, even after earlier failed
					// attempts.
					if (dialog.ShowDialog() != CommonFileDialogResult.Ok) return num;

					initial_dir = dialog.FileName;
				}

				var p = new WaitWindow.WaitParams
				{
					func = (o) => output_func((output_params)o),
					obj = new output_params { items = items, dst_dir = initial_dir },
					title = title,
				};

				var r = (output_results)WaitWindow.DoWait(p);
				num += r.num;
				if (r.e == null)
				{
					MessageBox.Show(string.Format(TextResources.s019_c03_no0001, r.num), title, MessageBoxButton.OK, MessageBoxImage.Asterisk);
					var sett = UserSettings.Default;
					sett.PictureOutputPath = initial_dir;
					sett.Save();
					return num;
				}

				var message = string.Empty;
				if (r.e.GetType() == typeof(UnauthorizedAccessException)) message = TextResources.s019_c04_no0001;
				else if (r.e.GetType() == typeof(PathTooLongException)) message = TextResources.s019_c04_no0002;
				else message = TextResources.s019_c04_no0003;

				MessageBox.Show(message, title, MessageBoxButton.OK, MessageBoxImage.Hand);
			}
		}

		private static output_results output_func(output_params p)
		{
			var items = p.items;
			var dst_dir = p.dst_dir;
			var r = new output_results();
			// One second-resolution stamp prefixes every image name and the CSV name of this
			// export.
			var csv_name = ($"{DateTime.Now:yyyyMMddHHmmss}");
			var patient_code_list = new List<string>();
			var sb = new StringBuilder();

			try
			{
				foreach (var id in items)
				{
					var access = new LinqDBAccess();
					// Single throws when the id has no undeleted row, or more than one, which ends
					// the loop through the general catch.
					access.cbfunc = (ctx) => ctx.GetTable<VPicturesInformation>().Single(t => t.Id == id && !t.DeletFlag);
					var a = access.DoAccess() as VPicturesInformation;
					ExifUtils.NormalizePixelLength(a);
					var source = File.ReadAllBytes(a.ImagePath);
					ExifUtils.RemovePrivateExifData(source, Path.GetExtension(a.ImagePath));
					// Sequence comes from images written so far, so the third image is named
					// <stamp>_00003 with its source extension.
					var jpgname = Path.ChangeExtension($"{csv_name}_{r.num + 1:D5}", Path.GetExtension(a.ImagePath));
					// CreateNew throws if the target name already exists.
					using (var dst = File.Open(Path.Combine(dst_dir, jpgname), FileMode.CreateNew))
					{
						dst.Write(source, 0, source.Length);
					}

					var patientcode = a.PatientCode;
					// Patients are numbered by first appearance, so codes A, B, A become _00001,
					// _00002, _00001 and the code itself is not written.
					var patient_index = patient_code_list.IndexOf(patientcode);
					if (patient_index < 0)
					{
						patient_index = patient_code_list.Count();
						patient_code_list.Add(patientcode);
					}

					var csvlist =
						csv_fields
						(
							$"{csv_name}_{patient_index + 1:D5}",
							a.DoctorCode ?? "",
							a.CaptureDate?.ToString("yyyyMMddHHmmss") ?? "",
							new int?[] { 1, 3, 6, 8 }.Contains(a.Orientation) ? $"{a.Orientation}" : "1",
							a.PartsNameText ?? "",
							a.CategoryName ?? "",
							a.Comment ?? "",
							jpgname,
							a.Gender ?? "",
							a.PatientRemark ?? "",
							$"{a.Age}"
						);

					sb.AppendLine(string.Join(",", csvlist));
					r.num += 1;
				}

				// The CSV is written only after every image is copied, so a mid-loop failure
				// leaves images without a CSV.
				var csv_path = Path.ChangeExtension(csv_name, ".csv");
				File.WriteAllText(Path.Combine(dst_dir, csv_path), sb.ToString(), Encoding.UTF8);
			}
			catch (UnauthorizedAccessException ue)
			{
				r.e = ue;
			}
			catch (PathTooLongException pe)
			{
				r.e = pe;
			}
			catch (Exception e)
			{
				r.e = e;
			}

			return r;
		}

		private static List<string> csv_fields(params string[] src)
		{
			var r = new List<string>();
			foreach (var j in src)
			{
				// Every field is quoted with embedded quotes doubled; null becomes an empty quoted
				// field.
				r.Add("\"" + j?.Replace("\"", "\"\"") + "\"");
			}

			return r;
		}

		private class output_params
		{
			public IEnumerable<int> items;
			public string dst_dir;
		}

		private class output_results
		{
			public int num = 0;
			public Exception e = null;
		}
	}
}
