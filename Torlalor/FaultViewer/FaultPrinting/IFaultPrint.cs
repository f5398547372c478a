namespace Torlalor.FaultViewer.FaultPrinting
{
    using Torlalor.ServiceEngineering.FaultProcessing;

    /// <summary>
    /// Provides interface for print fault information.
    /// </summary>
    public interface IFaultPrint
    {
        /// <summary>
        /// It prints the fault information.
        /// </summary>
        /// <param name="faultModel">
        /// faultModel to be printed.
        /// </param>
        void Print(IFaultModel faultModel);
    }
}
