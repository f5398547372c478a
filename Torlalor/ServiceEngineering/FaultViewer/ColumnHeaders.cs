/*
 * Defines fourteen column identifiers and the delegate signature that reset handlers must match.
 */
namespace Torlalor.ServiceEngineering.FaultViewer
{
	#region Enums


	public enum ColumnName
	{
		/// <summary>
		/// With no explicit values, members count up from 0 here to FailureMode at 13.
		/// </summary>
		DeviceImage,
		OC,
		Text,
		Lamp1,
		Lamp2,
		Lamp3,
		Lamp4,
		ResetButton,
		ActiveFaults,
		InactiveFaults,
		Address,
		ActiveInactive,
		FaultCode,
		FailureMode
	}

	#endregion
	
	
	#region Delegates

	public delegate void ResetEvent(
		object sender,
		ResetEventArgs eventArgs);
	
	#endregion
}
