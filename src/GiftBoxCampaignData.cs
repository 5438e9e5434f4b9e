/*
 * Holds one gift box campaign row and the static parsers that turn its text fields into typed
 * values. Every parser catches its own exceptions, logs them and returns a fallback, so a bad
 * field yields a default instead of an exception.
 */
using System;

public class GiftBoxCampaignData {
    public string CampaignID;
    public string PlotName;
    public CardLevel HighestCardLevelToGive;
    public DateTime CampaignStart;
    public DateTime CampaignEnd;
    public float Cooldown;
    public string LocalizationKey;

    public enum TimeUnitType {
        day,
        week,
        month
    }

    public GiftBoxCampaignData(string name, CardLevel level, DateTime start, DateTime end, float cooldown, string locKey) {
        PlotName = name;
        HighestCardLevelToGive = level;
        CampaignStart = start;
        CampaignEnd = end;
        Cooldown = cooldown;
        LocalizationKey = locKey;

        // The ID joins the plot name with both dates as formatted by the current culture, so two
        // campaigns with the same plot and dates share an ID.
        CampaignID = PlotName + "_" + CampaignStart.ToString() + "_" + CampaignEnd.ToString();
        this.debug("Created campaign data : " + CampaignID);
    }

    /// <summary>
    /// Builds the end date from the start text and a unit and count spec split on 'X', such as
    /// weekX2. If the spec fails part way, values read before the failure are kept and the rest
    /// stay at day and 1.
    /// </summary>
    public static DateTime parseEndDate(string start, string raw) {
        DateTime dt = parseDateTime(start);

        TimeUnitType timeUnitType = TimeUnitType.day;
        int duration = 1;
        try {
            string[] tsvs = raw.Split("X".ToCharArray());

            timeUnitType = tsvs.asCustom<TimeUnitType>(0, s => toTimeUnitType(s), TSVExtracting.toError<TimeUnitType>(tsvs));
            duration = tsvs.asInt(1, TSVExtracting.toError<int>(tsvs));
        }
        catch( Exception e ) {
            UnityEngine.Debug.Log("CampaignData - Failed to parse end date data. " + e.Message);
        }

        // Drops the time of day before adding the span: weekX2 ends 14 days after the start day at
        // midnight, and monthX1 one calendar month later.
        DateTime endDate = new DateTime(dt.Year, dt.Month, dt.Day);

        switch (timeUnitType) {
            case TimeUnitType.day:
                endDate = endDate.AddDays(duration);
                break;
            case TimeUnitType.week:
                endDate = endDate.AddDays(7 * duration);
                break;
            case TimeUnitType.month:
                endDate = endDate.AddMonths(duration);
                break;
            default:
                endDate = endDate.AddDays(1);
                break;
        }

        return endDate;
    }

    public static DateTime parseDateTime(string raw) {

        // Fallback when the year-month-day text cannot be read: the first of January in year 3000,
        // which puts the date far in the future.
        int year = 3000;
        int month = 01;
        int day = 01;

        DateTime parsedDate = new DateTime(year, month, day);
        try { 
            string[] tsvs = raw.Split("-".ToCharArray());

            year = tsvs.asInt(0, TSVExtracting.toError<int>(tsvs));
            month = tsvs.asInt(1, TSVExtracting.toError<int>(tsvs));
            day = tsvs.asInt(2, TSVExtracting.toError<int>(tsvs));

            parsedDate = new DateTime( year, month, day );
        }
        catch( Exception e ) {
            UnityEngine.Debug.Log("CampaignData - Failed to parse year/month/day. " + e.Message);
        }

        return parsedDate;
    }

    public static TimeUnitType toTimeUnitType(string raw) {
        TimeUnitType timeUnit = TimeUnitType.day;
        try {
            // Enum.Parse is case-sensitive here, so names must match the lowercase members
            // exactly; anything unreadable logs and returns day.
            timeUnit = (TimeUnitType) Enum.Parse(typeof(TimeUnitType), raw);
        }
        catch( Exception e ) {
            UnityEngine.Debug.Log("CampaignData - Failed to parse time unit type. " + e.Message);
        }

        return timeUnit;
    }

    public static CardLevel toCardLevel(string raw) {
        CardLevel level = CardLevel.Locked;
        try {
            level = (CardLevel) Enum.Parse(typeof(CardLevel), raw);
        }
        catch( Exception e ) {
            UnityEngine.Debug.Log("CampaignData - Failed to parse card level. " + e.Message);
        }

        return level;
    }

    public static float parseCooldown(string raw) {
        float cooldown = 24f;
        try {
            cooldown = float.Parse(raw, System.Globalization.CultureInfo.InvariantCulture);
        }
        catch( Exception e ) {
            UnityEngine.Debug.Log("CampaignData - Failed to parse cooldown. " + e.Message);
        }
        // The sheet gives hours and the result is seconds: 1.5 becomes 5400, and the 24 hour
        // fallback becomes 86400.
        return cooldown * 60 * 60;
    }

}
