/*
 * Process-wide stack of cleanup handlers that are run when the app domain unloads or the process
 * exits. The static constructor creates the single instance, and that instance's constructor
 * subscribes one method to both events. AddHandler pushes under a shared lock. On either event,
 * SingletonDomainUnload takes the same lock and invokes every handler with the event's source and
 * arguments, newest first, because a Stack enumerates from the top.
 */
namespace ModuleLoading {
    internal class ModuleUninitializer : System.Collections.Stack {
        
        internal static ModuleUninitializer _ModuleUninitializer;
        
        private static object @lock;
        
        [System.Security.SecurityCriticalAttribute()]
        static ModuleUninitializer() {
            ModuleUninitializer.@lock = new object();
            ModuleUninitializer._ModuleUninitializer = new ModuleUninitializer();
        }
        
        [System.Security.SecuritySafeCriticalAttribute()]
        private ModuleUninitializer() {
            System.EventHandler unloadHandler = null;
            unloadHandler = new System.EventHandler(this.SingletonDomainUnload);
            System.AppDomain.CurrentDomain.DomainUnload += unloadHandler;
            System.AppDomain.CurrentDomain.ProcessExit += unloadHandler;
        }
        
        [System.Security.SecuritySafeCriticalAttribute()]
        internal void AddHandler(System.EventHandler handler) {
            bool lockTaken = false;
            System.Runtime.CompilerServices.RuntimeHelpers.PrepareConstrainedRegions();
            try {
                System.Runtime.CompilerServices.RuntimeHelpers.PrepareConstrainedRegions();
                // Monitor.Enter sets lockTaken itself, so the finally block exits only when the
                // lock was actually acquired, even if Enter is interrupted.
                System.Threading.Monitor.Enter(ModuleUninitializer.@lock, ref lockTaken);
                // Prepares the delegate ahead of time, so invoking it later during unload needs no
                // JIT work inside the constrained region.
                System.Runtime.CompilerServices.RuntimeHelpers.PrepareDelegate(handler);
                this.Push(handler);
            }
            finally {
                if ((lockTaken != false)) {
                    System.Threading.Monitor.Exit(ModuleUninitializer.@lock);
                }
            }
        }
        
        [System.Security.SecurityCriticalAttribute()]
        [System.Runtime.ConstrainedExecution.PrePrepareMethodAttribute()]
        private void SingletonDomainUnload(object source, System.EventArgs arguments) {
            System.Collections.IEnumerator enumerator = null;
            System.IDisposable disposable = null;
            System.EventHandler handler = null;
            bool lockTaken = false;
            System.Runtime.CompilerServices.RuntimeHelpers.PrepareConstrainedRegions();
            try {
                System.Runtime.CompilerServices.RuntimeHelpers.PrepareConstrainedRegions();
                System.Threading.Monitor.Enter(ModuleUninitializer.@lock, ref lockTaken);
                // Enumerating does not pop, so handlers stay on the stack after they run; an
                // exception from one handler ends the loop and skips the handlers after it.
                enumerator = this.GetEnumerator();
                try {
                    for (; enumerator.MoveNext(); ) {
                        handler = ((System.EventHandler)(enumerator.Current));
                        handler.Invoke(source, arguments);
                    }
                }
                finally {
                    disposable = (enumerator as System.IDisposable);
                    if ((null != disposable)) {
                        disposable.Dispose();
                    }
                }
            }
            finally {
                if ((lockTaken != false)) {
                    System.Threading.Monitor.Exit(ModuleUninitializer.@lock);
                }
            }
        }
    }
}
