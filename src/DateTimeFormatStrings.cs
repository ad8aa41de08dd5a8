/*
 * Holds text pieces for describing time spans: a singular and plural word for each unit from
 * second to year, two joining words, and singular and plural "ago" phrases per unit.
 */
using System;
using RenraVo.SimpleUi.Util;

class DateTimeFormatStrings
{
    public String Second;
    public String Seconds;
    public String Minute;
    public String Minutes;
    public String Hour;
    public String Hours;
    public String Day;
    public String Days;
    public String Month;
    public String Months;
    public String Year;
    public String Years;

    /// <summary>
    /// Every field starts null until a caller assigns it.
    /// </summary>
    public String Ago;
    public String And;

    public String SecondAgo;
    public String SecondsAgo;

    public String MinuteAgo;
    public String MinutesAgo;

    public String HourAgo;
    public String HoursAgo;

    public String DayAgo;
    public String DaysAgo;

    public String MonthAgo;
    public String MonthsAgo;

    public String YearAgo;
    public String YearsAgo;
}
