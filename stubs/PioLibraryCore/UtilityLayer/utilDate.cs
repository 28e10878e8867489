// Stand-in for the maker's PioLibraryCore: the date helper the library uses.
namespace PioLibraryCore.UtilityLayer
{
	public static class utilDate
	{
		/// <summary>
		/// One number a day, e.g. 2026-12-13 gives 20261213.
		/// </summary>
		public static int GetDateNumber(DateTime Date)
		{
			return Date.Year * 10000 + Date.Month * 100 + Date.Day;
		}
	}
}
