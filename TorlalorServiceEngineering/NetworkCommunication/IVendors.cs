namespace Torlalor.ServiceEngineering.NetworkCommunication
{
    /// <summary>
    /// Represent vendors and info about them.
    /// </summary>
	public interface IVendors
	{
        /// <summary>
        /// Provides getter for an array of vendors
        /// </summary>
        IVendor[] Vendors { get; }
	}
}
