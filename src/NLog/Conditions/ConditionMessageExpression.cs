namespace NLog.Conditions
{
    /// <summary>
    /// Condition message text (represents the message text embedded in condition expression).
    /// </summary>
    internal sealed class ConditionMessageExpression : ConditionExpression
    {
        public ConditionMessageExpression()
        {
        }

        /// <summary>
        /// Returns the message after formatting, not the raw format string with its parameters.
        /// </summary>
        public override object Evaluate(LogEventInfo context)
        {
            return context.FormattedMessage;
        }

        public override string ToString()
        {
            return "message";
        }
    }
}
