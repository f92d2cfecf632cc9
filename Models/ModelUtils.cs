/*
 * Maps null or empty strings to null; other strings pass through unchanged.
 */
namespace DORDARIO.DzIMAGE.DzImageViewer.Models
{
	public static class ModelUtils
	{
		public static string EmptyStringToNull(string s)
		{
			return string.IsNullOrEmpty(s) ? null : s;
		}
	}
}
