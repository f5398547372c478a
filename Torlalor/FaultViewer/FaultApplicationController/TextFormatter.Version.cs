/*
 * Reads the version string from the executing assembly's TorlalorVersionAttribute each time
 * ApplicationVersion is read; with no such attribute the lookup gives null and the getter throws.
 */
using System;
using System.Reflection;

namespace Torlalor.FaultViewer.FaultApplicationController
{
    internal partial class TextFormatter
    {
        /// <summary>
        /// The version of the application, from its TorlalorVersionAttribute.
        /// </summary>
        private string ApplicationVersion
        {
            get
            {
                TorlalorVersionAttribute version = (TorlalorVersionAttribute)Attribute.GetCustomAttribute(Assembly.GetExecutingAssembly(), typeof(TorlalorVersionAttribute));
                return version.Version;
            }
        }
    }
}
