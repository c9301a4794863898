using System;

namespace GarsaNex.Util;

public static class DateHelper
{
    /// <summary>
    /// 当前本地时间 yyyy-MM-dd HH:mm:ss
    /// </summary>
    public static string GetDateString()
    {
        // Local clock, not UTC, so the text depends on the server's time zone.
        return DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
    }
}
