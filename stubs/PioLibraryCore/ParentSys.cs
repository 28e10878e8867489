// Stand-in for the maker's PioLibraryCore: the conversion helper the library uses.
namespace PioLibraryCore
{
	public static class ParentSys
	{
		/// <summary>
		/// Reads any value as a whole number, e.g. "00000099" gives 99; what is not a number gives 0.
		/// </summary>
		public static int ToInt32(object Value)
		{
			return int.TryParse(Convert.ToString(Value), out int i) ? i : 0;
		}
	}
}
