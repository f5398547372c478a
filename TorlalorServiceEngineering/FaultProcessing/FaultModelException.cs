using System;

namespace Torlalor.ServiceEngineering.FaultProcessing
{
	/// <summary>
	/// Thrown for any exception in the FaultModel assembly that reaches the assembly's boundary.
	/// </summary>
    public sealed class FaultModelException : ApplicationException
	{
		/// <summary>
		/// Initializes a new instance of the <c>FaultModelException</c> class.
		/// </summary>
        public FaultModelException()
		{
		}

		/// <summary>
		/// Initializes a new instance of the <c>FaultModelException</c> class.
		/// </summary>
		/// <param name="message">Message describing the error that is generating this exception.</param>
        public FaultModelException(string message) : base(message)
		{
		}

		/// <summary>
		/// Initializes a new instance of the <c>FaultModelException</c> class with
		/// a specified error message and a reference to the inner exception that is 
		/// the cause of this exception.
		/// </summary>
        public FaultModelException(string message, Exception innerException) : base(message, innerException)
		{
		}
	}
}
