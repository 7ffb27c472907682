/*
 * Writes messages to the Windows event log and appends them to a text log file, filtering each
 * destination by its own level setting. Every LogInfo and LogEvent overload ends in the
 * four-argument LogEvent, which first handles the event log and then hands the message to
 * WriteLogFile unless logging is switched off. WriteLogFile renames the file to a .lo_ backup once
 * it reaches the size limit and then appends one entry as a <![LOG[...]LOG]!> line with time,
 * date, component and type attributes. The log name, source, component, log path and user defaults
 * come from FLibHelper when an instance is created, and all settings are plain fields shared by
 * every call on that instance.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.IO;
using System.Reflection;
using System.Diagnostics;

namespace FuncLib {
    /// <summary>
    /// Provide logging functionality to other objects using this asset
    /// </summary>
    public sealed class FLibLogging {

        #region Constructor

        /// <summary>
        /// The field initializers below run before this body, so construction already calls
        /// FLibHelper for the title, directory and user, and it fails if any of those throw; the
        /// provider is kept in a read-only field.
        /// </summary>
        public FLibLogging(FLibProvider flibProvider) {
            m_flibProvider = flibProvider;
        }
        #endregion

        #region GetLogFile
        /// <summary>
        /// Get the current Log file name
        /// </summary>
        /// <param name="Prefix">If there is a prefix to the logfile name, pass the value in here.</param>
        /// <remarks>
        /// The prefix will be added to the beginning of the logfile name.
        /// E.g. "MyProduct.Synchronizer.log" the prefix "DP" would result in "DP.MyProduct.Synchronizer.log" name change.
        /// </remarks>
        public string GetLogFile(string Prefix) {
            // The prefix and a dot go in front of the file name while the folder stays the same,
            // so dir\App.log with prefix DP becomes dir\DP.App.log; without a usable prefix, the
            // stored path is returned as it is.
            if (FLibValidation.IsString(Prefix)) {
                return System.IO.Path.Combine(System.IO.Path.GetDirectoryName(m_LogFile)
                    , Prefix + m_PrefixSeparator + System.IO.Path.GetFileName(m_LogFile));
            }
            else {
                return m_LogFile;
            }
        }
        #endregion

        #region SendMailOnError
        public bool SendMailOnError { get; set; }

        /// <summary>
        /// From: mail sender address
        /// </summary>
        public string MailSender { get; set; }
        /// <summary>
        /// SMTP server address
        /// </summary>
        public string MailServer { get; set; }
        /// <summary>
        /// Mail User Name
        /// </summary>
        public string MailUsername { get; set; }
        /// <summary>
        /// Mail User Password
        /// </summary>
        public string MailPassword { get; set; }

        /// <summary>
        /// Mail subject line
        /// </summary>
        public string MailSubject { get; set; }
        /// <summary>
        /// Mail body text
        /// </summary>
        public string MailBody { get; set; }
        /// <summary>
        /// Mail recipients, delimited with [;]
        /// </summary>
        public string MailRecipients { get; set; }
        
        /// <summary>
        /// If any particular reason exists that the logging code should not run, set this true
        /// </summary>
        public bool DisableLogging { get; set; }
        #endregion

        #region Variables

        // Separator between a log file prefix and the log file name
        private const string m_PrefixSeparator = ".";

        // This forces the caller to use the setter/getter to not operate on the variable 
        // directly.
        private string m_EventLogComponent = FLibHelper.GetApplicationInfo();
        /// <summary>
        /// The event log that LogEvent binds to; if the source is registered under a different log,
        /// LogEvent moves it here.
        /// </summary>
        private string m_EventLogName = "Application";
        /// <summary>
        /// The source name defaults to the application assembly's title, which is the same value
        /// used for the default log file name.
        /// </summary>
        private string m_EventLogSource = FLibHelper.GetApplicationName();
        /// <summary>
        /// By default, only Error entries reach the event log, while the file level below defaults
        /// to Full.
        /// </summary>
        private FLibLoggingLevels m_EventLoggingLevel = FLibLoggingLevels.Errors;
        
        /// <summary>
        /// The default path is GetCurrentDirectory plus the assembly title and .log, and the
        /// Logfile setter replaces it.
        /// </summary>
        private string m_LogFile = System.IO.Path.Combine(FLibHelper.GetCurrentDirectory()
            , FLibHelper.GetApplicationName() + ".log");
        /// <summary>
        /// This field is only ever String.Empty here; it is the prefix that the Logfile getter
        /// passes to GetLogFile.
        /// </summary>
        private string m_LogFilePrefix = String.Empty;
        
        private FLibLoggingLevels m_LoggingLevel = FLibLoggingLevels.Full;
        /// <summary>
        /// Size limit in bytes for rotation; WriteLogFile raises any value under 102400 back to
        /// this default.
        /// </summary>
        private int m_MaxLogFileSize = 2048000;
        /// <summary>
        /// Captured at construction, but WriteLogFile overwrites it with a fresh lookup before
        /// every entry.
        /// </summary>
        private string m_RequestingUser = FLibHelper.GetRequestingUser();
        /// <summary>
        /// False by default, which selects the .000+-120 time suffix.
        /// </summary>
        private bool m_use2012Format;
        private readonly FLibProvider m_flibProvider;
        #endregion

        #region Properties

        /// <summary>
        /// Toggle the switch to use the .0000000 time suffix instead of .000+-120 for CMTrace.exe in current Log File
        /// </summary>
        public bool Use2012Format {
            get { return m_use2012Format; }
            set { m_use2012Format = value; }
        }

        /// <summary>
        /// The level of detail to input into the event log.
        /// </summary>
        public FLibLoggingLevels EventLoggingLevel {
            get { return m_EventLoggingLevel; }
            set { m_EventLoggingLevel = value; }
        }

        /// <summary>
        /// The name of the Event Log to use.  By default this is 'Application'
        /// </summary>
        public string EventLogName {
            get { return m_EventLogName; }
            set { m_EventLogName = value; }
        }

        /// <summary>
        /// The name of the source of the events.  By default this is the application
        /// name.
        /// </summary>
        public string EventLogSource {
            get { return m_EventLogSource; }
            set { m_EventLogSource = value; }
        }
        #endregion

        #region GetFunctionName
        /// <summary>
        /// Return the declaring type name and the method name
        /// </summary>
        internal static string GetFunctionName(RuntimeMethodHandle MethodHandle) {
            // Joins the declaring type's full name, a dot and the method name, so a handle for
            // GetSHA1Hash gives "FuncLib.FLibHelper.GetSHA1Hash".
            return System.Reflection.MethodBase.GetMethodFromHandle(MethodHandle).DeclaringType
                + m_PrefixSeparator + System.Reflection.MethodBase.GetMethodFromHandle(MethodHandle).Name;
        }
        #endregion
        #region Logfile
        /// <summary>
        /// The default path to the logfile to output the log results to.  The default name
        /// is the application name followed by .log
        /// </summary>
        public string Logfile {
            // Reading always goes through GetLogFile with the prefix field, while writing stores
            // the raw path, so every file operation in WriteLogFile uses the getter's result.
            get { return GetLogFile(m_LogFilePrefix); }
            set { m_LogFile = value; }
        }
        #endregion
        #region EventLogComponent
        /// <summary>
        /// The default name of the component to log the events under.
        /// </summary>
        public string EventLogComponent {
            get { return m_EventLogComponent; }
            set { m_EventLogComponent = value; }
        }
        #endregion
        #region LoggingLevel
        /// <summary>
        /// The level of detail to output in the text based log.
        /// </summary>
        public FLibLoggingLevels LoggingLevel {
            get { return m_LoggingLevel; }
            set { m_LoggingLevel = value; }
        }
        #endregion
        #region MaxLogFileSize
        /// <summary>
        /// Set the maximum size of the log file.  Once the log file hits this size, the current
        /// log gets renamed to [LogName.lo_ and a new log file is created.
        /// </summary>
        public int MaxLogFileSize {
            get { return m_MaxLogFileSize; }
            // A value under 102400 is not rejected here; the next file write resets it to 2048000.
            set { m_MaxLogFileSize = value; }
        }
        #endregion
        #region RequestingUser
        /// <summary>
        /// The default user the requested the running of the program.  Set by
        /// the User.Identity.Name.  RunAs will be respected and identification of that 
        /// account will be set here.
        /// </summary>
        public string RequestingUser {
            get { return m_RequestingUser; }
            // A value set here lasts only until the next file write, which refreshes it from
            // GetRequestingUser.
            set { m_RequestingUser = value; }
        }
        #endregion

        #region LogInfo
        /// <summary>
        /// Log an Information string.
        /// </summary>
        /// <param name="MethodHandle">The method information from the function</param>
        /// <param name="Parameters">The parameters that were sent to the method.</param>
        /// <param name="RetValue">The return value from the method.</param>
        public void LogInfo(RuntimeMethodHandle MethodHandle, object[] Parameters, bool RetValue) {
            string FunctionName = GetFunctionName(MethodHandle);

            // A true result is logged as return code 0 and false as 1.
            LogInfo(FunctionName, Parameters, (RetValue == true ? 0 : 1));
        }
        #endregion
        #region LogInfo
        /// <summary>
        /// This is not the prefered method to call.  No return value is known, so Int32.MinValue
        /// is logged as the return code.
        /// </summary>
        /// <param name="FunctionName">The name of the function that called the logging.</param>
        /// <param name="Parameters">The parameters that were passed into the function.</param>
        public void LogInfo(string FunctionName, object[] Parameters) {
            // Int32.MinValue, -2147483648, marks an unknown return code in the log line.
            LogInfo(FunctionName, Parameters, Int32.MinValue);
        }
        #endregion
        #region LogInfo
        /// <summary>
        /// Log an Information string.
        /// </summary>
        /// <param name="MethodHandle">The Method Handle containing the information on the graphical control.</param>
        /// <param name="Parameters">The parameter values to log to the file.</param>
        /// <param name="ReturnCode">The return code to log after the execution is called.</param>
        public void LogInfo(RuntimeMethodHandle MethodHandle, object[] Parameters, int ReturnCode) {
            string FunctionName = GetFunctionName(MethodHandle);
            LogInfo(FunctionName, Parameters, ReturnCode);
        }
        #endregion
        #region LogInfo
        /// <summary>
        /// Log an Informational line to the Log file.  Only logs if the logging level is at the Full level.
        /// </summary>
        /// <param name="FunctionName">Function name to log [this parameter is being passed because it cannot 
        /// be retrived by the DeclaringType and LogInfo functions!]</param>
        /// <param name="Parameters">List of parameter names to log to the file.</param>
        /// <param name="ReturnCode">Actual value to return.</param>
        public void LogInfo(string FunctionName, object[] Parameters, int ReturnCode) {
            // Informational lines are built only when the file level is Full and logging is
            // enabled; at any other level the call does nothing.
            if(m_LoggingLevel == FLibLoggingLevels.Full && DisableLogging == false) {
                string sParms = string.Empty;
                int i;
                if(Parameters != null) {
                    for(i=0; i<=Parameters.GetUpperBound(0); i++) {
                        // Null entries are replaced in the caller's own array, so after the call
                        // the caller sees empty strings where the nulls were.
                        if(Parameters[i] == null) {
                            Parameters[i] = String.Empty;
                        }
                        sParms += Convert.ToString(Parameters[i]).Trim();
                        // A comma and space go between entries but not after the last, so ["a",
                        // null, 5] becomes "a, , 5" and the line reads "Type.Method(a, , 5) ==>
                        // 0".
                        if(i < Parameters.GetUpperBound(0)) {
                            sParms += ", ";
                        }
                    }
                }
                // An empty function name is passed because the name is already in the message, so
                // LogEvent adds no second prefix; the entry still has to pass LogEvent's level
                // checks.
                LogEvent(String.Empty, FunctionName + "(" + sParms + ") ==> " + ReturnCode, FLibErrorLevels.Information);
            }
        }
        #endregion
        #region LogInfo
        /// <summary>
        /// Log an Information string.
        /// </summary>
        /// <param name="MethodHandle">The Method Handle containing the information on the graphical control.</param>
        /// <param name="Parameters">The parameter values to log to the file.</param>
        /// <param name="ReturnValue">The return value to log to the file.</param>
        public void LogInfo(RuntimeMethodHandle MethodHandle, object[] Parameters, string ReturnValue) {
            string FunctionName = GetFunctionName(MethodHandle);
            LogInfo(FunctionName, Parameters, ReturnValue);
        }
        #endregion
        #region LogInfo
        /// <summary>
        /// Log an Informational line to the Log file.  Only logs if the logging level is at the Full level.
        /// </summary>
        /// <param name="FunctionName">Function name to log [this parameter is being passed because it cannot 
        /// be retrived by the DeclaringType and LogInfo functions!]</param>
        /// <param name="Parameters">List of parameter names to log to the file.</param>
        /// <param name="ReturnValue">Actual return value.</param>
        public void LogInfo(string FunctionName, object[] Parameters, string ReturnValue) {
            // Uses the same gating and parameter formatting as the integer overload, but the
            // return value is logged as text, and a null ReturnValue prints as nothing after the
            // arrow.
            if(m_LoggingLevel == FLibLoggingLevels.Full && DisableLogging == false) {
                string sParms = string.Empty;
                int i;
                if(Parameters != null) {
                    for(i=0; i<=Parameters.GetUpperBound(0); i++) {
                        if(Parameters[i] == null) {
                            // As in the integer overload, nulls are overwritten in the caller's
                            // array.
                            Parameters[i] = String.Empty;
                        }
                        sParms += Convert.ToString(Parameters[i]).Trim();
                        if(i < Parameters.GetUpperBound(0)) {
                            sParms += ", ";
                        }
                    }
                }
                LogEvent(String.Empty, FunctionName + "(" + sParms + ") ==> " + Convert.ToString(ReturnValue), FLibErrorLevels.Information);
            }
        }
        #endregion
        #region LogEvent
        /// <summary>
        /// Log an event with an Informational value.
        /// </summary>
        /// <param name="MethodHandle">The Method Handle containing the information on the graphical control.</param>
        /// <param name="Message">The string to write to the log file.</param>
        /// <param name="Level">The FLibErrorLevels error level for the message.s</param>
        public void LogEvent(RuntimeMethodHandle MethodHandle, string Message, FLibErrorLevels Level) {
            // The "()" suffix marks the name as a call, and an empty stack trace is passed, so
            // Error lines in the file have nothing after their blank line.
            string FunctionName = GetFunctionName(MethodHandle) + "()";
            LogEvent(FunctionName, Message, String.Empty, Level);
        }
        #endregion
        #region LogEvent
        /// <summary>
        /// Log an event with an informational value.
        /// </summary>
        /// <param name="FunctionName">A String value containing the function information.</param>
        /// <param name="Message">The message to log into the event log and log file.</param>
        /// <param name="Level">The logging error state reporting on.</param>
        public void LogEvent(string FunctionName, string Message, FLibErrorLevels Level) {
            // No stack trace can be given through this overload.
            LogEvent(FunctionName, Message, String.Empty, Level);
        }
        #endregion
        #region LogEvent
        /// <summary>
        /// Log an event with an Informational value.
        /// </summary>
        /// <param name="MethodHandle">The Method Handle containing the information on the graphical control.</param>
        /// <param name="Message">The string to write to the log file.</param>
        /// <param name="StackTrace">A .NET stacktrace.</param>
        /// <param name="Level">The FLibErrorLevels error level for the message.s</param>
        public void LogEvent(RuntimeMethodHandle MethodHandle, string Message, string StackTrace, FLibErrorLevels Level) {
            // Used when a stack trace should be kept; the trace appears only in the file, and only
            // for Error entries.
            string FunctionName = GetFunctionName(MethodHandle) + "()";
            LogEvent(FunctionName, Message, StackTrace, Level);
        }
        #endregion
        #region LogEvent
        /// <summary>
        /// Log an Error, Information or Notification event.
        /// </summary>
        /// <param name="FunctionName">A String value containing the function information.</param>
        /// <param name="Message">The message to log into the event log and log file.</param>
        /// <param name="StackTrace">A .NET stacktrace.</param>
        /// <param name="Level">The logging error state reporting on.</param>
        public void LogEvent(string FunctionName, string Message, string StackTrace, FLibErrorLevels Level) {

           try {
               // If logging is disabled, the method returns before WriteLogFile; a level of None
               // keeps entries out of its own destination only.
               if (DisableLogging == true) {
                  // Not running, so return immediately
                  return;
               }

               // A non-empty name is prefixed to the message, and the prefixed text is also what
               // reaches the file. A null FunctionName throws here; the catch below swallows it,
               // and the file still gets the unprefixed message.
               if(FunctionName.Trim().Length > 0) {
                   Message = FunctionName + " ==> " + Message;
               }

               // The event-log filter lets only Error through at Errors, Error and Warning at
               // ErrorsAndWarnings, and every level at Full.
               if( (m_EventLoggingLevel == FLibLoggingLevels.Errors && Level == FLibErrorLevels.Error) 
                  || (m_EventLoggingLevel == FLibLoggingLevels.ErrorsAndWarnings 
                    && (Level == FLibErrorLevels.Error || Level == FLibErrorLevels.Warning)) 
                  || (m_EventLoggingLevel == FLibLoggingLevels.Full)) {
                  EventLog oEventLog = null;

                  //This will correct any problem with the EventLogSource
                  //in case it was created in the past under a different
                  //event log name, or not created at all.
                  string sLogName = "";

                  // Check if the source exist, if so, need to verify the Source's Log matches what we want.
                  if(EventLog.SourceExists(this.m_EventLogSource)) {
                      sLogName = EventLog.LogNameFromSourceName(this.m_EventLogSource, ".");
                      // Log names are compared case-insensitively, and a source registered under
                      // any other log is removed so it can be created again under m_EventLogName.
                      if(sLogName.ToUpper() != this.m_EventLogName.ToUpper()) {
                          EventLog.DeleteEventSource(this.m_EventLogSource);
                      }
                  }

                  // Check to see if the source still exist, as it may have been deleted previously,
                  // if it cannot be created under the wanted Log, write into the default [Application] Log
                  if(! EventLog.SourceExists(this.m_EventLogSource)) {
                      // Re-checking right after creation decides which log is bound: if the source
                      // is still not reported, it is also registered under Application and that
                      // log is used instead.
                      EventLog.CreateEventSource(this.m_EventLogSource, this.m_EventLogName);

                      // Pony up to the [Application] Log
                      if (! EventLog.SourceExists(this.m_EventLogSource)) {
                          EventLog.CreateEventSource(this.m_EventLogSource, "Application");
                          EventLog applicationLog = new EventLog("Application");
                          applicationLog.Source = this.m_EventLogSource;
                          oEventLog = applicationLog;
                      }
                      else {
                          // LogName and Source are correct and Source exists in the Log 
                          EventLog eventLog = new EventLog(m_EventLogName);
                          eventLog.Source = this.m_EventLogSource;
                          oEventLog = eventLog;
                      }
                  }
                  else {
                      // LogName and Source are correct and Source exists in the Log 
                      EventLog eventLog = new EventLog(m_EventLogName);
                      eventLog.Source = this.m_EventLogSource;
                      oEventLog = eventLog;
                  }

                  // Writing into the Log
                  switch(Level) {
                      case FLibErrorLevels.Information:
                          if(m_EventLoggingLevel == FLibLoggingLevels.Full) {
                              oEventLog.WriteEntry(Message, EventLogEntryType.Information);
                          }
                          break;
                      case FLibErrorLevels.Warning:
                          if(m_EventLoggingLevel == FLibLoggingLevels.ErrorsAndWarnings 
                             || m_EventLoggingLevel == FLibLoggingLevels.Full) {
                              oEventLog.WriteEntry(Message, EventLogEntryType.Warning);
                          }
                          break;
                      case FLibErrorLevels.Error:
                          oEventLog.WriteEntry(Message, EventLogEntryType.Error);
                          break;
                      default:
                          // Any level value other than the three named ones is written as an Error
                          // entry.
                          oEventLog.WriteEntry(Message, EventLogEntryType.Error);
                          break;
                  }
                  oEventLog.Dispose();
               }
           } catch {
               // Ignore because if we don't have delete/write permissions, then we cannot log
               // but we also cannot let the user know as we're still running.
           }
           // This call sits outside the try, so the file entry is attempted even when the
           // event-log part failed or its filter excluded the level.
           WriteLogFile(Message, StackTrace, Level);
        }

        /// <summary>
        /// Write into the log file
        /// </summary>
        /// <param name="Message">Message body</param>
        /// <param name="StackTrace">Full object stacktrace</param>
        /// <param name="Level">Logging level</param>
        public void WriteLogFile(string Message, string StackTrace, FLibErrorLevels Level) {
            try {
                // This suffix follows the seconds in the time attribute, and Use2012Format swaps
                // it for seven zero digits.
                string sZ = ".000+-120";
              
                if(m_use2012Format) {
                  sZ = ".0000000";
                }

                string sLogEntry = string.Empty;

                // The check is repeated here because WriteLogFile is public and can be called
                // directly; on this path, the event level plays no part.
                if ((m_LoggingLevel == FLibLoggingLevels.None) 
                    || DisableLogging == true) {
                    // Not running, so return immediately
                    return;
                }

                // Provide a reasonable default if the maximum size is set too small
                if(m_MaxLogFileSize < 102400) {
                    // The corrected value is stored back in the field, so MaxLogFileSize reports
                    // 2048000 after the first write.
                    m_MaxLogFileSize = 2048000;
                }

                // If a previous log file is found, and it's greater than the Max File Size
                if(System.IO.File.Exists(this.Logfile)) {
                    System.IO.FileInfo fi = new System.IO.FileInfo(this.Logfile);
                  
                    if(fi.Length >= m_MaxLogFileSize) {
                        // Rename the file to another name as a backup
                        string sCurLogName 
                            = System.IO.Path.ChangeExtension(this.Logfile, "lo_");
                        // Only one backup is kept: App.log becomes App.lo_, and any older App.lo_
                        // is deleted first because MoveTo throws when the target exists.
                        if(System.IO.File.Exists(sCurLogName)) {
                            System.IO.File.Delete(sCurLogName);
                        }

                        fi.MoveTo(sCurLogName);
                    }
                }
                  
                // Local time is used, and each part is zero-padded so the date attribute reads
                // MM-dd-yyyy and the time reads HH:mm:ss.
                DateTime dte = System.DateTime.Now;
                string hour = dte.Hour.ToString().PadLeft(2, '0');
                string min = dte.Minute.ToString().PadLeft(2, '0');
                string sec = dte.Second.ToString().PadLeft(2, '0');
                string month = dte.Month.ToString().PadLeft(2, '0');
                string day = dte.Day.ToString().PadLeft(2, '0');
                string year = dte.Year.ToString().PadLeft(4, '0');


                // The user is looked up again for every entry, replacing whatever RequestingUser
                // was set to.
                m_RequestingUser = FLibHelper.GetRequestingUser();

                  // The file filter matches the event-log switch: Information only at Full,
                  // Warning at ErrorsAndWarnings or Full, and Error always. A filtered level, or a
                  // value outside these three, leaves sLogEntry empty, yet the file is still
                  // opened and an empty string appended, which creates the file if it was missing.
                  switch(Level) {
                      case FLibErrorLevels.Information:
                          if(m_LoggingLevel == FLibLoggingLevels.Full) {
                              // The type attribute carries the numeric value of Level through
                              // FLibEnums.ToInt, so FLibErrorLevels must stay int-backed or the
                              // cast throws and the catch drops the entry.
                              sLogEntry = "<![LOG[" + m_RequestingUser 
                                  + " --> INFORMATION: " + Message 
                                  + "]LOG]!><time=\"" + hour + ":" + min + ":" + sec + sZ 
                                  + "\" date=\"" + month + "-" + day + "-" + year 
                                  + "\" component=\"" + m_EventLogComponent 
                                  + "\" context=\"\" type=\"" + FLibEnums.ToInt(Level) 
                                  + "\" thread=\"\" file=\"\">" + System.Environment.NewLine;
                          }
                          break;
                      
                      case FLibErrorLevels.Warning:
                          if(m_LoggingLevel == FLibLoggingLevels.ErrorsAndWarnings 
                             || m_LoggingLevel == FLibLoggingLevels.Full) {
                              sLogEntry = "<![LOG[" + m_RequestingUser 
                                  + " --> WARNING: " + Message 
                                  + "]LOG]!><time=\"" + hour + ":" + min + ":" + sec + sZ 
                                  + "\" date=\"" + month + "-" + day + "-" + year 
                                  + "\" component=\"" + m_EventLogComponent 
                                  + "\" context=\"\" type=\"" + FLibEnums.ToInt(Level) 
                                  + "\" thread=\"\" file=\"\">" + System.Environment.NewLine;
                          }
                          break;
                      
                      case FLibErrorLevels.Error:
                          // Only Error entries include the stack trace, placed after a blank line
                          // inside the LOG[...] text; a null StackTrace adds nothing.
                          sLogEntry = "<![LOG[" + m_RequestingUser + " --> ERROR: " + Message 
                              + "\r\n\r\n" + StackTrace 
                              + "]LOG]!><time=\"" + hour + ":" + min + ":" + sec + sZ 
                              + "\" date=\"" + month + "-" + day + "-" + year 
                              + "\" component=\"" + m_EventLogComponent 
                              + "\" context=\"\" type=\"" + FLibEnums.ToInt(Level) 
                              + "\" thread=\"\" file=\"\">" + System.Environment.NewLine;
                          break;
                  }

                  // Now write the line into the file.
                  using (StreamWriter sw = new StreamWriter(this.Logfile, true)) {
                      sw.Write(sLogEntry);
                      sw.Flush();
                  }
            } catch {
                // On an error state, there isn't a great way to notify the user that there
                // is a problem because that could cause the program to completely crash.  
            }
            return;
        }
        #endregion
    }
}
