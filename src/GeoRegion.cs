/// <summary>
/// Maps a country code and optional coordinates to a primary matchmaking region and to the extra
/// regions a player may also be matched into. GetMatchmakingRegions is the entry point. It
/// uppercases the code and looks up the primary region through GetPrimaryRegion's table. It then
/// passes that region and the raw coordinates to AcceptedRegions. Only US and CA use longitude in
/// the first step, while the second step uses latitude for Africa and longitude for Asia, Europe
/// and NorthAmerica. Unknown codes fall back to NorthAmerica, and a region with no extras yields
/// null rather than an empty array.
/// </summary>
public class GeoRegion
{
	/// <summary>
	/// Stateless lookup: one switch returns the primary region and never reads latitude. Matching
	/// is ordinal and case-sensitive, so a caller other than GetMatchmakingRegions must pass an
	/// uppercase code; "us" would miss the US case and land on the default.
	/// </summary>
	public static MatchmakingRegion GetPrimaryRegion(string countryCode, float? longitude)
	{
		switch (countryCode)
		{
		// Each case maps one two-letter code to exactly one region. A duplicate case label is a
		// compile error, so a code can appear only once.
		case "AF":
			return MatchmakingRegion.Asia;
		case "AX":
			return MatchmakingRegion.Europe;
		case "AL":
			return MatchmakingRegion.Europe;
		case "DZ":
			return MatchmakingRegion.Africa;
		case "AS":
			return MatchmakingRegion.Asia;
		case "AD":
			return MatchmakingRegion.Europe;
		case "AO":
			return MatchmakingRegion.Africa;
		case "AI":
			return MatchmakingRegion.SouthAmerica;
		case "AQ":
			return MatchmakingRegion.NorthAmerica;
		case "AG":
			return MatchmakingRegion.SouthAmerica;
		case "AR":
			return MatchmakingRegion.SouthAmerica;
		case "AM":
			return MatchmakingRegion.Asia;
		case "AW":
			return MatchmakingRegion.SouthAmerica;
		case "AU":
			return MatchmakingRegion.Australia;
		case "AT":
			return MatchmakingRegion.Europe;
		case "AZ":
			return MatchmakingRegion.Asia;
		case "BS":
			return MatchmakingRegion.SouthAmerica;
		case "BH":
			return MatchmakingRegion.Asia;
		case "BD":
			return MatchmakingRegion.Asia;
		case "BB":
			return MatchmakingRegion.SouthAmerica;
		case "BY":
			return MatchmakingRegion.Europe;
		case "BE":
			return MatchmakingRegion.Europe;
		case "BZ":
			return MatchmakingRegion.SouthAmerica;
		case "BJ":
			return MatchmakingRegion.Africa;
		case "BM":
			return MatchmakingRegion.NorthAmerica;
		case "BT":
			return MatchmakingRegion.Asia;
		case "BO":
			return MatchmakingRegion.SouthAmerica;
		case "BA":
			return MatchmakingRegion.Europe;
		case "BW":
			return MatchmakingRegion.Africa;
		case "BV":
			return MatchmakingRegion.Africa;
		case "BR":
			return MatchmakingRegion.SouthAmerica;
		case "VG":
			return MatchmakingRegion.Europe;
		case "IO":
			return MatchmakingRegion.Asia;
		case "BN":
			return MatchmakingRegion.Asia;
		case "BG":
			return MatchmakingRegion.Europe;
		case "BF":
			return MatchmakingRegion.Africa;
		case "BI":
			return MatchmakingRegion.Africa;
		case "KH":
			return MatchmakingRegion.Asia;
		case "CM":
			return MatchmakingRegion.Africa;
		// Canada is one of only two codes split by longitude, and it uses the same -94 threshold
		// as the US case.
		case "CA":
			// Only longitudes strictly below -94 go west: -123 gives NorthAmericaWest, while
			// exactly -94, -79 or a missing longitude gives NorthAmerica.
			if (longitude.HasValue && longitude.GetValueOrDefault() < -94f)
			{
				return MatchmakingRegion.NorthAmericaWest;
			}
			return MatchmakingRegion.NorthAmerica;
		case "CV":
			return MatchmakingRegion.Africa;
		case "KY":
			return MatchmakingRegion.SouthAmerica;
		case "CF":
			return MatchmakingRegion.Africa;
		case "TD":
			return MatchmakingRegion.Africa;
		case "CL":
			return MatchmakingRegion.SouthAmerica;
		case "CN":
			return MatchmakingRegion.Asia;
		case "HK":
			return MatchmakingRegion.Asia;
		case "MO":
			return MatchmakingRegion.Asia;
		case "CX":
			return MatchmakingRegion.Asia;
		case "CC":
			return MatchmakingRegion.Asia;
		case "CO":
			return MatchmakingRegion.SouthAmerica;
		case "KM":
			return MatchmakingRegion.Africa;
		case "CG":
			return MatchmakingRegion.Africa;
		case "CD":
			return MatchmakingRegion.Africa;
		case "CK":
			return MatchmakingRegion.Asia;
		case "CR":
			return MatchmakingRegion.SouthAmerica;
		case "CI":
			return MatchmakingRegion.Africa;
		case "HR":
			return MatchmakingRegion.Europe;
		case "CU":
			return MatchmakingRegion.SouthAmerica;
		case "CY":
			return MatchmakingRegion.Europe;
		case "CZ":
			return MatchmakingRegion.Europe;
		case "DK":
			return MatchmakingRegion.Europe;
		case "DJ":
			return MatchmakingRegion.Africa;
		case "DM":
			return MatchmakingRegion.SouthAmerica;
		case "DO":
			return MatchmakingRegion.SouthAmerica;
		case "EC":
			return MatchmakingRegion.SouthAmerica;
		case "EG":
			return MatchmakingRegion.Africa;
		case "SV":
			return MatchmakingRegion.SouthAmerica;
		case "GQ":
			return MatchmakingRegion.Africa;
		case "ER":
			return MatchmakingRegion.Africa;
		case "EE":
			return MatchmakingRegion.Europe;
		case "ET":
			return MatchmakingRegion.Africa;
		case "FK":
			return MatchmakingRegion.SouthAmerica;
		case "FO":
			return MatchmakingRegion.Europe;
		case "FJ":
			return MatchmakingRegion.Asia;
		case "FI":
			return MatchmakingRegion.Europe;
		case "FR":
			return MatchmakingRegion.Europe;
		case "GF":
			return MatchmakingRegion.SouthAmerica;
		case "PF":
			return MatchmakingRegion.Asia;
		case "TF":
			return MatchmakingRegion.Africa;
		case "GA":
			return MatchmakingRegion.Africa;
		case "GM":
			return MatchmakingRegion.Africa;
		case "GE":
			return MatchmakingRegion.Asia;
		case "DE":
			return MatchmakingRegion.Europe;
		case "GH":
			return MatchmakingRegion.Africa;
		case "GI":
			return MatchmakingRegion.Europe;
		case "GR":
			return MatchmakingRegion.Europe;
		case "GL":
			return MatchmakingRegion.NorthAmerica;
		case "GD":
			return MatchmakingRegion.SouthAmerica;
		case "GP":
			return MatchmakingRegion.SouthAmerica;
		case "GU":
			return MatchmakingRegion.Asia;
		case "GT":
			return MatchmakingRegion.SouthAmerica;
		case "GG":
			return MatchmakingRegion.Europe;
		case "GN":
			return MatchmakingRegion.Africa;
		case "GW":
			return MatchmakingRegion.Africa;
		case "GY":
			return MatchmakingRegion.SouthAmerica;
		case "HT":
			return MatchmakingRegion.SouthAmerica;
		case "HM":
			return MatchmakingRegion.Africa;
		case "VA":
			return MatchmakingRegion.Europe;
		case "HN":
			return MatchmakingRegion.SouthAmerica;
		case "HU":
			return MatchmakingRegion.Europe;
		case "IS":
			return MatchmakingRegion.Europe;
		case "IN":
			return MatchmakingRegion.Asia;
		case "ID":
			return MatchmakingRegion.Asia;
		case "IR":
			return MatchmakingRegion.Asia;
		case "IQ":
			return MatchmakingRegion.Asia;
		case "IE":
			return MatchmakingRegion.Europe;
		case "IM":
			return MatchmakingRegion.Europe;
		case "IL":
			return MatchmakingRegion.Europe;
		case "IT":
			return MatchmakingRegion.Europe;
		case "JM":
			return MatchmakingRegion.SouthAmerica;
		case "JP":
			return MatchmakingRegion.Japan;
		case "JE":
			return MatchmakingRegion.Europe;
		case "JO":
			return MatchmakingRegion.Asia;
		case "KZ":
			return MatchmakingRegion.Asia;
		case "KE":
			return MatchmakingRegion.Africa;
		case "KI":
			return MatchmakingRegion.Asia;
		case "KP":
			return MatchmakingRegion.Asia;
		case "KR":
			return MatchmakingRegion.Asia;
		case "KW":
			return MatchmakingRegion.Asia;
		case "KG":
			return MatchmakingRegion.Asia;
		case "LA":
			return MatchmakingRegion.Asia;
		case "LV":
			return MatchmakingRegion.Europe;
		case "LB":
			return MatchmakingRegion.Asia;
		case "LS":
			return MatchmakingRegion.Africa;
		case "LR":
			return MatchmakingRegion.Africa;
		case "LY":
			return MatchmakingRegion.Africa;
		case "LI":
			return MatchmakingRegion.Europe;
		case "LT":
			return MatchmakingRegion.Europe;
		case "LU":
			return MatchmakingRegion.Europe;
		case "MK":
			return MatchmakingRegion.Europe;
		case "MG":
			return MatchmakingRegion.Africa;
		case "MW":
			return MatchmakingRegion.Africa;
		case "MY":
			return MatchmakingRegion.Asia;
		case "MV":
			return MatchmakingRegion.Asia;
		case "ML":
			return MatchmakingRegion.Africa;
		case "MT":
			return MatchmakingRegion.Europe;
		case "MH":
			return MatchmakingRegion.Asia;
		case "MQ":
			return MatchmakingRegion.SouthAmerica;
		case "MR":
			return MatchmakingRegion.Africa;
		case "MU":
			return MatchmakingRegion.Africa;
		case "YT":
			return MatchmakingRegion.Africa;
		case "MX":
			return MatchmakingRegion.SouthAmerica;
		case "FM":
			return MatchmakingRegion.Asia;
		case "MD":
			return MatchmakingRegion.Europe;
		case "MC":
			return MatchmakingRegion.Europe;
		case "MN":
			return MatchmakingRegion.Asia;
		case "ME":
			return MatchmakingRegion.Europe;
		case "MS":
			return MatchmakingRegion.SouthAmerica;
		case "MA":
			return MatchmakingRegion.Africa;
		case "MZ":
			return MatchmakingRegion.Africa;
		case "MM":
			return MatchmakingRegion.Asia;
		case "NA":
			return MatchmakingRegion.Africa;
		case "NR":
			return MatchmakingRegion.Asia;
		case "NP":
			return MatchmakingRegion.Asia;
		case "NL":
			return MatchmakingRegion.Europe;
		case "AN":
			return MatchmakingRegion.SouthAmerica;
		case "NC":
			return MatchmakingRegion.Asia;
		case "NZ":
			return MatchmakingRegion.Australia;
		case "NI":
			return MatchmakingRegion.SouthAmerica;
		case "NE":
			return MatchmakingRegion.Africa;
		case "NG":
			return MatchmakingRegion.Africa;
		case "NU":
			return MatchmakingRegion.Asia;
		case "NF":
			return MatchmakingRegion.Australia;
		case "MP":
			return MatchmakingRegion.Asia;
		case "NO":
			return MatchmakingRegion.Europe;
		case "OM":
			return MatchmakingRegion.Asia;
		case "PK":
			return MatchmakingRegion.Asia;
		case "PW":
			return MatchmakingRegion.Asia;
		case "PS":
			return MatchmakingRegion.Asia;
		case "PA":
			return MatchmakingRegion.SouthAmerica;
		case "PG":
			return MatchmakingRegion.Asia;
		case "PY":
			return MatchmakingRegion.SouthAmerica;
		case "PE":
			return MatchmakingRegion.SouthAmerica;
		case "PH":
			return MatchmakingRegion.Asia;
		case "PN":
			return MatchmakingRegion.Asia;
		case "PL":
			return MatchmakingRegion.Europe;
		case "PT":
			return MatchmakingRegion.Europe;
		case "PR":
			return MatchmakingRegion.SouthAmerica;
		case "QA":
			return MatchmakingRegion.Asia;
		case "RE":
			return MatchmakingRegion.Africa;
		case "RO":
			return MatchmakingRegion.Europe;
		case "RU":
			return MatchmakingRegion.Europe;
		case "RW":
			return MatchmakingRegion.Africa;
		case "BL":
			return MatchmakingRegion.SouthAmerica;
		case "SH":
			return MatchmakingRegion.Africa;
		case "KN":
			return MatchmakingRegion.SouthAmerica;
		case "LC":
			return MatchmakingRegion.SouthAmerica;
		case "MF":
			return MatchmakingRegion.SouthAmerica;
		case "PM":
			return MatchmakingRegion.NorthAmerica;
		case "VC":
			return MatchmakingRegion.SouthAmerica;
		case "WS":
			return MatchmakingRegion.Asia;
		case "SM":
			return MatchmakingRegion.Europe;
		case "ST":
			return MatchmakingRegion.Africa;
		case "SA":
			return MatchmakingRegion.Asia;
		case "SN":
			return MatchmakingRegion.Africa;
		case "RS":
			return MatchmakingRegion.Europe;
		case "SC":
			return MatchmakingRegion.Africa;
		case "SL":
			return MatchmakingRegion.Africa;
		case "SG":
			return MatchmakingRegion.Asia;
		case "SK":
			return MatchmakingRegion.Europe;
		case "SI":
			return MatchmakingRegion.Europe;
		case "SB":
			return MatchmakingRegion.Asia;
		case "SO":
			return MatchmakingRegion.Africa;
		case "ZA":
			return MatchmakingRegion.Africa;
		case "GS":
			return MatchmakingRegion.SouthAmerica;
		case "SS":
			return MatchmakingRegion.Africa;
		case "ES":
			return MatchmakingRegion.Europe;
		case "LK":
			return MatchmakingRegion.Asia;
		case "SD":
			return MatchmakingRegion.Africa;
		case "SR":
			return MatchmakingRegion.SouthAmerica;
		case "SJ":
			return MatchmakingRegion.Europe;
		case "SZ":
			return MatchmakingRegion.Africa;
		case "SE":
			return MatchmakingRegion.Europe;
		case "CH":
			return MatchmakingRegion.Europe;
		case "SY":
			return MatchmakingRegion.Asia;
		case "TW":
			return MatchmakingRegion.Asia;
		case "TJ":
			return MatchmakingRegion.Asia;
		case "TZ":
			return MatchmakingRegion.Africa;
		case "TH":
			return MatchmakingRegion.Asia;
		case "TL":
			return MatchmakingRegion.Asia;
		case "TG":
			return MatchmakingRegion.Africa;
		case "TK":
			return MatchmakingRegion.Australia;
		case "TO":
			return MatchmakingRegion.Asia;
		case "TT":
			return MatchmakingRegion.SouthAmerica;
		case "TN":
			return MatchmakingRegion.Africa;
		case "TR":
			return MatchmakingRegion.Europe;
		case "TM":
			return MatchmakingRegion.Asia;
		case "TC":
			return MatchmakingRegion.SouthAmerica;
		case "TV":
			return MatchmakingRegion.Asia;
		case "UG":
			return MatchmakingRegion.Africa;
		case "UA":
			return MatchmakingRegion.Europe;
		case "AE":
			return MatchmakingRegion.Asia;
		case "GB":
			return MatchmakingRegion.Europe;
		// Same split as CA: -118 gives NorthAmericaWest, and -74 or null gives NorthAmerica.
		// AcceptedRegions then cuts NorthAmerica at -84 instead, so a longitude of -90 yields
		// NorthAmerica here and only NorthAmericaWest as an extra.
		case "US":
			if (longitude.HasValue && longitude.GetValueOrDefault() < -94f)
			{
				return MatchmakingRegion.NorthAmericaWest;
			}
			return MatchmakingRegion.NorthAmerica;
		case "UM":
			return MatchmakingRegion.Asia;
		case "UY":
			return MatchmakingRegion.SouthAmerica;
		case "UZ":
			return MatchmakingRegion.Asia;
		case "VU":
			return MatchmakingRegion.Asia;
		case "VE":
			return MatchmakingRegion.SouthAmerica;
		case "VN":
			return MatchmakingRegion.Asia;
		case "VI":
			return MatchmakingRegion.SouthAmerica;
		case "WF":
			return MatchmakingRegion.Asia;
		case "EH":
			return MatchmakingRegion.Africa;
		case "YE":
			return MatchmakingRegion.Asia;
		case "ZM":
			return MatchmakingRegion.Africa;
		case "ZW":
			return MatchmakingRegion.Africa;
		// Any code not listed falls back to NorthAmerica. A null code also lands here when this
		// method is called directly, because a switch on a null string matches no case label.
		default:
			return MatchmakingRegion.NorthAmerica;
		}
	}

