/*
 * Converts a Unix timestamp in seconds into a local-time DateTime through one static helper.
 */
using System;
namespace ZalroDex
{
	public class DateHelper
	{
		private DateHelper()
		{

		}
		public static DateTime UnixTimeStampToDateTime( double unixTimeStamp )
		{
			// Unix timestamp is seconds past epoch
			System.DateTime dtDateTime = new DateTime( 1970, 1, 1, 0, 0, 0, 0, System.DateTimeKind.Utc );
			// The epoch is UTC, so ToLocalTime shifts it: 86400 gives 1970-01-02 00:00 UTC, then
			// the local equivalent.
			dtDateTime = dtDateTime.AddSeconds( unixTimeStamp ).ToLocalTime();
			return dtDateTime;
		}
	}
}
