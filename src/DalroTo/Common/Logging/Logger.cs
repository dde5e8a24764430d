/*
 * Binds one logger name to the shared DbgLog instance, so callers can log without repeating the
 * name each time. The instance is captured at construction, and each method forwards to the DbgLog
 * method of the same level. Nothing is written until that instance has been initialized, and a
 * null or empty name falls back to the default logger.
 */
using System;
using System.Diagnostics;

namespace DalroTo.Common.Logging
{
    public class Logger
    {
        /// <summary>
        /// Log 호출자 이름
        /// </summary>
        protected String loggerName;

        /// <summary>
        /// DbgLog singleton instance
        /// </summary>
        protected DbgLog logInstance;

        /// <summary>
        /// 생성자
        /// </summary>
        /// <param name="loggerName">Log 호출자 이름</param>
        public Logger(String loggerName)
        {
            this.loggerName = loggerName;
            this.logInstance = DbgLog.GetInstance();
        }

        public void Trace(String message, params Object[] args)
        {
            logInstance.Trace(loggerName, message, args);
        }

        public void Info(String message, params Object[] args)
        {
            logInstance.Info(loggerName, message, args);
        }

        public void Warn(String message, params Object[] args)
        {
            logInstance.Warn(loggerName, message, args);
        }

        public void Error(String message, params Object[] args)
        {
            logInstance.Error(loggerName, message, args);
        }

        public void Fatal(String message, params Object[] args)
        {
            logInstance.Fatal(loggerName, message, args);
        }
    }
}
