/*
 * Defines one exception type that adds nothing to ApplicationException but its own name, so
 * callers can catch it apart from other failures.
 */
using System;

namespace Torlalor.ServiceEngineering.NetworkCommunication
{
	#region Fault Component Exception

	public class FaultComponentException : ApplicationException
	{
		public FaultComponentException ()
		{
		}

		public FaultComponentException (string message) : base (message)
		{
      	}

		public FaultComponentException(string message, Exception innerException)
			: base(message, innerException)
		{
		}
	}

	#endregion
}
