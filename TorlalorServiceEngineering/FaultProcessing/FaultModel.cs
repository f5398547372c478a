using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Torlalor.ServiceEngineering.NetworkCommunication;
using PCLConnectionWrapper;
using FaultComponentWrapper;

namespace Torlalor.ServiceEngineering.FaultProcessing
{
	/// <summary>
	/// The model class for faults. Primary class for interface with the view.
	/// </summary>
	public class FaultModel : IFaultModel
	{
		private IVendorDevice vendorDevice;

		#region Private Fields

		private FaultModelState state;
		private Dictionary<NetworkProtocol, FaultModelState> processorStates;
		private object stateLock;
		private object stateChanged;
		private DateTime lastRetrievalDateTime;
		private IDictionary<NetworkProtocol, FaultProcessor> faultProcessorMap;

		private event EventHandler<FaultUpdateEventArgs> faultUpdateEvent;
		private event EventHandler<FaultReadEventArgs> faultReadingCompleteEvent;
		private event EventHandler<FaultReadEventArgs> faultReadingStartedEvent;
		private event EventHandler<FaultResetUpdateEventArgs> faultResetUpdateEvent;
		private event EventHandler<FaultResetCompleteEventArgs> faultResetCompleteEvent;
		private event EventHandler<DeviceDetectEventArgs> deviceDetectionStartedEvent;
		private event EventHandler<DeviceDetectEventArgs> deviceDetectionEndEvent;
		private event EventHandler<ErrorEventArgs> errorEvent;

		#endregion

		#region Constructor & Destructor

		/// <summary>
		/// Keeps the model from being created without an adapter and processors.
		/// </summary>
		private FaultModel()
		{ }
		
		/// <summary>
		/// Initializes a new instance of the FaultModel class.
		/// </summary>
		/// <param name="adapter">An instance of IVendorDevice interface provided by the client.</param>
		public FaultModel(IVendorDevice adapter)
            : this(adapter, new J1939DeviceDetector(), new FaultComponent(), new J1708Network())
		{
			Utils.TryLog(LogCategory.FaultModel, "In FaultModel Constructor");
		}

		/// <summary>
		/// Initializes a new instance of the FaultModel class.
		/// </summary>
		/// <param name="adapter">An instance of IVendorDevice interface provided by the client.</param>
        protected FaultModel(IVendorDevice adapter, J1939DeviceDetector j1939DeviceDetector, 
			IFaultComponent faultComponent, IJ1708Network j1708Network)
		{
			vendorDevice = adapter;
			processorStates = new Dictionary<NetworkProtocol, FaultModelState>();
			faultProcessorMap = new Dictionary<NetworkProtocol, FaultProcessor>();
            // The two network processors are created first, because the composite processor for
            // All is built from these same instances. Only the single-network processors report
            // state changes, so only they are wired to OnStateChanged.
            faultProcessorMap[NetworkProtocol.J1939] = new J1939FaultProcessor(adapter, j1939DeviceDetector, faultComponent);
			faultProcessorMap[NetworkProtocol.J1939].StateChangedEvent += OnStateChanged;
			// Both networks are seeded as Initialized so the combined state computed in
			// OnStateChanged always covers both keys.
			processorStates[NetworkProtocol.J1939] = FaultModelState.Initialized;
			faultProcessorMap[NetworkProtocol.J1708] = new J1708FaultProcessor(adapter, j1708Network);
			faultProcessorMap[NetworkProtocol.J1708].StateChangedEvent += OnStateChanged;
			processorStates[NetworkProtocol.J1708] = FaultModelState.Initialized;
			// All has no entry in processorStates, so it never takes part in computing the
			// combined state.
			faultProcessorMap[NetworkProtocol.All] = new CompositeFaultProcessor(faultProcessorMap[NetworkProtocol.J1939], faultProcessorMap[NetworkProtocol.J1708]);
			
			// The locks are created after the processors are wired. A state change raised during
			// processor construction would reach OnStateChanged before stateChanged exists.
			stateLock = new object();
			stateChanged = new object();
			lastRetrievalDateTime = new DateTime();
			State = FaultModelState.Initialized;
		}

