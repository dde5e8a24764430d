/*
 * Tests the condition expressions, collection and string methods of the program's own NLog build.
 * They are reached through the extern alias Program, while LogEventInfo and LayoutCollection come
 * from the plain NLog namespace. Each expression is evaluated against one fixed Warn event from
 * logger "Spooler" and also printed as text.
 */
extern alias Program;

using System;
using System.Linq;
using NLog;
using Program::NLog.Conditions;
using Xunit;

namespace FinishingDetector.Tests
{
    public class ConditionTests
    {
        /// <summary>
        /// The message is formatted with its parameter, so the message expression yields "queue A
        /// stalled".
        /// </summary>
        static readonly LogEventInfo mEvent = new LogEventInfo(LogLevel.Warn, "Spooler", null, "queue {0} stalled", new object[] { "A" });

        [Fact]
        public void ExpressionsEvaluateAgainstTheEventAndPrintTheirText()
        {
            ConditionExpression[] expressions =
            {
                new ConditionLevelExpression(), new ConditionLoggerNameExpression(), new ConditionMessageExpression(),
                new ConditionLiteralExpression(5), new ConditionLayoutExpression("${logger}: ${message}"),
                new ConditionNotExpression(new ConditionLiteralExpression(true))
            };
            // A literal evaluates to its own value, and a layout renders "${logger}: ${message}"
            // against the event. not(true) gives false.
            Assert.Equal(new object[] { LogLevel.Warn, "Spooler", "queue A stalled", 5, "Spooler: queue A stalled", false }, expressions.Select(e => e.Evaluate(mEvent)));
            // When printed, a layout is wrapped in single quotes, a boolean literal prints as
            // "True", and negation prints as not(...).
            Assert.Equal(new[] { "level", "logger", "message", "5", "'${logger}: ${message}'", "not(True)" }, expressions.Select(e => e.ToString()));
        }

        [Fact]
        public void NotCollectsTheLayoutBeneathItAndRefusesNonBooleans()
        {
            LayoutCollection layouts = new LayoutCollection();
            // PopulateLayouts passes through the negation down to the layout beneath it, adding
            // exactly one layout that keeps its source text.
            new ConditionNotExpression(new ConditionLayoutExpression("${level}")).PopulateLayouts(layouts);
            Assert.Equal("${level}", Assert.Single(layouts).Text);
            // Negation needs a boolean operand, so a string message value gives an
            // InvalidCastException.
            Assert.Throws<InvalidCastException>(() => new ConditionNotExpression(new ConditionMessageExpression()).Evaluate(mEvent));
        }

        [Fact]
        public void ConditionMethodsCompareStrings()
        {
            Assert.True(ConditionMethods.Equals2(3, 3));
            Assert.False(ConditionMethods.Equals2("a", "b"));
            Assert.True(ConditionMethods.Contains("queue stalled", "ue st"));
            // Contains matches case-sensitively, so "queue" does not contain "Queue".
            Assert.False(ConditionMethods.Contains("queue", "Queue"));
            Assert.True(ConditionMethods.StartsWith("queue", "qu"));
            Assert.True(ConditionMethods.EndsWith("queue", "ue"));
            Assert.False(ConditionMethods.EndsWith("queue", "qu"));
            Assert.Equal(5, ConditionMethods.Length("queue"));
        }

        [Fact]
        public void CollectionKeepsAndEnumeratesItsExpressions()
        {
            ConditionExpression level = new ConditionLevelExpression(), logger = new ConditionLoggerNameExpression();
            ConditionExpressionCollection collection = new ConditionExpressionCollection(new[] { level });
            collection.Add(logger);
            // The copy constructor takes over the items, so later edits to copy leave collection
            // as level, logger.
            ConditionExpressionCollection copy = new ConditionExpressionCollection(collection);
            copy.Insert(0, logger);
            // Remove takes out only level, leaving copy as logger, logger.
            copy.Remove(level);
            Assert.Equal(new[] { level, logger }, collection.Cast<ConditionExpression>());
            Assert.Equal(new[] { logger, logger }, copy.Cast<ConditionExpression>());
            Assert.Equal(1, collection.IndexOf(logger));
            Assert.False(copy.Contains(level));
        }
    }
}
