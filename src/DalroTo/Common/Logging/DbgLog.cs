/*
 * Loads the NLog library by reflection from the calling assembly's folder and passes formatted
 * messages to its loggers, so the program needs no compile-time reference to it. One shared
 * instance exists from type load with every member null. Initialize must succeed once before
 * anything is written; until then each logging call returns without output. Initialize caches the
 * reflected GetLogger method and the five level methods, and GetLogger adds one logger object per
 * name on first use. Log and the level methods follow the same path: under the instance lock they
 * look up the logger, format the text, invoke the level method and swallow any exception.
 */
using System;
using System.Reflection;
using System.Windows.Forms;
using System.Collections.Generic;

namespace DalroTo.Common.Logging
{
    /// <summary>
    /// DbgLog 클래스를 구성하는
    /// </summary>
    public class DbgLog : IDisposable
    {
        /// <summary>
        /// Log Level enum 정의
        /// <remarks>
        /// log level design 참조 - http://nlog-project.org/wiki/Log_levels
        /// </remarks>
        /// </summary>
        public enum LogLevel : ushort
        {
            /// <summary>
            /// The numeric values are used directly as indexes into methodInfos, where slots 1 to 5
            /// hold the matching logger methods, so renumbering them breaks dispatch; for example,
            /// Trace = 1 invokes methodInfos[1], which is the Trace method.
            /// </summary>
            Fatal   = 5,
            Error   = 4,
            Warning = 3,
            Info    = 2,
            Trace   = 1
        }

        /// <summary>
        /// These names are used to find the library file and its types and methods by reflection;
        /// changing one makes the matching lookup in Initialize fail, and the instance then stays
        /// uninitialized.
        /// </summary>
        protected static String NLogFileName        = "NLog.dll";
        protected static String NLogMgrName         = "NLog.LogManager";
        protected static String NLoggerName         = "NLog.Logger";
        protected static String NLogGetLoggerMethod = "GetLogger";
        protected static String NLogTraceMethod     = "Trace";
        protected static String NLogInfoMethod      = "Info";
        protected static String NLogWarningMethod   = "Warn";
        protected static String NLogErrorMethod     = "Error";
        protected static String NLogFatalMethod     = "Fatal";
        /// <summary>
        /// This logger name is used when a caller passes a null or empty name, and it is the one
        /// requested during Initialize to confirm that the library works.
        /// </summary>
        protected static String NLogDefLoggerName   = "TPLogger";

        /// <summary>
        /// The instance is created during type initialization, so it exists before any Initialize
        /// call, but with all members null.
        /// </summary>
        protected static DbgLog m_Instance = new DbgLog();
        protected Assembly                          nlogLib;
        /// <summary>
        /// Index 0 holds the static GetLogger method, and indexes 1 to 5 hold the logger instance
        /// methods in LogLevel order.
        /// </summary>
        protected MethodInfo[]                      methodInfos;
        /// <summary>
        /// Holds logger objects keyed by name; null means the instance is not initialized, which
        /// turns every logging call into a no-op.
        /// </summary>
        protected Dictionary<String, Object>        loggerMap;

        /// <summary>
        /// DbgLog 클래스의 singleton instance인 m_Instance를 리턴한다.
        /// </summary>
        /// <remarks>
        /// 이 메서드는 현재 프로세스 load 이후 가장 처음 호출된 instance를 리턴하게 되는데
        /// 현재 DbgLog 클래스는 CPP 중심의 환경에서 singleton이 아닌 new library instance 개념을 
        /// 임시로 구현함에 따라 동시 instance 호출상황에 대해 고려하지 않음을 명심하자.
        /// 추후 매우 중요한 이슈이므로 동시 instance 사용이 가능할 수 있도록 개선작업 필요.
        /// </remarks>
        /// <returns>미리 정의된 디버그클래스의 singleton 인스턴스 이다.</returns>
        static public DbgLog GetInstance() 
        { 
            return m_Instance; 
        }