		/// <summary>
		/// Finalizes the instance.
		/// </summary>
		~FaultModel()
		{
			// This runs on the finalizer thread, which happens only after nothing references this
			// model any more. Processor subscriptions that still point at this instance keep it
			// reachable, so it cannot be collected while they exist.
			faultProcessorMap[NetworkProtocol.J1939].StateChangedEvent -= OnStateChanged;
			faultProcessorMap[NetworkProtocol.J1708].StateChangedEvent -= OnStateChanged;
		}

		#endregion

		#region Properties
		/// <summary>
		/// Gets the state of the Model.
		/// </summary>
		/// <returns> The current state of the FaultModel.</returns>
		/// This method is thread monitor safe.
		public FaultModelState State
		{
			get
			{
				FaultModelState retVal;
				lock (stateLock)
				{
					retVal = state;
				}
				return retVal;
			}

			set
			{
				lock (stateLock)
				{
					// Assigning the same value is a no-op, and no change notice is raised either
					// way.
					if (state != value)
					{
						state = value;
					}
				}
			}
		}

		/// <summary>
		/// Gets the time stamp of last successful fault retrieval operation.
		/// </summary>
		public DateTime LastRetrievalDateTime
		{
			// Read without stateLock. It is written from processor notification threads, so a
			// reader may see a slightly stale value.
			get { return lastRetrievalDateTime; }
		}
		#endregion

		#region IFaultModel Members
		/// <summary>
		/// Start asynchronous reading of faults from ECUs on CAN and J1708/Data plus networks.
		/// </summary>
		/// <param name="protocol">The protocol to be used for reading faults.</param>
		public void ReadFaults(NetworkProtocol protocol)
		{
			//Call to ReadFaults if the state is initialized or finished reading inactive faults.
			if (State == FaultModelState.Ready || State == FaultModelState.Initialized)
			{
				// NetworkProtocol.All selects the composite processor, which covers both networks.
				// An unknown protocol value throws KeyNotFoundException from the dictionary.
				faultProcessorMap[protocol].ReadFaults();
			}
			else
			{
				throw new InvalidOperationException("Cannot initiate reading of faults in current state. Current State = " + State);
			}
		}

		/// <summary>
		/// Retrieve a collection of devices from the model if any device is supported by the model.
		/// If no devices are supported, an empty collection is returned.
		/// </summary>
		/// <param name="protocol">The protocol to be used for fetching the devices</param>
		/// <returns>IDevices encapsulates collection of IDevice interface instance</returns>
		public IDevice[] GetDevices(NetworkProtocol protocol)
		{
			return faultProcessorMap[protocol].GetDevices();
		}

		/// <summary>
		/// Method to retrieve collection of IFaults from a specific device.
		/// </summary>
		/// <param name="device">The device to be used for fetching the faults</param>
		/// <returns>IFaults encapsulates collection of IFault interface</returns>
		public IFaults GetFaults(IDevice device)
		{
			if (device == null)
			{
				throw new ArgumentNullException("device");
			}

			// Rejects integer values cast to NetworkProtocol that have no named member, before the
			// dictionary lookup.
			if (!Enum.IsDefined(typeof(NetworkProtocol), device.Network))
			{
				throw new ArgumentException("Network specified" + device.Network + "is not a valid one");
			}

			// Faults are unavailable before any read has completed and while a reset is running.
			// During ReadingFaults they can still be fetched, and may be partial.
			if (State == FaultModelState.Initialized || State == FaultModelState.ResettingInactiveFaults)
			{
				throw new InvalidOperationException("Cannot retrieve the devices in current state. State = " + State);
			}

			// device.Network has passed the IsDefined check above. If it is All, the request goes
			// to the composite processor.
			return faultProcessorMap[device.Network].GetFaults(device);
		}

