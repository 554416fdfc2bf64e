/*
 * Exception that carries two failures: the primary one as InnerException and a later one, raised
 * while the first was being handled, as NestedException. ToString prints both in marked sections,
 * and serialization stores the nested one alongside the base data so it survives a round trip.
 */
using System;
using System.Runtime.Serialization;
using System.Security;

namespace ModuleLoading;

[Serializable]
internal class ModuleLoadExceptionHandlerException : ModuleLoadException
{
	private const string formatString = "\n{0}: {1}\n--- Start of primary exception ---\n{2}\n--- End of primary exception ---\n\n--- Start of nested exception ---\n{3}\n--- End of nested exception ---\n";

	private Exception m_nestedException;

	public Exception NestedException
	{
		get
		{
			return m_nestedException;
		}
		set
		{
			m_nestedException = value;
		}
	}

	protected ModuleLoadExceptionHandlerException(SerializationInfo info, StreamingContext context)
		: base(info, context)
	{
		// Reads the key that GetObjectData writes; the two names must stay identical, or
		// SerializationInfo.GetValue throws during deserialization.
		NestedException = (Exception)info.GetValue("NestedException", typeof(Exception));
		GC.KeepAlive(this);
	}

	public ModuleLoadExceptionHandlerException(string message, Exception innerException, Exception nestedException)
		: base(message, innerException)
	{
		NestedException = nestedException;
	}

	public override string ToString()
	{
		// Missing inner or nested exceptions print as empty sections instead of failing; the four
		// values fill {0} to {3} of formatString in order: type, message, primary, nested.
		string innerText = ((base.InnerException != null) ? base.InnerException.ToString() : string.Empty);
		string nestedText = ((NestedException != null) ? NestedException.ToString() : string.Empty);
		object[] arg = new object[4]
		{
			GetType(),
			(Message != null) ? Message : string.Empty,
			(innerText != null) ? innerText : string.Empty,
			(nestedText != null) ? nestedText : string.Empty
		};
		string result = string.Format(formatString, arg);
		GC.KeepAlive(this);
		return result;
	}

	[SecurityCritical]
	public override void GetObjectData(SerializationInfo info, StreamingContext context)
	{
		base.GetObjectData(info, context);
		info.AddValue("NestedException", NestedException, typeof(Exception));
		GC.KeepAlive(this);
	}
}
