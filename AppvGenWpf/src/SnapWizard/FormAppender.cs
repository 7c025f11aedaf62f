/*
 * Copies log4net events into the wizard's shared log list. Each event's level is mapped to a
 * DebugInfoType and, if it passes GeneralConfig.LogLevel, wrapped in a CommonLog and handed to
 * BindingHelper.Instance.AddLog.
 */
using log4net;
using log4net.Appender;
using log4net.Core;
using Tordadex.Sft.Debug;
using Tordadex.Sft.WpfHelpers;
using AppvGenWpf.Configurations;


namespace AppvGenWpf.SnapWizard
{
    public class FormAppender : AppenderSkeleton
    {

        protected override void Append(log4net.Core.LoggingEvent loggingEvent)
        {

            DebugInfoType level;
            if (loggingEvent.Level == Level.Debug)
            {
                level = DebugInfoType.VERBOSE;
            }
            else if (loggingEvent.Level == Level.Warn)
            {
                level = DebugInfoType.WARNING;
            }
            else if (loggingEvent.Level == Level.Info)
            {
                level = DebugInfoType.INFO;
            }
            else if (loggingEvent.Level == Level.Error)
            {
                level = DebugInfoType.ERROR;
            }
            else
                level = DebugInfoType.WARNING;

            // The comparison uses the enum's underlying order, so an event at exactly the
            // configured level is kept. Fatal and any other unlisted level reach this point as
            // WARNING.
            if (!(level < GeneralConfig.LogLevel))
            {
                CommonLog log = new CommonLog(level, loggingEvent.RenderedMessage);
                BindingHelper.Instance.AddLog(log);
            }
            
        }
    }
}