		/// <summary>
		/// Method to reset all inactive faults of all protocols
		/// </summary>
		/// <param name="protocol">The protocol to be used for resetting faults.</param>
		/// <returns>True -Fault reset successful</returns>
		public bool ResetInactiveFaults(NetworkProtocol protocol)
		{
			// A reset is allowed only when the combined state is Ready, that is, when no network
			// is reading or resetting and at least one network has finished a read.
			if (State != FaultModelState.Ready)
			{
				throw new InvalidOperationException("Current state is not adequate for resetting inactive faults. Current state = " + State);
			}

			bool result = false;
			// Returns the processor's own result. Progress and completion are reported through
			// FaultResetUpdateEvent and FaultResetCompleteEvent.
			result = faultProcessorMap[protocol].ResetInactiveFaults();

			return result;
		}

		/// <summary>
		/// Method to reset all inactive faults of a device
		/// </summary>
		/// <param name="protocol">The protocol to be used for resetting faults.</param>
		/// <returns>True -Fault reset successful</returns>
		public bool ResetInactiveFaults(NetworkProtocol protocol, uint deviceAddress)
		{
			if (State != FaultModelState.Ready)
			{
				throw new InvalidOperationException("Current state is not adequate for resetting inactive faults. Current state = " + State);
			}

			bool result = false;
			// deviceAddress is passed through unchecked. Its meaning and valid range are set by
			// the chosen processor.
			result = faultProcessorMap[protocol].ResetInactiveFaults(deviceAddress);

			return result;
		}

        public bool IsProtocolSupported(NetworkProtocol protocol)
        {
            // Compares against the adapter's list on every call. An empty list makes every
            // protocol unsupported.
            foreach (NetworkProtocol p in this.vendorDevice.SupportedProtocols)
            {
                if (p == protocol)
                {
                    return true;
                }
            }
            return false;
        }
        

		#endregion

		#region Public Events
		/// <summary>
		/// Event to indicate update of fault information.
		/// The client registers for this event to receive the updates happening in FaultModel.
		/// </summary>
		public event EventHandler<FaultUpdateEventArgs> FaultUpdateEvent
		{
            add
            {
                faultUpdateEvent += value;

                // OnFaultUpdate is subscribed to every single-network processor once, however many
                // clients are added; the remove accessor drops it with the last client.
                Array protocols = Enum.GetValues(typeof(NetworkProtocol));
                foreach (NetworkProtocol protocol in protocols)
                {
                    // All is skipped because its processor is a composite of the two network
                    // processors. Subscribing to it as well could forward the same notice once
                    // more.
                    if (protocol != NetworkProtocol.All)
                    {
                        faultProcessorMap[protocol].FaultUpdateEvent -= OnFaultUpdate;
                        faultProcessorMap[protocol].FaultUpdateEvent += OnFaultUpdate;
                    }
                }
            }

            remove
            {
                faultUpdateEvent -= value;

                Array protocols = Enum.GetValues(typeof(NetworkProtocol));
                foreach (NetworkProtocol protocol in protocols)
                {
                    if (protocol != NetworkProtocol.All && faultUpdateEvent == null)
                    {
                        faultProcessorMap[protocol].FaultUpdateEvent -= OnFaultUpdate;
                    }
                }
            }
		}

		/// <summary>
		/// Event to indicate update of fault information.
		/// The client registers for this event to receive the updates happening in FaultModel.
		/// </summary>
		public event EventHandler<FaultReadEventArgs> FaultReadingCompleteEvent
		{
			add 
            {
                faultReadingCompleteEvent += value;

                Array protocols = Enum.GetValues(typeof(NetworkProtocol));
                foreach (NetworkProtocol protocol in protocols)
                {
                    if (protocol != NetworkProtocol.All)
                    {
                        faultProcessorMap[protocol].FaultReadingCompleteEvent -= OnFaultReadingComplete;
                        faultProcessorMap[protocol].FaultReadingCompleteEvent += OnFaultReadingComplete;
                    }
                }
			}

			remove
			{
                faultReadingCompleteEvent -= value;

                Array protocols = Enum.GetValues(typeof(NetworkProtocol));
                foreach (NetworkProtocol protocol in protocols)
                {
                    if (protocol != NetworkProtocol.All && faultReadingCompleteEvent == null)
                    {
                        faultProcessorMap[protocol].FaultReadingCompleteEvent -= OnFaultReadingComplete;
                    }
                }
			}
		}

