/*
 * Runs one caller-supplied LINQ to SQL callback per call on a fresh SQLite connection. cbfunc must
 * materialize its result, for example with ToList, before returning, because the context and
 * connection are disposed right after.
 */
using System;
using System.Data.Linq;
using System.Data.SQLite;

namespace DORDARIO.DzIMAGE.DzImageViewer.Models
{
	/// <summary>
	/// LINQ to SQL によるDBアクセス。cbfunc の戻り値を返し、例外時は null を返す
	/// </summary>
	public class LinqDBAccess
	{
		public class CustomDataContext : DataContext
		{
			public CustomDataContext(SQLiteConnection con) : base(con) { }
		}

		public Func<CustomDataContext, object> cbfunc = null;

		public object DoAccess()
		{
			try
			{
				using (var con = new SQLiteConnection(AppSettings.Default.ConnectionString))
				{
					con.Open();
					using (var ctx = new CustomDataContext(con))
					{
						return cbfunc(ctx);
					}
				}
			}
			catch (Exception e)
			{
				DebugLogClass.DebugLog.WriteLines(new string[] { "[DBアクセス]", e.Message });
				return null;
			}
		}
	}
}
