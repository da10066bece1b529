/*
 * An Exception subtype with only a parameterless constructor and the serialization constructor,
 * which passes info and context to Exception.
 */
using System;
using System.Runtime.Serialization;

namespace RuntimeSupport
{
	[Serializable]
	internal class OpenMPWithMultipleAppdomainsException : Exception
	{
		protected OpenMPWithMultipleAppdomainsException(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
		}

		public OpenMPWithMultipleAppdomainsException()
		{
		}
	}
}