        public event EventHandler<FaultReadEventArgs> FaultReadingStartedEvent
        {
            add
            {
                faultReadingStartedEvent += value;

                Array protocols = Enum.GetValues(typeof(NetworkProtocol));
                foreach (NetworkProtocol protocol in protocols)
                {
                    if (protocol != NetworkProtocol.All)
                    {
                        faultProcessorMap[protocol].FaultReadingStartedEvent -= OnFaultReadingStarted;
                        faultProcessorMap[protocol].FaultReadingStartedEvent += OnFaultReadingStarted;
                    }
                }
            }

            remove
            {
                faultReadingStartedEvent -= value;

                Array protocols = Enum.GetValues(typeof(NetworkProtocol));
                foreach (NetworkProtocol protocol in protocols)
                {
                    if (protocol != NetworkProtocol.All && faultReadingStartedEvent == null)
                    {
                        faultProcessorMap[protocol].FaultReadingStartedEvent -= OnFaultReadingStarted;
                    }
                }
            }
        }

		/// <summary>
		/// Event to indicate update fault reset progress.
		/// The client registers for this event to receive the updates happening during fault reset.
		/// </summary>
		public event EventHandler<FaultResetUpdateEventArgs> FaultResetUpdateEvent
		{
			add 
            {
                faultResetUpdateEvent += value;

                Array protocols = Enum.GetValues(typeof(NetworkProtocol));
                foreach (NetworkProtocol protocol in protocols)
                {
                    if (protocol != NetworkProtocol.All)
                    {
                        faultProcessorMap[protocol].FaultResetUpdateEvent -= OnFaultResetUpdate;
                        faultProcessorMap[protocol].FaultResetUpdateEvent += OnFaultResetUpdate;
                    }
                }
			}

			remove 
            {
                faultResetUpdateEvent -= value;

                Array protocols = Enum.GetValues(typeof(NetworkProtocol));
                foreach (NetworkProtocol protocol in protocols)
                {
                    if (protocol != NetworkProtocol.All && faultResetUpdateEvent == null)
                    {
                        faultProcessorMap[protocol].FaultResetUpdateEvent -= OnFaultResetUpdate;
                    }
                }
			}
		}

		/// <summary>
		/// Event to indicate completion of fault reset for all ECU's in the vehicle.
		/// The client registers for this event to be notified for the same.
		/// </summary>
		public event EventHandler<FaultResetCompleteEventArgs> FaultResetCompleteEvent
		{
			add 
            {
                faultResetCompleteEvent += value;

                Array protocols = Enum.GetValues(typeof(NetworkProtocol));
                foreach (NetworkProtocol protocol in protocols)
                {
                    if (protocol != NetworkProtocol.All)
                    {
                        faultProcessorMap[protocol].FaultResetCompleteEvent -= OnFaultResetComplete;
                        faultProcessorMap[protocol].FaultResetCompleteEvent += OnFaultResetComplete;
                    }
                }
			}

			remove 
            {
                faultResetCompleteEvent -= value;

                Array protocols = Enum.GetValues(typeof(NetworkProtocol));
                foreach (NetworkProtocol protocol in protocols)
                {
                    if (protocol != NetworkProtocol.All && faultResetCompleteEvent == null)
                    {
                        faultProcessorMap[protocol].FaultResetCompleteEvent -= OnFaultResetComplete;
                    }
                }
			}
		}

        /// <summary>
        /// This event is used to receive notifications from DIAdapter that 
        /// the detection of the devices on the vehicle has started.
        /// </summary>
        public event EventHandler<DeviceDetectEventArgs> DeviceDetectionStartedEvent
        {
            add
            {
                deviceDetectionStartedEvent += value;

                Array protocols = Enum.GetValues(typeof(NetworkProtocol));
                foreach (NetworkProtocol protocol in protocols)
                {
                    if (protocol != NetworkProtocol.All)
                    {
                        faultProcessorMap[protocol].DeviceDetectionStartedEvent -= OnDeviceDetectionStarted;
                        faultProcessorMap[protocol].DeviceDetectionStartedEvent += OnDeviceDetectionStarted;
                    }
                }
            }

            remove
            {
                deviceDetectionStartedEvent -= value;

                Array protocols = Enum.GetValues(typeof(NetworkProtocol));
                foreach (NetworkProtocol protocol in protocols)
                {
                    if (protocol != NetworkProtocol.All && deviceDetectionStartedEvent == null)
                    {
                        faultProcessorMap[protocol].DeviceDetectionStartedEvent -= OnDeviceDetectionStarted;
                    }
                }
            }
        }

