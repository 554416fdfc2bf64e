/*
 * Exception for a failure while the C++ module loads, with constructors for a message, for a
 * message plus inner exception, and for serialization. Nested holds message text for a failure
 * that follows the first one.
 */
using System;
using System.Runtime.Serialization;

namespace ModuleLoading;

[Serializable]
internal class ModuleLoadException : Exception
{
	public const string Nested = "A nested exception occurred after the primary exception that caused the C++ module to fail to load.\n";

	protected ModuleLoadException(SerializationInfo info, StreamingContext context)
		: base(info, context)
	{
	}

	public ModuleLoadException(string message, Exception innerException)
		: base(message, innerException)
	{
	}

	public ModuleLoadException(string message)
		: base(message)
	{
	}
}
