namespace Torlalor.ServiceEngineering.NetworkCommunication
{
   using System;

   /// <summary>
   /// All the data of J1939 or J1587 ECM.
   /// </summary>
   public class Device : IDevice
   {
      // Member variables.
      private uint address;
      private string make;
      private string model;
      private string serialNumber;
      private NetworkProtocol network;

      /// <summary>
      /// Constructor.
      /// </summary>
      private Device()
      {
      }

      /// <summary>
      /// Constructor
      /// </summary>
      /// <param name="network">Network of this device.</param>
      public Device(NetworkProtocol network)
      {
         // The private parameterless constructor prevents creating a device without a network.
         this.Network = network;
      }

      /// <summary>
      /// Constructor
      /// </summary>
      /// <param name="device">Device with required initial values.</param>
      public Device(IDevice device)
      {
         // Values are read one property at a time, so a device changing meanwhile can yield a
         // mixed copy.
         this.address = device.Address;
         this.make = device.Make;
         this.model = device.Model;
         this.serialNumber = device.SerialNumber;
         this.network = device.Network;
      }

      /// <summary>
      /// Convert to string.
      /// </summary>
      public override string ToString()
      {
         return string.Format("Address:{0} Make:{1} Model:{2}, Serial:{3}, Network:{4}", this.Address, this.Make, this.Model, this.SerialNumber, this.Network);
      }

      /// <summary>
      /// Thread safe.
      /// Gets the address of the device.
      /// </summary>
      public uint Address
      {
         get
         {
            uint returnValue;

            // Each property locks the instance on its own, so reading several properties together
            // is not atomic.
            lock (this)
            {
               returnValue = this.address;
            }

            return returnValue;
         }
         set
         {
            lock (this)
            {
               this.address = value;
            }
         }
      }

      /// <summary>
      /// Thread safe.
      /// Gets the Make of the device.
      /// </summary>
      public string Make
      {
         get
         {
            string returnValue;

            lock (this)
            {
               returnValue = this.make;
            }

            return returnValue;
         }
         set
         {
            lock (this)
            {
               this.make = value;
            }
         }
      }

      /// <summary>
      /// Thread safe.
      /// Gets the model of the device.
      /// </summary>
      public string Model
      {
         get
         {
            string returnValue;

            lock (this)
            {
               returnValue = this.model;
            }

            return returnValue;
         }
         set
         {
            lock (this)
            {
               this.model = value;
            }
         }
      }

      /// <summary>
      /// Thread safe.
      /// Gets the serial number of the device.
      /// </summary>
      public string SerialNumber
      {
         get
         {
            string returnValue;

            lock (this)
            {
               returnValue = this.serialNumber;
            }

            return returnValue;
         }
         set
         {
            lock (this)
            {
               this.serialNumber = value;
            }
         }
      }

      /// <summary>
      /// Thread safe.
      /// Gets the Network of this device
      /// </summary>
      public NetworkProtocol Network
      {
         get
         {
            NetworkProtocol returnValue;

            lock (this)
            {
               returnValue = this.network;
            }

            return returnValue;
         }
         set
         {
            lock (this)
            {
               this.network = value;
            }
         }
      }
   }
}
