/*
 * Inverts the boolean result of a wrapped condition expression and passes layout collection
 * through to it.
 */
using DalroTo.Common.Logging;

namespace NLog.Conditions
{
    /// <summary>
    /// Condition not expression.
    /// </summary>
    internal sealed class ConditionNotExpression : ConditionExpression
    {
        private ConditionExpression expr;

        public ConditionNotExpression(ConditionExpression expr)
        {
            this.expr = expr;
        }

        public override object Evaluate(LogEventInfo context)
        {
            // The inner result is unboxed to bool, so a null or non-bool result throws here.
            return !(bool)expr.Evaluate(context);
        }

        public override string ToString()
        {
            return "not(" + expr + ")";
        }

        public override void PopulateLayouts(LayoutCollection layouts)
        {
            expr.PopulateLayouts(layouts);
        }
    }
}
