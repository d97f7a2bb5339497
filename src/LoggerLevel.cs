/*
 * Log severity levels, ordered from trace up to critical, so their integer values rise with
 * severity.
 */
using System.Windows;
using System.Windows.Controls;
using Application = System.Windows.Application;


namespace ZenlaRia
{
    /// <summary>
    /// 日志等级
    /// </summary>
    public enum LoggerLevel
    {
        trace,
        debug,
        info,
        warn,
        err,
        critical
    }
}