        /// <summary>
        /// DbgLog 클래스의 instance에 대한 생성 및 초기화를 담당하며
        /// 최초로 사용하는 process에서 반드시 호출해야 한다.
        /// </summary>
        public void Initialize()
        {
            // Serializes with the logging methods, which lock the same instance.
            lock (this)
            {
                // Clears any earlier state first, so calling Initialize again reloads from scratch
                // and a failure leaves nothing half-set.
                InitMembers();

                try
                {
                    // The library is expected beside the calling assembly, so "C:\App\Print.exe"
                    // becomes "C:\App\NLog.dll". Only the platform's directory separator counts,
                    // and a path with none past the first character gives up.
                    String nlogLibraryPathName = Assembly.GetCallingAssembly().Location;
                    Int32  lastIndexPos = nlogLibraryPathName.LastIndexOf(System.IO.Path.DirectorySeparatorChar);

                    if ( lastIndexPos > 0 )
                    {
                        nlogLibraryPathName = nlogLibraryPathName.Substring(0, lastIndexPos + 1);
                        nlogLibraryPathName = nlogLibraryPathName + NLogFileName;
                    }
                    else
                    {
                        InitMembers();
                        return;
                    }
                    
                    // Loads the library by absolute path; GetModule and GetType then look up the
                    // fixed names, and a missing file, module or type throws or yields null, which
                    // ends in the catch below.
                    nlogLib = Assembly.LoadFile(nlogLibraryPathName);
                    Module nlogModule = nlogLib.GetModule(NLogFileName);
                    Type logMgrType = nlogModule.GetType(NLogMgrName);
                    Type loggerType = nlogModule.GetType(NLoggerName);

                    methodInfos = new MethodInfo[6];
                    // Selects only the overloads that take exactly one String, so the formatted
                    // message is passed as a single argument.
                    Type[] typeArray = { typeof(String) };
                    methodInfos[0] = logMgrType.GetMethod(NLogGetLoggerMethod, typeArray);
                    methodInfos[1] = loggerType.GetMethod(NLogTraceMethod, typeArray);
                    methodInfos[2] = loggerType.GetMethod(NLogInfoMethod, typeArray);
                    methodInfos[3] = loggerType.GetMethod(NLogWarningMethod, typeArray);
                    methodInfos[4] = loggerType.GetMethod(NLogErrorMethod, typeArray);
                    methodInfos[5] = loggerType.GetMethod(NLogFatalMethod, typeArray);

                    Object[] parameters = { NLogDefLoggerName };
                    // GetLogger is static, so it is invoked with a null target.
                    Object tempLogger = methodInfos[0].Invoke(null, parameters);

                    // if default logger obtain fails... try again the very next time.     
                    if (tempLogger == null)
                    {
                        InitMembers();
                        return;
                    }

                    // The map is set only after the default logger is obtained, so a non-null map
                    // means methodInfos is fully filled.
                    loggerMap = new Dictionary<String, Object>(1);
                    loggerMap[NLogDefLoggerName] = tempLogger;
                    
                    return;
                }
                catch (Exception)
                {
                    // Any load or reflection failure leaves the instance uninitialized, and
                    // logging then returns silently.
                    InitMembers();
                    return;
                }
            }
        }

        /// <summary>
        /// Writes through the logger named by strFileName and prefixes the file and line;
        /// Log(LogLevel.Info, "a.cs", 10, "x={0}", 5) sends "a.cs:10 x=5" to the Info method of
        /// logger "a.cs".
        /// </summary>
        public void Log(LogLevel level, String strFileName, Int32 lineNumber, String strMessage, params Object[] args)
        {
            lock (this)
            {
                Object tempLogger = GetLogger(strFileName);

                if (tempLogger == null) return;

                // Rejects values cast from outside 1 to 5, such as (LogLevel)0, which would
                // otherwise index the GetLogger slot or run past the array.
                if (level < LogLevel.Trace || level > LogLevel.Fatal) return;

                try
                {
                    // A malformed format string or a null message throws here and is dropped by
                    // the catch, so the call logs nothing.
                    String _strMessage = String.Format("{0}:{1} {2}", strFileName, lineNumber, String.Format(strMessage, args));
                    Object[] parameters = {_strMessage};
                    methodInfos[(UInt16)level].Invoke(tempLogger, parameters);
                }
                catch (Exception)
                {
                    return;
                }
            }
        }

