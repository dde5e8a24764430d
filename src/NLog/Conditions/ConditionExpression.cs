namespace NLog.Conditions
{
    /// <summary>
    /// Base class for representing nodes in condition expression trees.
    /// </summary>
    public abstract class ConditionExpression
    {
        /// <summary>
        /// Evaluates the expression.
        /// </summary>
        /// <param name="context">Evaluation context.</param>
        /// <returns>Expression result.</returns>
        public abstract object Evaluate(LogEventInfo context);

        /// <summary>
        /// Populates all layout objects within the current condition expression 
        /// into the specified collection.
        /// </summary>
        /// <param name="layouts">Collection to be populated.</param>
        public virtual void PopulateLayouts(LayoutCollection layouts)
        {
        }
    }
}
