/*
 * Defines the exceptions raised when a native module fails to load: a base type with message,
 * inner-exception and serialization constructors, and a derived type that also carries a nested
 * exception raised while the primary one was handled. The derived type writes that exception under
 * a fixed key when serialized, reads it back in its serialization constructor, and prints both the
 * inner and the nested exception in ToString.
 */
using System;
using System.Runtime.Serialization;

namespace ModuleLoading
{
	/// <summary>
	/// Raised when a native module fails to load.
	/// </summary>
	[Serializable]
	internal class ModuleLoadException : Exception
	{
		/// <summary>
		/// Text describing a nested exception that followed the primary one.
		/// </summary>
		public const string Nested = "A nested exception occurred after the primary exception that caused " +
									 "the C++ module to fail to load.\n";

		/// <summary>
		/// Initializes a new instance of the <see cref="ModuleLoadException" /> class.
		/// </summary>
		protected ModuleLoadException(SerializationInfo info, StreamingContext context) :
			base(info, context)
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="ModuleLoadException" /> class.
		/// </summary>
		public ModuleLoadException(string message, Exception innerException) :
			base(message, innerException)
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="ModuleLoadException" /> class.
		/// </summary>
		public ModuleLoadException(string message) :
			base(message)
		{
		}
	}

	/// <summary>
	/// A module load exception that also carries a nested exception raised
	/// while handling the primary one.
	/// </summary>
	[Serializable]
	internal class ModuleLoadExceptionHandlerException : ModuleLoadException
	{
		/// <summary>
		/// The format of the string representation of this exception.
		/// </summary>
		private const String formatString = "\n{0}: {1}"
											+ "\n--- Start of primary exception ---"
											+ "\n{2}"
											+ "\n--- End of primary exception ---"
											+ "\n"
											+ "\n--- Start of nested exception ---"
											+ "\n{3}"
											+ "\n--- End of nested exception ---\n";

		/// <summary>
		/// The nested exception the instance of this class is wrapping.
		/// </summary>
		private Exception nestedEx;

		/// <summary>
		/// Initializes a new instance of the <see cref="ModuleLoadExceptionHandlerException" /> 
		/// class.
		/// </summary>
		/// <param name="info">The info.</param>
		/// <param name="context">The context.</param>
		protected ModuleLoadExceptionHandlerException(SerializationInfo info, StreamingContext context) :
			base(info, context)
		{
			// The key must match the one GetObjectData writes; GetValue throws a
			// SerializationException when the key is absent.
			this.NestedException = (Exception) info.GetValue("NestedException", typeof(Exception));

			GC.KeepAlive(this);
			return;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="ModuleLoadExceptionHandlerException" /> 
		/// class.
		/// </summary>
		/// <param name="message">The message.</param>
		/// <param name="innerException">The inner exception.</param>
		/// <param name="nestedException">The nested exception.</param>
		public ModuleLoadExceptionHandlerException(string message, Exception innerException, Exception nestedException) :
			base(message, innerException)
		{
			// May be null; both ToString and GetObjectData accept a null nested exception.
			NestedException = nestedException;
		}

		/// <summary>
		/// Gets or sets the nested exception this exception is wrapping.
		/// </summary>
		/// <value>The nested exception</value>
		public Exception NestedException
		{
			set { this.nestedEx = value; }
			get { return this.nestedEx; }
		}

		/// <summary>
		/// Returns the <see cref="string" /> representation of the current <see cref="Exception"/>.
		/// </summary>
		/// <returns>A <see cref="string" /> representation of the current <see cref="Exception"/>.</returns>
		public override string ToString()
		{
			object[] args;
			string nestedExString;
			string innerExString;
			
			// A missing inner or nested exception prints as an empty block rather than failing.
			if (base.InnerException != null)
			{
				innerExString = base.InnerException.ToString();
			}
			else
			{
				innerExString = String.Empty;
			}
			
			if (NestedException != null)
			{
				nestedExString = NestedException.ToString();
			}
			else
			{
				nestedExString = String.Empty;
			}
			
			args = new object[4];
			
			// GetType returns the runtime type, so an instance of a derived class prints its own
			// type name.
			args[0] = base.GetType();
			args[1] = (this.Message != null) ? this.Message : String.Empty;
			args[2] = (innerExString != null) ? innerExString : String.Empty;
			args[3] = (nestedExString != null) ? nestedExString : String.Empty;
			
			// Fills the template in order: type, message, the inner exception as the primary
			// block, then the nested exception; with message "load failed" and neither exception
			// set, the output is the type name, a colon and "load failed", followed by two empty
			// delimited blocks.
			string outString = String.Format(formatString, args);
			
			GC.KeepAlive(this);
			return outString;
		}

		/// <summary>
		/// When overridden in a derived class, sets the <see cref="SerializationInfo" /> with information about the 
		/// exception.
		/// </summary>
		/// <param name="info">The <see cref="SerializationInfo" /> that holds the serialized object data about the 
		/// exception being thrown.</param>
		/// <param name="context">The <see cref="StreamingContext" /> that contains contextual information about the 
		/// source or destination.</param>
		/// <exception cref="T:System.ArgumentNullException">The <paramref name="info" /> parameter is a null 
		/// reference. </exception>
		[System.Security.SecurityCriticalAttribute]
		public override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			// Base data is written first, so the base serialization constructor can restore the
			// standard fields; the nested exception is then added under the key the constructor
			// reads, and a null value is stored as it is.
			base.GetObjectData(info, context);
			
			info.AddValue("NestedException", NestedException, typeof(Exception));
			
			GC.KeepAlive(this);
			return;
		}
	}
}
