using System;

namespace Torlalor.ServiceEngineering.FaultProcessing
{
	/// <summary>
	/// An exceptional condition thrown when a comparison is attempted between 
	/// faults whose sources belong to different network protocols.
	/// </summary>
    public sealed class FaultSourceMismatchException : ApplicationException
    {
        /// <summary>
        /// Only the four-argument constructor sets these; the other constructors leave both at the
        /// enum's zero value.
        /// </summary>
        private FaultSource expected;
        private FaultSource actual;
		
		/// <summary>
		/// Initializes a new instance of the <c>FaultSourceMismatchException</c> class.
		/// </summary>
        public FaultSourceMismatchException()
		{
		}
		
		/// <summary>
		/// Initializes a new instance of the <c>FaultSourceMismatchException</c> class.
		/// </summary>
		/// <param name="message">Message describing the error that is generating this exception.</param>
        public FaultSourceMismatchException(string message) : base(message)
		{
		}
		
		/// <summary>
		/// Initializes a new instance of the <c>FaultSourceMismatchException</c> class with
		/// a specified error message and a reference to the inner exception that is 
		/// the cause of this exception.
		/// </summary>
        public FaultSourceMismatchException(string message, Exception innerException) : base(message, innerException)
		{
		}

        /// <summary>
        /// Initializes a new instance of the <c>FaultSourceMismatchException</c> class.
        /// </summary>
        public FaultSourceMismatchException(FaultSource expected, FaultSource actual, string message, Exception innerException) : base(message, innerException)
        {
            // Assigned after the base constructor has stored the message and the inner exception.
            this.expected = expected;
            this.actual = actual;
        }

        /// <summary>
        /// Gets the expected value.
        /// </summary>
        public FaultSource Expected
        {
            // Returns the zero value of FaultSource unless the four-argument constructor was used.
            get { return expected; }
        }

        /// <summary>
        /// Gets the actual value.
        /// </summary>
        public FaultSource Actual
        {
            get { return actual; }
        }
	}
}