        /// <summary>
        /// The five level methods differ only in the level they pass; unlike Log, they add no file
        /// or line prefix.
        /// </summary>
        public void Trace(String strLoggerName, String strMessage, params Object[] args)
        {
            InternalLog(LogLevel.Trace, strLoggerName, strMessage, args);
        }

        public void Info(String strLoggerName, String strMessage, params Object[] args)
        {
            InternalLog(LogLevel.Info, strLoggerName, strMessage, args);
        }
        
        public void Warn(String strLoggerName, String strMessage, params Object[] args)
        {
            InternalLog(LogLevel.Warning, strLoggerName, strMessage, args);
        }
        
        public void Error(String strLoggerName, String strMessage, params Object[] args)
        {
            InternalLog(LogLevel.Error, strLoggerName, strMessage, args);
        }

        public void Fatal(String strLoggerName, String strMessage, params Object[] args)
        {
            InternalLog(LogLevel.Fatal, strLoggerName, strMessage, args);
        }

        #region Internal Functions

        /// <summary>
        /// The constructor is protected, so outside code reaches the shared instance through
        /// GetInstance, while derived classes can still construct their own.
        /// </summary>
        protected DbgLog()
        {
            InitMembers();
        }

        private void InnerDispose()
        {
        }

        /// <summary>
        /// This is the hook of the dispose pattern; derived classes can override it to release
        /// their own resources.
        /// </summary>
        protected virtual void Dispose(Boolean disposing)
        {
            if (disposing)
            {
                InnerDispose();
            }
        }
        
        /// <summary>
        /// 클래스 멤버를 초기화 한다.
        /// </summary>
        protected void InitMembers()
        {
            nlogLib     = null;
            methodInfos = null;
            loggerMap   = null;
        }

        /// <summary>
        /// Takes no lock itself, because both callers hold the instance lock around it. Returns
        /// null before Initialize succeeds. A name seen for the first time is requested from the
        /// library and stored even when the result is null, so later calls with that name reuse the
        /// stored value without asking again.
        /// </summary>
        protected Object GetLogger(String strLoggerName)
        {
            if ( loggerMap == null ) return null;

            if ( String.IsNullOrEmpty(strLoggerName) ) strLoggerName = NLogDefLoggerName;

            Object retLogger = null;
            if ( loggerMap.ContainsKey(strLoggerName) == false )
            {
                Object[] parameters = { strLoggerName };
                retLogger = methodInfos[0].Invoke(null, parameters);
                loggerMap[strLoggerName] = retLogger;
            }
            else
            {
                retLogger = loggerMap[strLoggerName];
            }

            return retLogger;
        }

        protected void InternalLog(LogLevel level, String strLoggerName, String strMessage, params Object[] args)
        {
            lock (this)
            {
                // Follows the same path as Log, but without the file and line prefix.
                Object tempLogger = GetLogger(strLoggerName);

                if (tempLogger == null) return;

                if ((level < LogLevel.Trace) || (level > LogLevel.Fatal)) return;

                try
                {
                    Object[] parameters = { String.Format(strMessage, args) };
                    methodInfos[(UInt16)level].Invoke(tempLogger, parameters);
                }
                catch (Exception)
                {
                    return;
                }
            }
        }
        #endregion

        #region IDisposable Members

        public void Dispose()
        {
            Dispose(true);
            // Dispose leaves the loaded library and the cached loggers in place, so the shared
            // instance keeps logging afterwards.
            GC.SuppressFinalize(this);
        }

        #endregion
    }
}
