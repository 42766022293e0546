/*
 * Keeps one process-wide stack of EventHandler callbacks and runs them when the application domain
 * unloads or the process exits. The static constructor creates the lock and then the single
 * instance, whose constructor subscribes RunHandlers to both events. Register pushes handlers and
 * RunHandlers invokes them, both under the same lock.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Security.Permissions;
using System.Security.Principal;
using System.Security;
using System.Threading;
using System.Runtime.CompilerServices;
using System.Runtime.ConstrainedExecution;

namespace Shutdown
{
    internal class ShutdownHandlerStack : Stack
    {
        private static Object lockObject;
        internal static ShutdownHandlerStack Instance;

        [System.Security.SecuritySafeCritical]
        internal void Register(EventHandler handler)
        {
            bool lockTaken = false;
            RuntimeHelpers.PrepareConstrainedRegions();
            try
            {
                RuntimeHelpers.PrepareConstrainedRegions();
                // Entering inside the try with lockTaken means the finally releases the lock only
                // if it was actually acquired.
                Monitor.Enter(lockObject, ref lockTaken);
                // Prepares the handler's code in advance, so calling it during shutdown needs no
                // further preparation.
                RuntimeHelpers.PrepareDelegate(handler);
                Push(handler);
            }
            finally
            {
                if (lockTaken) Monitor.Exit(lockObject);
            }
        }

        [SecurityCritical]
        static ShutdownHandlerStack() {
            // The lock is created before the instance, so it exists before any Register call can
            // use it.
            lockObject = new Object();
            Instance = new ShutdownHandlerStack();
        }

        [System.Security.SecuritySafeCritical]
        private ShutdownHandlerStack()
        {
            EventHandler handler = new EventHandler(RunHandlers);

            AppDomain.CurrentDomain.DomainUnload += handler;
            AppDomain.CurrentDomain.ProcessExit += handler;
        }


        [PrePrepareMethod]
        [SecurityCritical]
        private void RunHandlers(Object sender, EventArgs e)
        {
            bool lockTaken = false;
            RuntimeHelpers.PrepareConstrainedRegions();
            try
            {
                RuntimeHelpers.PrepareConstrainedRegions();
                Monitor.Enter(lockObject, ref lockTaken);
                // A Stack enumerates from the top, so the last handler registered runs first.
                foreach (EventHandler handler in this)
                {
                    handler(sender, e);
                }
            }
            finally
            {
                if (lockTaken) Monitor.Exit(lockObject);
            }
        }
    }
}
