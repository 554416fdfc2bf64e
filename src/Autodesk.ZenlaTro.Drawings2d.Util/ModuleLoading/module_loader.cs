/*
 * Reports failures while loading a module, and runs registered cleanup handlers when the domain
 * unloads or the process exits. One exception type carries a second exception raised while the
 * first was being handled, and it keeps both through serialization and ToString.
 * ModuleUninitializer's static constructor creates a single instance, and that instance's
 * constructor subscribes one handler to both shutdown events. AddHandler pushes handlers under a
 * shared lock, and SingletonDomainUnload later runs them under the same lock.
 */
using System;
using System.Collections;
using System.Runtime.CompilerServices;
using System.Runtime.ConstrainedExecution;
using System.Security;
using System.Security.Permissions;
using System.Threading;
using System.Runtime.Serialization;

namespace ModuleLoading
{
    [Serializable]
    internal class ModuleLoadException : Exception
    {
        
        public const string Nested = "A nested exception occurred after the primary exception that caused the C++ module to fail to load.\n";

        protected ModuleLoadException(SerializationInfo info, StreamingContext context) : base(info, context) { }
        public ModuleLoadException(string message, Exception innerException) : base(message, innerException) { }
        public ModuleLoadException(string message) : base(message) { }
    }

    /// <summary>
    /// Carries two failures: the primary one as InnerException, and one raised while handling it as
    /// NestedException.
    /// </summary>
    [Serializable]
    internal class ModuleLoadExceptionHandlerException : ModuleLoadException
    {
        private Exception nestedException;

        private const string formatString = "\n{0}: {1}\n--- Start of primary exception ---\n{2}\n--- End of primary exception ---\n\n--- Start of nested exception ---\n{3}\n--- End of nested exception ---\n";
        #region Deserialization/Serialization Methods
        protected ModuleLoadExceptionHandlerException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
            // Reads the nested exception under the same "NestedException" key that GetObjectData
            // writes, so the two keys must stay identical for a round trip to work.
            NestedException = (Exception)info.GetValue("NestedException", typeof(Exception));
            GC.KeepAlive(this);
        }

        [SecurityCritical]
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue("NestedException", NestedException, typeof(Exception));
            GC.KeepAlive(this);
        }
        #endregion
        public ModuleLoadExceptionHandlerException(string message, Exception innerException, Exception nestedException) : base(message, innerException)
        {
            NestedException = nestedException;
        }
        #region Property Accessors
        public Exception NestedException { get { return nestedException; } set { nestedException = value; } }
        #endregion
        /// <summary>
        /// Builds the text from formatString: the type name and message, then the primary and
        /// nested exceptions in marked sections. Any null part becomes an empty string.
        /// </summary>
        public override string ToString()
        {
            string innerExceptionString;
            string nestedExceptionString;

            if (InnerException != null)
                innerExceptionString = InnerException.ToString();
            else
                innerExceptionString = String.Empty;

            if (NestedException != null)
                nestedExceptionString = NestedException.ToString();
            else
                nestedExceptionString = String.Empty;

            // these should just basically never be null
            Object[] args = new Object[4];
            args[0] = GetType();
            if (Message != null)
                args[1] = Message;
            else
                args[1] = String.Empty;
            args[2] = innerExceptionString;
            args[3] = nestedExceptionString;

            String result = String.Format(formatString, args);
            GC.KeepAlive(this);
            return result;
        }
    }

    internal class ModuleUninitializer : Stack
    {
        /// <summary>
        /// Shared by AddHandler and SingletonDomainUnload, so no handler can be pushed while the
        /// stack is being run.
        /// </summary>
        private static Object @lock;
        internal static ModuleUninitializer _ModuleUninitializer;

        [SecuritySafeCritical]
        internal void AddHandler(EventHandler handler)
        {
            bool bLockTaken = false;
            RuntimeHelpers.PrepareConstrainedRegions();
            try
            {
                RuntimeHelpers.PrepareConstrainedRegions();
                try
                {}
                finally
                {
                    // Monitor.Enter sets the flag only once the lock is held, so the outer finally
                    // releases the lock only when it was actually taken.
                    Monitor.Enter(@lock, ref bLockTaken);
                }

                // we should have a CER
                RuntimeHelpers.PrepareDelegate(handler);
                Push(handler);
            }
            finally
            {
                if (bLockTaken)
                    Monitor.Exit(@lock);
            }
        }

        [SecurityCritical]
        static ModuleUninitializer()
        {
            // The lock is created before the instance, so it exists before any handler can be
            // added.
            @lock = new Object();
            _ModuleUninitializer = new ModuleUninitializer();
        }

        [SecuritySafeCritical]
        private ModuleUninitializer()
        {
            // One delegate serves both events, so the same handlers run whether the domain unloads
            // or the process exits.
            EventHandler handler = new EventHandler(SingletonDomainUnload);
            AppDomain.CurrentDomain.DomainUnload += handler;
            AppDomain.CurrentDomain.ProcessExit += handler;
        }

        [PrePrepareMethod]
        [SecurityCritical]
        private void SingletonDomainUnload(Object source, EventArgs arguments)
        {
            bool lockTaken = false;
            RuntimeHelpers.PrepareConstrainedRegions();

            try
            {
                RuntimeHelpers.PrepareConstrainedRegions();
                try
                {}
                finally
                {
                    Monitor.Enter(@lock, ref lockTaken);
                }

                // A Stack enumerates from the top, so handlers run in reverse order of
                // registration. They stay on the stack afterwards.
                foreach (EventHandler handler in this)
                    handler(source, arguments); // must be a CER and not allow catch filters

            }
            finally
            {
                if (lockTaken)
                    Monitor.Exit(@lock);
            }
        }
    }
}