        /// <summary>
        /// This event is used to receive notifications from DIAdapter that 
        /// the detection of all the devices on the vehicle is complete.
        /// </summary>
        public event EventHandler<DeviceDetectEventArgs> DeviceDetectionEndEvent
        {
            add
            {
                deviceDetectionEndEvent += value;

                Array protocols = Enum.GetValues(typeof(NetworkProtocol));
                foreach (NetworkProtocol protocol in protocols)
                {
                    if (protocol != NetworkProtocol.All)
                    {
                        faultProcessorMap[protocol].DeviceDetectionEndEvent -= OnDeviceDetectionEnd;
                        faultProcessorMap[protocol].DeviceDetectionEndEvent += OnDeviceDetectionEnd;
                    }
                }
            }

            remove
            {
                deviceDetectionEndEvent -= value;

                Array protocols = Enum.GetValues(typeof(NetworkProtocol));
                foreach (NetworkProtocol protocol in protocols)
                {
                    if (protocol != NetworkProtocol.All && deviceDetectionEndEvent == null)
                    {
                        faultProcessorMap[protocol].DeviceDetectionEndEvent -= OnDeviceDetectionEnd;
                    }
                }
            }
        }

		/// <summary>
		/// This event is used to receive notifications about any errors that happened while 
		/// trying to access the Faults. The error could be comm error or network error.
		/// </summary>
		public event EventHandler<ErrorEventArgs> ErrorEvent
		{
			add 
            {
                errorEvent += value;

                Array protocols = Enum.GetValues(typeof(NetworkProtocol));
                foreach (NetworkProtocol protocol in protocols)
                {
                    if (protocol != NetworkProtocol.All)
                    {
                        faultProcessorMap[protocol].ErrorEvent -= OnError;
                        faultProcessorMap[protocol].ErrorEvent += OnError;
                    }
                }
			}

			remove 
            {
                errorEvent -= value;

                Array protocols = Enum.GetValues(typeof(NetworkProtocol));
                foreach (NetworkProtocol protocol in protocols)
                {
                    if (protocol != NetworkProtocol.All && errorEvent == null)
                    {
                        faultProcessorMap[protocol].ErrorEvent -= OnError;
                    }
                }
			}
		}

		#endregion

		#region Protected Methods

		/// <summary>
		/// Raise fault update event. Raised when a key characteristic (SPN, FMI, 
		/// OC or Frequency) is updated.
		/// </summary>
		/// <param name="ea">The updated fault.</param>
		protected void RaiseFaultUpdateEvent(FaultUpdateEventArgs ea)
		{
			Utils.TryLog(LogCategory.FaultModel, "Before RaiseFaultUpdateEvent in FaultModel");

            if (faultUpdateEvent != null)
			{
                // Raise the event
				foreach (EventHandler<FaultUpdateEventArgs> handler in faultUpdateEvent.GetInvocationList())
				{
					handler.BeginInvoke(this, ea, null, null);
				}
			}
			else
			{
				Utils.TryLog(LogCategory.FaultModel_FaultModel, "Client not registered for FaultUpdate event");
			}

			Utils.TryLog(LogCategory.FaultModel, "After RaiseFaultUpdateEvent in FaultModel");
		}

