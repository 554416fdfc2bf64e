/*
 * Keeps a stack of shutdown handlers behind one static instance, which the static constructor
 * creates and which subscribes to the domain-unload and process-exit events. AddHandler pushes
 * under a lock. When either event fires, every handler runs under the same lock, newest first,
 * because a Stack enumerates from the top.
 */
using System;
using System.Collections;
using System.Runtime.CompilerServices;
using System.Runtime.ConstrainedExecution;
using System.Security;
using System.Threading;

namespace ModuleLoading;

internal class ModuleUninitializer : Stack
{
	private static object @lock = new object();

	internal static ModuleUninitializer _ModuleUninitializer;

	[SecuritySafeCritical]
	internal void AddHandler(EventHandler handler)
	{
		bool lockTaken = false;
		try
		{
			Monitor.Enter(@lock, ref lockTaken);
			// Asks the runtime to prepare the handler's code before shutdown calls it.
			RuntimeHelpers.PrepareDelegate(handler);
			Push(handler);
		}
		finally
		{
			if (lockTaken)
			{
				Monitor.Exit(@lock);
			}
		}
	}

	[SecurityCritical]
	static ModuleUninitializer()
	{
		_ModuleUninitializer = new ModuleUninitializer();
	}

	[SecuritySafeCritical]
	private ModuleUninitializer()
	{
		EventHandler unloadHandler = SingletonDomainUnload;
		AppDomain.CurrentDomain.DomainUnload += unloadHandler;
		AppDomain.CurrentDomain.ProcessExit += unloadHandler;
	}

	[PrePrepareMethod]
	[SecurityCritical]
	private void SingletonDomainUnload(object source, EventArgs arguments)
	{
		bool lockTaken = false;
		try
		{
			Monitor.Enter(@lock, ref lockTaken);
			IEnumerator enumerator = GetEnumerator();
			try
			{
				// Handlers stay on the stack after they run, so each event that fires runs the
				// whole set again.
				while (enumerator.MoveNext())
				{
					((EventHandler)enumerator.Current)(source, arguments);
				}
			}
			finally
			{
				(enumerator as IDisposable)?.Dispose();
			}
		}
		finally
		{
			if (lockTaken)
			{
				Monitor.Exit(@lock);
			}
		}
	}
}
