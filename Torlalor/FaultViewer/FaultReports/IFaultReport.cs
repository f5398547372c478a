namespace Torlalor.FaultViewer.FaultReports
{
    using Torlalor.ServiceEngineering.FaultProcessing;

    /// <summary>
    /// Provides interface for fault report.
    /// </summary>
    public interface IFaultReport
    {
        /// <summary>
        /// It creates the fault report.
        /// </summary>
        /// <param name="faultModel">
        /// fault model.
        /// </param>  
        void Create(IFaultModel faultModel);
    }
}
