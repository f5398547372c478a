using System;

namespace Torlalor.FaultViewer.FaultApplicationController
{
    /// <summary>
    /// No valid licence was found.
    /// </summary>
    public class InvalidLicenseException : ApplicationException
    {
        public InvalidLicenseException(string message) : base(message)
        {
        }
    }

    /// <summary>
    /// The licence has expired.
    /// </summary>
    public class LicenseExpiredException : ApplicationException
    {
        public LicenseExpiredException(string message) : base(message)
        {
        }
    }

    /// <summary>
    /// No RP1210 vendor driver, or no device of the vendor, is installed.
    /// </summary>
    public class ValidateDriverInfoException : ApplicationException
    {
        public ValidateDriverInfoException(string message) : base(message)
        {
        }
    }
}
