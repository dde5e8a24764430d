namespace NLog.Conditions
{
    /// <summary>
    /// Condition literal (represents a string embedded in condition expression).
    /// </summary>
    internal sealed class ConditionLiteralExpression : ConditionExpression
    {
        private object _literal;

        public ConditionLiteralExpression(object literal)
        {
            _literal = literal;
        }

        /// <summary>
        /// Returns the same object for every event. No copy or conversion is made.
        /// </summary>
        public override object Evaluate(LogEventInfo context)
        {
            return _literal;
        }

        public override string ToString()
        {
            return _literal.ToString();
        }
    }
}
