namespace Torlalor.ServiceEngineering.NetworkCommunication
{
   using System;

   /// <summary>
   /// Version information of the driver dll and the api.
   /// </summary>
   public class VersionInfo
   {
      /// <summary>
      /// Major version of the dll.
      /// </summary>
      public string DllMajorVersion;

         /// <summary>
      /// Minor version of the dll.
      /// </summary>
      public string DllMinorVersion;

         /// <summary>
      /// Major version of the api.
      /// </summary>
      public string ApiMajorVersion;

         /// <summary>
      /// Minor version of the api.
      /// </summary>
      public string ApiMinorVersion;

      /// <summary>
      /// Constructor.
      /// </summary>
      public VersionInfo(string dllMajorVersion, string dllMinorVersion,
                           string apiMajorVersion, string apiMinorVersion)
      {
         // The fields are public and writable, so the values can change after construction.
         this.DllMajorVersion = dllMajorVersion;
         this.DllMinorVersion = dllMinorVersion;
         this.ApiMajorVersion = apiMajorVersion;
         this.ApiMinorVersion = apiMinorVersion;
      }
   }
}
