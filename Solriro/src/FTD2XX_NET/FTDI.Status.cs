namespace FTD2XX_NET
{
	public partial class FTDI
	{
		/// <summary>
		/// Status code that every driver export returns; 0 is success. Only FT_OK is named, since no
		/// caller tests any other code.
		/// </summary>
		public enum FT_STATUS : uint
		{
			FT_OK = 0
		}
	}
}
