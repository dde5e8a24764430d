using System;

namespace NLog.Conditions
{
    /// <summary>
    /// Exception during parsing of condition expression.
    /// </summary>
    [Serializable]
    public class ConditionParseException : Exception
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ConditionParseException"/> class.
        /// </summary>
        public ConditionParseException()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ConditionParseException"/> class.
        /// </summary>
        /// <param name="desc">Description of the parse exception</param>
        public ConditionParseException(string desc)
            : base(desc)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ConditionParseException"/> class.
        /// </summary>
        /// <param name="desc">Description of the parse exception</param>
        /// <param name="inner">Inner exception</param>
        public ConditionParseException(string desc, Exception inner)
            : base(desc, inner)
        {
        }

#if !WindowsCE && !SILVERLIGHT
        /// <summary>
        /// Initializes a new instance of the <see cref="ConditionParseException"/> class.
        /// </summary>
        /// <param name="info">Serialization Information</param>
        /// <param name="context">Serialization Context</param>
        protected ConditionParseException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
            : base(info, context)
        {
        }
#endif
    }
}