		/// <summary>
		/// Raise fault read event. Raised when fault retrieval from ECU's is completed.
		/// </summary>
		/// <param name="ea">Event parameters.</param>
		protected virtual void RaiseFaultReadingCompleteEvent(FaultReadEventArgs ea)
		{
			Utils.TryLog(LogCategory.FaultModel, "Before RaiseFaultReadingCompleteEvent in FaultModel");

            if (faultReadingCompleteEvent != null)
			{
				// The time stamp is set only when a client is subscribed, and the setter runs
				// before the clients are notified.
				lastRetrievalDateTime = DateTime.Now;
                // Raise the event
				foreach (EventHandler<FaultReadEventArgs> handler in faultReadingCompleteEvent.GetInvocationList())
				{
					handler.BeginInvoke(this, ea, null, null);
				}
			}
			else
			{
				Utils.TryLog(LogCategory.FaultModel_FaultModel, "Client not registered for Fault Reading complete event.");
			}

			Utils.TryLog(LogCategory.FaultModel, "After RaiseFaultReadingCompleteEvent in FaultModel");
		}

        protected virtual void RaiseFaultReadingStartedEvent(FaultReadEventArgs ea)
        {
            Utils.TryLog(LogCategory.FaultModel, "Before RaiseFaultReadingStartedEvent in FaultModel");

            if (faultReadingStartedEvent != null)
            {
                // Raise the event
                foreach (EventHandler<FaultReadEventArgs> handler in faultReadingStartedEvent.GetInvocationList())
                {
                    handler.BeginInvoke(this, ea, null, null);
                }
            }
            else
            {
                Utils.TryLog(LogCategory.FaultModel_FaultModel, "Client not registered for Fault Reading started event.");
            }

            Utils.TryLog(LogCategory.FaultModel, "After RaiseFaultReadingStartedEvent in FaultModel");
        }

		/// <summary>
		/// Raise reset update event. Triggered when reset request is acknowledged by an ECU and fault reset starts.
		/// </summary>
		/// <param name="ea">Event parameters.</param>
		protected virtual void RaiseFaultResetUpdateEvent(FaultResetUpdateEventArgs ea)
		{
            if (faultResetUpdateEvent != null)
			{
                // Raise the event
				foreach (EventHandler<FaultResetUpdateEventArgs> handler in faultResetUpdateEvent.GetInvocationList())
				{
					handler.BeginInvoke(this, ea, null, null);
				}
			}
			else
			{
				Utils.TryLog(LogCategory.FaultModel_FaultModel, "Client not registered for Fault Reset update event.");
			}
		}

		/// <summary>
		/// Raise reset complete event. Triggered when all the active faults are reset to inactive.
		/// </summary>
		/// <param name="ea">Event parameters.</param>
		protected virtual void RaiseFaultResetCompleteEvent(FaultResetCompleteEventArgs ea)
		{
            if (faultResetCompleteEvent != null)
			{
                // Raise the event
				foreach (EventHandler<FaultResetCompleteEventArgs> handler in faultResetCompleteEvent.GetInvocationList())
				{
					handler.BeginInvoke(this, ea, null, null);
				}
				}
			else
				{
				Utils.TryLog(LogCategory.FaultModel_FaultModel, "Client not registered for Fault Reset complete event.");
			}
		}

        /// <summary>
        /// Raise device detection start event.
        /// </summary>
        /// <param name="ea">Event parameters.</param>
        protected virtual void RaiseDeviceDetectionStarted(DeviceDetectEventArgs ea)
        {
            if (deviceDetectionStartedEvent != null)
            {
                // Raise the event
                foreach (EventHandler<DeviceDetectEventArgs> handler in deviceDetectionStartedEvent.GetInvocationList())
                {
                    handler.BeginInvoke(this, ea, null, null);
                }
            }
            else
            {
                Utils.TryLog(LogCategory.FaultModel_FaultModel, "Client not registered for device detection started event.");
            }
        }

        /// <summary>
        /// Raise device detection end event.
        /// </summary>
        /// <param name="ea">Event parameters.</param>
        protected virtual void RaiseDeviceDetectionEnd(DeviceDetectEventArgs ea)
        {
            if (deviceDetectionEndEvent != null)
            {
                // Raise the event
                foreach (EventHandler<DeviceDetectEventArgs> handler in deviceDetectionEndEvent.GetInvocationList())
                {
                    handler.BeginInvoke(this, ea, null, null);
                }
            }
            else
            {
                Utils.TryLog(LogCategory.FaultModel_FaultModel, "Client not registered for device detection end event.");
            }
        }

