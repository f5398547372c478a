namespace Torlalor.ServiceEngineering.NetworkCommunication
{
	using System;
    using System.IO;
    using System.Diagnostics;
    using System.Xml.Serialization;
	using System.Collections.Generic;

    // Defines logging categories
    public enum LogCategory
    {
        /// <summary>
        /// Member names are compared, lowercased, with the Category entries in logger.config, so
        /// renaming a member changes which config entry turns it on.
        /// </summary>
        None,
        FaultModel,
        FaultModel_FaultModel,
        FaultModel_NetworkCommunication,
        FaultModel_NetworkCommunication_J1708,
        FaultModel_NetworkCommunication_J1708_DeviceDetection,
        FaultModel_NetworkCommunication_J1708_AsyncReader,
        FaultModel_NetworkCommunication_J1708_AsyncReader_PacketDump,
        FaultModel_NetworkCommunication_J1939,
        FaultModel_NetworkCommunication_J1939_DeviceDetection,
        FaultModel_NetworkCommunication_J1939_AsyncReader,
        FaultModel_NetworkCommunication_J1939_AsyncReader_PacketDump,
        UnitTests_NetworkCommunication,
        FaultViewer,
        FaultViewer_LocaleManager,
        FaultModel_NetworkCommunication_J1939_Network,
        FaultModel_Read,
        FaultProcessor,
        Debug,
        Threshold,
        Error,
        ERROR_MINOR,
        FatalError,
        WARNING
    };

    // Logger setting structure
    [XmlRoot("logger")]
    public struct LoggerSettings
    {
        /// <summary>
        /// XmlElement makes each entry a repeated &lt;Category&gt; element directly under
        /// &lt;logger&gt;, with no wrapping element. Boolean elements left out of the file stay
        /// false.
        /// </summary>
        [XmlElement]
        public String[] Category;
        public Boolean Append;
        public Boolean LogToDebugger;
        public Boolean LogToFile;
        public Boolean LogToConsole;
        public Boolean TimeStampedFileName;
    }

    // General utility functions
    public static class Utils
    {
        // Declare lock object
        private static object loggerLock            = new Object();
        /// <summary>
        /// Until loadLoggerOptions runs, Category is null, which Log treats as "no filter": every
        /// category is written.
        /// </summary>
        private static LoggerSettings logSettings;
        private static Boolean loggerOpen           = false;
        /// <summary>
        /// Keys are lowercased category names. Values keep the spelling from the config file.
        /// </summary>
        private static Dictionary<String, String> categories = new Dictionary<String, String>( );
        /// <summary>
        /// Counts OpenLogger calls not yet matched by CloseLogger. Listeners are only set up when
        /// it goes from 0 to 1.
        /// </summary>
        private static uint refCount                = 0;

        /// <summary>
        /// Errors from opening the file or from the serializer are not caught here and reach the
        /// caller of OpenLogger; the file is closed either way.
        /// </summary>
        private static Object loadXmlData( String fileName, Type type )
        {
            XmlSerializer ser = new XmlSerializer( type );
            using ( FileStream fs = new FileStream( fileName, FileMode.Open, FileAccess.Read ) )
            {
                Object obj = ser.Deserialize( fs );

                return obj;
            }
        }

        /// <summary>
        /// logger.config is a relative path, so it is looked up in the current working directory.
        /// Without the file, the defaults log every category to FaultViewer.log only.
        /// </summary>
        private static void loadLoggerOptions( )
        {
            categories.Clear( );
            FileInfo fi = new FileInfo( "logger.config" );
            if ( fi.Exists )
            {
                logSettings = (LoggerSettings)loadXmlData( "logger.config", typeof( LoggerSettings ) );
                if ( logSettings.Category != null )
                {
                    foreach ( String category in logSettings.Category )
                    {
                        // The indexer is used instead of Add, so entries that differ only in case
                        // don't throw; the last spelling wins.
                        categories[ category.ToLower( ) ] = category; // store categories lowercase for case insensitive compare - but keep original string for output string creation
                    }
                }
            }
            else
            {
                // A null Category means every category is logged, and lines carry no category
                // name.
                logSettings.Category            = null;
                logSettings.Append              = false;
                logSettings.LogToConsole        = false;
                logSettings.LogToDebugger       = false;
                logSettings.LogToFile           = true;
                logSettings.TimeStampedFileName = false;
            }
        }

        // Sets the trace output to files or appropriate devices
        public static void OpenLogger( )
        {
            lock ( loggerLock )
            {
                // Only the first opener reads the config and rebuilds the listeners. Later openers
                // just increment the count and share that setup.
                if ( refCount == 0 )
                {
                    loadLoggerOptions( );

                    String loggingFilename;
                    if ( logSettings.TimeStampedFileName )
                    {
                        // The pattern gives month, day and four-digit year, then 24-hour time, so
                        // runs started in different seconds write to different files.
                        loggingFilename = "FaultViewer_" + DateTime.Now.ToString( "MMddyyyy_HHmmss" ) + ".log";
                    }
                    else
                    {
                        loggingFilename = "FaultViewer.log";
                    }

                    // This also removes listeners from the application config, including the
                    // default debugger listener. LogToDebugger adds that listener back below.
                    Trace.Listeners.Clear( );

                    // Create trace listener for event log file
                    if ( logSettings.LogToFile )
                    {
                        FileInfo logFI = new FileInfo( loggingFilename );
                        if ( ( logFI.Exists == true ) && ( logSettings.Append == false ) )
                        {
                            logFI.Delete( );
                        }

                        Stream logFile = File.Open( loggingFilename, FileMode.OpenOrCreate );
                        logFile.Seek( 0, System.IO.SeekOrigin.End );
                        // The listener owns logFile. Trace.Close in CloseLogger flushes and closes
                        // it.
                        TextWriterTraceListener fileListener  = new TextWriterTraceListener( logFile );
                        Trace.Listeners.Add( fileListener );
                    }

                    if ( logSettings.LogToDebugger )
                    {
                        Trace.Listeners.Add( new DefaultTraceListener( ) );
                    }

                    if ( logSettings.LogToConsole )
                    {
                        ConsoleTraceListener consoleListener = new ConsoleTraceListener( );
                        Trace.Listeners.Add( consoleListener );
                    }

                    // Mark beginning of file
                    Trace.WriteLine( "***************************************************" );
                    // The banner goes to every listener added above. If none of the three flags is
                    // set, it goes nowhere.
                    Trace.WriteLine( "                Logging Started                    " );
                    Trace.WriteLine( "Date:" + DateTime.Now );
                    Trace.WriteLine( "***************************************************" );

                    // Only the TryLog overloads check loggerOpen. Log writes to whatever listeners
                    // are present.
                    loggerOpen = true;
                    refCount++;
                }
                else
                {
                    refCount++;
                }
            }
        }

        // Closes stream and stream writer.
        public static void CloseLogger( )
        {
            lock ( loggerLock )
            {
                // Every OpenLogger needs exactly one CloseLogger. Only the close that brings the
                // count back down shuts the listeners.
                refCount--;
                if ( refCount <= 0 )
                {
                    loggerOpen = false;
                    // Trace.Close flushes and closes every registered listener, including the log
                    // file stream.
                    Trace.Close( );
                }
            }
        }

        /// <summary>
        /// Returns true when no filter is configured or the category is listed. Callers can use it
        /// to skip building a costly message.
        /// </summary>
        public static Boolean IsDefined( LogCategory category )
        {
            return ( ( logSettings.Category == null ) || ( categories.ContainsKey( category.ToString( ).ToLower( ) ) == true ) );
        }

        // Logs the supplied message, according to logger settings
        public static void Log( LogCategory category, String message )
        {
            lock ( loggerLock )
            {
                // Unfiltered lines look like "09:15:30.1234567: text". Filtered lines insert the
                // enum name, as in "09:15:30.1234567: FaultModel: text".
                if ( logSettings.Category == null )
                {
                    DateTime timestamp = DateTime.Now;
                    Trace.WriteLine( timestamp.ToString( "HH:mm:ss.fffffff" ) + ": " + message );
                }
                else if ( categories.ContainsKey( category.ToString( ).ToLower( ) ) == true )
                {
                    // The enum name is written, not the spelling used in the config file.
                    Trace.WriteLine( DateTime.Now.ToString( "HH:mm:ss.fffffff" )  + ": " + category + ": " + message );
                }
            }
        }

        // Logs the supplied and formatted message, according to logger settings
        public static void Log( LogCategory category, String format, params Object[] arguments )
        {
            lock ( loggerLock )
            {
                if ( logSettings.Category == null )
                {
                    DateTime timestamp = DateTime.Now;
                    // String.Format throws FormatException if the format refers to more arguments
                    // than were passed; the caller gets that exception.
                    Trace.WriteLine( timestamp.ToString( "HH:mm:ss.fffffff" ) + ": " + String.Format( format, arguments ) );
                }
                else if ( categories.ContainsKey( category.ToString( ).ToLower( ) ) == true )
                {
                    Trace.WriteLine( DateTime.Now.ToString( "HH:mm:ss.fffffff" ) + ": " + category + ": " + String.Format( format, arguments ) );
                }
            }
        }

        // Logs an Exception
        public static void Log( LogCategory category, Exception exception )
        {
            lock ( loggerLock )
            {
                // The lock is re-entrant for the thread that holds it, so the nested Log call does
                // not block.
                Log( category, exception.ToString( ) );
            }
        }

        /// <summary>
        /// Logs an exception but only if a logger is open, otherwise nothing is logged.
        /// </summary>
        /// <param name="category">Exception category.</param>
        /// <param name="exception">Encountered exception.</param>
        public static Boolean TryLog( LogCategory category, Exception exception )
        {
            lock ( loggerLock )
            {
                // The return value tells whether the message reached Log, not whether the category
                // filter let it through.
                if ( loggerOpen == true )
                {
                    Log( category, exception );
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Logs a message but only if a logger is open, otherwise nothing is logged.
        /// </summary>
        /// <param name="category">Exception category.</param>
        /// <param name="message">Message.</param>
        public static Boolean TryLog( LogCategory category, String message )
        {
            lock ( loggerLock )
            {
                if ( loggerOpen == true )
                {
                    Log( category, message );
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Logs a formatted message but only if a logger is open, otherwise nothing is logged.
        /// </summary>
        /// <param name="category">Exception category.</param>
        /// <param name="format">Message format.</param>
        /// <param name="arguments">Message format arguments.</param>
        public static Boolean TryLog( LogCategory category, String format, params Object[] arguments )
        {
            lock ( loggerLock )
            {
                if ( loggerOpen == true )
                {
                    Log( category, format, arguments );
                    return true;
                }
            }
            return false;
        }

        #region BigEndian LittleEndian converting functions
        /// <summary>
        /// Converts the specified byte[] to an unsigned integer.
        /// </summary>
        /// <param name="bytes">The byte[] that should be converted to an uint. </param>
        /// <param name="offset"> Offset in bytes from which to pick up first element.</param>
        /// <param name="length">The number of bytes that should be converted. </param>
        public static uint ToUint( byte[] bytes, uint offset, uint length )
        {
            return ToUint( bytes, offset, length, false );
        }

        /// <summary>
        /// Converts the specified byte[] to an unsigned integer.
        /// </summary>
        /// <param name="bytes">The byte[] that should be converted to an uint. </param>
        /// <param name="offset"> Offset in bytes from which to pick up first element.</param>
        /// <param name="length">The number of bytes that should be converted. </param>
        /// <param name="bigEndian">If true assumes bytes to be in bigEndian order, otherwise assumes them to be in littleEndian order.</param>
        public static uint ToUint( byte[] bytes, uint offset, uint length, bool bigEndian )
        {
            // Each byte adds 8 to the shift. C# uses only the low five bits of a uint shift count,
            // so only lengths 0 to 4 give the plain value. Length 0 returns 0.
            uint result     = 0;
            int  shiftCount = 0;

            if ( bytes == null )
            {
                throw new System.ArgumentNullException( "Utils.ToUint(): Parameter 'bytes' is null" );
            }

            if ( bigEndian == true )
            {
                // Big-endian: the last byte is least significant. For bytes {0x12, 0x34} at offset
                // 0 with length 2, this gives 0x1234; the little-endian branch gives 0x3412.
                while ( length-- > 0 )
                {
                    // length has already been decremented, so the index runs from offset+length-1
                    // down to offset. Reading past the array throws IndexOutOfRangeException.
                    result     += ( (uint)bytes[ offset + length ] << shiftCount );
                    shiftCount += 8;
                }
            }
            else
            {
                while ( length-- > 0 )
                {
                    result     += ( (uint)bytes[ offset++ ] << shiftCount );
                    shiftCount += 8;
                }
            }
            return result;
        }
        #endregion
    }
}
