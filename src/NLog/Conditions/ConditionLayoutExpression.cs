/*
 * Holds a Layout built from the text of a quoted literal in a condition and renders it against
 * each log event when evaluated.
 */
namespace NLog.Conditions
{
    /// <summary>
    /// Condition layout expression (represents a string literal embedded in condition expression).
    /// </summary>
    internal sealed class ConditionLayoutExpression : ConditionExpression
    {
        private Layout _layout;

        public ConditionLayoutExpression(string layout)
        {
            _layout = new Layout(layout);
        }

        public override object Evaluate(LogEventInfo context)
        {
            return _layout.GetFormattedMessage(context);
        }

        public override string ToString()
        {
            // Wraps the layout text in single quotes, the form it takes in condition source.
            return "'" + _layout.Text + "'";
        }

        public override void PopulateLayouts(LayoutCollection layouts)
        {
            // Forwards the call so layouts inside this literal are collected with the rest of the
            // condition.
            _layout.PopulateLayouts(layouts);
        }
    }
}