	/// <summary>
	/// The primary region comes back through the out parameter. The returned array holds only
	/// additional regions, never the primary itself, and may be null. countryCode must not be null,
	/// because it is uppercased first.
	/// </summary>
	public static MatchmakingRegion[] GetMatchmakingRegions(string countryCode, float? latitude, float? longitude, out MatchmakingRegion primaryRegion)
	{
		// Uppercasing lets input such as "gb" reach the GB case instead of the NorthAmerica
		// default. The invariant culture keeps the result independent of the device locale.
		countryCode = countryCode.ToUpperInvariant();
		// Only longitude matters for the primary lookup; latitude is passed on to the next step.
		primaryRegion = GetPrimaryRegion(countryCode, longitude);
		return AcceptedRegions(primaryRegion, latitude, longitude);
	}

	/// <summary>
	/// Returns the extra regions open to a player in matchMakingRegion, and null means none, so
	/// callers must test for null rather than for an empty array. Either coordinate may be null;
	/// every branch that reads one then takes its fallback.
	/// </summary>
	public static MatchmakingRegion[] AcceptedRegions(MatchmakingRegion matchMakingRegion, float? latitude, float? longitude)
	{
		switch (matchMakingRegion)
		{
		// Africa adds Europe only north of the equator: latitude 30 gives [Europe], while -26,
		// exactly 0 or a missing latitude gives null.
		case MatchmakingRegion.Africa:
			if (latitude.HasValue && latitude.Value > 0f)
			{
				return new MatchmakingRegion[1] { MatchmakingRegion.Europe };
			}
			return null;
		// Asia always gets one extra region. A longitude below 40, such as 35, adds Europe; 40 or
		// above, such as 100, or a missing longitude adds Australia.
		case MatchmakingRegion.Asia:
			if (longitude.HasValue && longitude.GetValueOrDefault() < 40f)
			{
				return new MatchmakingRegion[1] { MatchmakingRegion.Europe };
			}
			return new MatchmakingRegion[1] { MatchmakingRegion.Australia };
		// Australia pairs with Asia with no coordinate check.
		case MatchmakingRegion.Australia:
			return new MatchmakingRegion[1] { MatchmakingRegion.Asia };
		// Europe adds NorthAmerica only below longitude 28: 2 gives [NorthAmerica], while 37 or a
		// missing longitude gives null.
		case MatchmakingRegion.Europe:
			if (longitude.HasValue && longitude.GetValueOrDefault() < 28f)
			{
				return new MatchmakingRegion[1] { MatchmakingRegion.NorthAmerica };
			}
			return null;
		// NorthAmerica always includes NorthAmericaWest, and Europe too when east of -84.
		// Longitude -74 gives [Europe, NorthAmericaWest], while -90 or a missing longitude gives
		// only [NorthAmericaWest].
		case MatchmakingRegion.NorthAmerica:
			if (longitude.HasValue && longitude.GetValueOrDefault() > -84f)
			{
				return new MatchmakingRegion[2]
				{
					MatchmakingRegion.Europe,
					MatchmakingRegion.NorthAmericaWest
				};
			}
			return new MatchmakingRegion[1] { MatchmakingRegion.NorthAmericaWest };
		// NorthAmericaWest pairs back with NorthAmerica with no coordinate check.
		case MatchmakingRegion.NorthAmericaWest:
			return new MatchmakingRegion[1] { MatchmakingRegion.NorthAmerica };
		// SouthAmerica gets no extra region at all.
		case MatchmakingRegion.SouthAmerica:
			return null;
		// Japan gets Asia as its only extra, with no coordinate check.
		case MatchmakingRegion.Japan:
			return new MatchmakingRegion[1] { MatchmakingRegion.Asia };
		// Any other enum value yields null, so a region added to MatchmakingRegion without a case
		// here gets no extras.
		default:
			return null;
		}
	}
}
