/*
 * Defines a serializable exception hierarchy: one base type with the usual message,
 * inner-exception and serialization constructors, and two subtypes, so callers can catch a
 * specific case or all of them through the base.
 */
namespace VoiceElements.Common
{
	[System.Serializable()]
	public class ElementsException : System.Exception, System.Runtime.Serialization.ISerializable
	{
		public ElementsException()
		{
		}

		public ElementsException(string message)
			: base(message)
		{
		}

		public ElementsException(string message, System.Exception innerException)
			: base(message, innerException)
		{
		}

		/// <summary>
		/// Runtime serialization calls this to rebuild the exception; the base constructor restores
		/// message and inner exception.
		/// </summary>
		protected ElementsException(System.Runtime.Serialization.SerializationInfo si, System.Runtime.Serialization.StreamingContext context)
			: base(si, context)
		{
		}
	}

	/// <summary>
	/// Unlike its base, this type and the next offer no inner-exception constructor.
	/// </summary>
	[System.Serializable()]
	public class HangupException : ElementsException
	{
		public HangupException()
		{
		}

		public HangupException(string message)
			: base(message)
		{
		}

		protected HangupException(System.Runtime.Serialization.SerializationInfo si, System.Runtime.Serialization.StreamingContext context)
			: base(si, context)
		{
		}
	}

	[System.Serializable()]
	public class AuthorizationException : ElementsException
	{
		public AuthorizationException()
		{
		}

		public AuthorizationException(string message)
			: base(message)
		{
		}

		protected AuthorizationException(System.Runtime.Serialization.SerializationInfo si, System.Runtime.Serialization.StreamingContext context)
			: base(si, context)
		{
		}
	}

}
