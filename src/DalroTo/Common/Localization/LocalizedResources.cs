/*
 * Keeps one ResourceManager per managed thread in a static dictionary guarded by a shared lock,
 * and serves strings and objects from the calling thread's entry. Initialize stores an entry for
 * the current thread. GetString and GetObject read that entry through GetResourceStream, and
 * Cleanup releases and removes it. Each thread must therefore call Initialize before its own
 * lookups; a thread without an entry gets an empty string or null. ResString and ResObject take
 * their value once, at construction, on the constructing thread.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Resources;
using System.Threading;
using DalroTo.Common.Logging;

// LocalizedResources class (header)
namespace DalroTo.Common.Localization
{
    public class LocalizedResources : IDisposable
    {
        //Defines
        protected static Dictionary<int, ResourceManager> resources = new Dictionary<int, ResourceManager>();

        /// <summary>
        /// A single boxed object shared by every lock in this class, so reads and writes of the
        /// dictionary never overlap.
        /// </summary>
        protected static ValueType lockObject = (byte)0;

        // Method    : Initialize
        // Parameter : strResourceFile
        // Reason    : Set ResourceBinFiles
        public static bool Initialize(string strResourceFile)
        {            
            if (string.IsNullOrEmpty(strResourceFile))
            {
                return false;
            }

            // Resources are looked up in the assembly whose method called Initialize, not in this
            // one.
            System.Reflection.Assembly assembly = System.Reflection.Assembly.GetCallingAssembly();
            ResourceManager rmNewResources = new ResourceManager(strResourceFile, assembly);
            if (rmNewResources == null)
            {
                return false;
            }

            lock (lockObject)
            {
                // The indexer replaces any manager stored earlier on the same thread instead of
                // throwing on a duplicate key.
                resources[Thread.CurrentThread.ManagedThreadId] = rmNewResources;
            }

            return true;
        }

        // Method     : Cleanup
        // Parameters : y.A.
        // Reason     : Cleanup all Resource Objects
        public static void Cleanup()
        {
            ResourceManager resourceManager = null;
            lock (lockObject)
            {
                // A thread with no entry, or one already cleaned up, makes Cleanup a no-op.
                if (!resources.TryGetValue(Thread.CurrentThread.ManagedThreadId, out resourceManager))
                {
                    return;
                }

                resourceManager.ReleaseAllResources();
                resources.Remove(Thread.CurrentThread.ManagedThreadId);
            }
        }

        //Get strings from the resource file
        public static String GetString(String strIdentifier)
        {
            if (strIdentifier == null)
            {
                return string.Empty;
            }

            ResourceManager resourceManager = GetResourceStream();
            if (resourceManager == null)
            {
                return string.Empty;
            }

            try
            {
                // Resource text holding the two characters backslash and n is turned into line
                // breaks, so "A\nB" becomes two lines. A missing key makes GetString return null,
                // and Replace then throws; the catch logs this and the method returns an empty
                // string.
                return resourceManager.GetString(strIdentifier).Replace("\\n", Environment.NewLine);
            }
            catch (System.Exception e)
            {
                DbgLog.GetInstance().Log(DbgLog.LogLevel.Error, "LocalizedResources.cpp", 81, "Loading string resource '{0}' failed with error '{1}'.", strIdentifier, e.Message);
            }

            return string.Empty;
        }

        //Get objects from the resource file
        public static object GetObject(String strIdentifier)
        {
            if (strIdentifier == null)
            {
                return null;
            }

            ResourceManager resourceManager = GetResourceStream();
            if (resourceManager == null)
            {
                return null;
            }

            try
            {
                // A missing key gives null without throwing. Exceptions from the manager are
                // logged and also give null.
                return resourceManager.GetObject(strIdentifier);
            }
            catch (System.Exception e)
            {
                DbgLog.GetInstance().Log(DbgLog.LogLevel.Error, "LocalizedResources.cpp", 106, "Loading resource '{0}' failed with error '{1}'.", strIdentifier, e.Message);
            }

            return null;
        }

        protected LocalizedResources() 
        {
        }

        private void ReleaseManaged()
        {
        }

        // Gets the base ResourceManager from the dictionary
        protected static ResourceManager GetResourceStream()
        {
            ResourceManager resourceManager = null;
            lock (lockObject)
            {
                // The lock covers only the lookup; the manager is used outside it.
                if (!resources.TryGetValue(Thread.CurrentThread.ManagedThreadId, out resourceManager))
                {
                    return null;
                }
            }

            return resourceManager;
        }

        // Method    : Dispose
        // Parameter : y.A.
        // Reason    : Clean up all resources.
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                ReleaseManaged();
            }
        }
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }

    public class ResString
    {
        protected string strResString;
        public string ResContent
        {
            get
            {
                return strResString;
            }
        }

        public ResString(string strIdentifier)
        {
            // The string is resolved here, so a later Initialize or culture change does not alter
            // ResContent.
            strResString = LocalizedResources.GetString(strIdentifier);
        }
    }

    public class ResObject
    {
        protected Object resObject;
        public Object ResContent
        {
            get
            {
                return resObject;
            }
        }

        public ResObject(string strIdentifier)
        {
            resObject = LocalizedResources.GetObject(strIdentifier);
        }
    }
}
