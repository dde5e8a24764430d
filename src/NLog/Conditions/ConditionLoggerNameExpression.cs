namespace NLog.Conditions
{
    /// <summary>
    /// Condition logger name expression (represents the logger that is logging an event).
    /// </summary>
    internal sealed class ConditionLoggerNameExpression : ConditionExpression
    {
        public ConditionLoggerNameExpression()
        {
        }

        /// <summary>
        /// Returns the name of the logger that produced the event, exactly as given.
        /// </summary>
        public override object Evaluate(LogEventInfo context)
        {
            return context.LoggerName;
        }

        public override string ToString()
        {
            return "logger";
        }
    }
}