        /// <summary>
		/// Raise error event.
		/// </summary>
		/// <param name="ea">Event parameters.</param>
		protected virtual void RaiseErrorEvent(ErrorEventArgs ea)
		{
			Utils.TryLog(LogCategory.FaultModel, "Before RaiseErrorEvent in FaultModel");

            if (errorEvent != null)
			{
                // Raise the event
				foreach (EventHandler<ErrorEventArgs> handler in errorEvent.GetInvocationList())
				{
					handler.BeginInvoke(this, ea, null, null);
				}
			}
			else
			{
				Utils.TryLog(LogCategory.FaultModel_FaultModel, "Client not registered for fault model error event.");
			}

			Utils.TryLog(LogCategory.FaultModel, "After RaiseErrorEvent in FaultModel");
		}

		#endregion

		#region Helper Methods

		private void OnFaultUpdate(object sender, FaultUpdateEventArgs ea)
		{
			//Raise the same event.
			RaiseFaultUpdateEvent(ea);
		}

		private void OnFaultReadingComplete(object sender, FaultReadEventArgs ea)
		{
			//Raise the same event.
			RaiseFaultReadingCompleteEvent(ea);
		}

        private void OnFaultReadingStarted(object sender, FaultReadEventArgs ea)
        {
            //Raise the same event.
            RaiseFaultReadingStartedEvent(ea);
        }

		private void OnFaultResetComplete(object sender, FaultResetCompleteEventArgs ea)
		{
			//Raise the same event.
			RaiseFaultResetCompleteEvent(ea);
		}

		private void OnFaultResetUpdate(object sender, FaultResetUpdateEventArgs ea)
		{
			//Raise the same event.
			RaiseFaultResetUpdateEvent(ea);
		}

        private void OnDeviceDetectionStarted(object sender, DeviceDetectEventArgs ea)
        {
            //Raise the same event.
            RaiseDeviceDetectionStarted(ea);
        }

        private void OnDeviceDetectionEnd(object sender, DeviceDetectEventArgs ea)
        {
            //Raise the same event.
            RaiseDeviceDetectionEnd(ea);
        }

		private void OnError(object sender, ErrorEventArgs ea)
		{
			//Raise the same event.
			RaiseErrorEvent(ea);
		}

		/// <summary>
		/// Folds the per-network states into one model state by priority: any network reading wins,
		/// then any resetting, then any ready, then initialized. Example: J1939 reports Ready while
		/// J1708 is still ReadingFaults, so the model stays ReadingFaults until J1708 also leaves
		/// that state. A state value outside these four leaves the model state unchanged.
		/// </summary>
		private void OnStateChanged(object sender, StateChangeEventArgs ea)
		{
			//To prevent seemingly unwanted transitions
			lock (stateChanged)
			{
				Utils.Log(LogCategory.FaultModel, "[Begin] - OnStateChanged, state = {0} , Thread ID = {1}", ea.State.ToString(), Thread.CurrentThread.ManagedThreadId.ToString());

				// Must be stored before the ContainsValue checks below, because the combined state
				// is computed from the dictionary after this network's new state is included.
				processorStates[ea.Protocol] = ea.State;

				if (processorStates.ContainsValue(FaultModelState.ReadingFaults))
				{
					State = FaultModelState.ReadingFaults;
				}
				else if (processorStates.ContainsValue(FaultModelState.ResettingInactiveFaults))
				{
					State = FaultModelState.ResettingInactiveFaults;
				}
				else if (processorStates.ContainsValue(FaultModelState.Ready))
				{
					// The retrieval time stamp is also refreshed whenever the combined state
					// settles to Ready, not only when a reading-complete notice is raised.
					lastRetrievalDateTime = DateTime.Now;
					State = FaultModelState.Ready;
				}
				else if (processorStates.ContainsValue(FaultModelState.Initialized))
				{
					State = FaultModelState.Initialized;
				}

				Utils.Log(LogCategory.FaultModel, "[End] - OnStateChanged, Thread ID = {0}", Thread.CurrentThread.ManagedThreadId.ToString());
			}
		}

		#endregion

	}
}
