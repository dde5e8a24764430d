namespace NLog.Conditions
{
    /// <summary>
    /// Condition level literal (represents a loglevel embedded in condition expression).
    /// </summary>
    internal sealed class ConditionLevelExpression : ConditionExpression
    {
        public ConditionLevelExpression()
        {
        }

        /// <summary>
        /// Returns the event's LogLevel object, not its name, so comparisons must use level values.
        /// </summary>
        public override object Evaluate(LogEventInfo context)
        {
            return context.Level;
        }

        public override string ToString()
        {
            return "level";
        }
    }
}
