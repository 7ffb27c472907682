/*
 * Provides stateless helpers for GUID and quote formatting, stripping a named function call from
 * text, reading the assembly title, version and directory, the current user's name, SHA-1 hex
 * digests, OS bitness from the registry, and case-insensitive character counts. Several methods
 * check HttpContext.Current first and use the web request's path or identity when one exists,
 * falling back to the assembly location or the Windows account otherwise. The logging class calls
 * GetApplicationName, GetApplicationInfo, GetCurrentDirectory and GetRequestingUser to build its
 * defaults, so changes here alter where logs go and how entries are labelled.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using FuncLib;
using Microsoft.Win32;

namespace FuncLib {
    /// <summary>
    /// Helper class.  These are a collection of static methods that can be
    /// useful in performing standard functions.
    /// </summary>
    public static class FLibHelper {

        #region CreateGUID
        /// <summary>
        /// Generate an upper case GUID value wrapped in braces
        /// </summary>
        /// <returns>A GUID value</returns>
        public static string CreateGUID() {
            // Guid.ToString() gives the hyphenated 36-character form, so the result is 38
            // upper-case characters including the braces.
            string strGUID = "{" + Guid.NewGuid().ToString().ToUpper() + "}";
            return strGUID;
        }
        #endregion

        #region EscapeQuotes
        /// <summary>
        /// Escape quotes with additional single quote
        /// </summary>
        /// <param name="strValue">Value to perform the escaping with</param>
        public static string EscapeQuotes(string strValue) {
            // Doubling each single quote keeps it literal inside a quoted SQL string, so it's
            // becomes it''s; a null value throws NullReferenceException.
            return strValue.Replace("'", "''");
        }
        #endregion

        #region ExludeFunctionCalls
        /// <summary>
        /// Exclude a given Function() from the [StringValue]
        /// </summary>
        /// <param name="StringValue">Must be a kind of string containing a Function() 
        /// call and optional list of parameter values, etc.</param>
        /// <param name="FunctionName">Function name to exclude from [StringValue]</param>
        /// <returns>Returns a string value of [StringValue] with [FunctionName] excluded</returns>
        /// <example>
        /// The string:
        /// Average(1,2,3,) would be returned as simply 1,2,3.
        /// TheFunction(param1,param2) with UPPER() would become:
        /// TheFunction(param1,param2)
        /// </example>
        public static string ExludeFunctionCalls(string StringValue, string FunctionName) {
            List<string> ExcludedParamList;
            // The out list is discarded, and only the rewritten text is returned.
            return ExludeFunctionCalls(StringValue, FunctionName, out ExcludedParamList);
        }
        #endregion

        #region ExludeFunctionCalls
        /// <summary>
        /// Exclude a given function() from the [StringValue]
        /// </summary>
        /// <param name="StringValue">Must be a kind of string containing a Function() 
        /// call and optional list of parameter values, etc.</param>
        /// <param name="FunctionName">Function name to exclude from [StringValue]</param>
        /// <param name="ExcludedParamList">Full collection of parameters excluded by [FunctionName]</param>
        /// <returns>Returns a string value of [StringValue] with [FunctionName] excluded</returns>
        /// <example>
        /// The string:
        /// Average(1,2,3,) would be returned as simply 1,2,3.
        /// TheFunction(param1,param2) with UPPER() would become:
        /// TheFunction(param1,param2)
        /// </example>
        public static string ExludeFunctionCalls(string StringValue, string FunctionName, out List<string> ExcludedParamList) {
            string TextToProcess = StringValue;
            // The list stays null when nothing matches, so callers of this overload must check for
            // null before using it.
            ExcludedParamList = null;

            // ********  RegEx Pattern: Function()  that is not enexted in parenthesis
            MatchCollection matches = Regex.Matches(StringValue
                , @"\b" + FunctionName + @"\(.*?\)"
                , RegexOptions.IgnoreCase);

            // ********* Add list because we have found matches
            if (matches.Count > 0) {
                ExcludedParamList = new List<string>();
            }

            // ******* Iterate and replace all function calls with their parameter lists.
            foreach (Match m in matches) {
                // FunctionName goes into the pattern unescaped, so any regex metacharacters in it
                // act as pattern syntax; the leading \b keeps it from matching the end of a longer
                // name such as "MyUpper(". The lazy .*? stops at the first closing parenthesis, and
                // skipping the name and its opening parenthesis leaves the parameters plus the
                // trailing ')'. For example, in "x + Upper(a,b)" with "upper", the match is
                // "Upper(a,b)", the substring is "a,b)" and TrimEnd leaves "a,b".
                string key = m.Value.Substring(FunctionName.Length + 1);
                string sParamList = key.TrimEnd(')');

                // The list gets the upper-cased parameters ("A,B") while the text keeps their
                // original case. A call repeated verbatim is added once per match, even though the
                // first Replace already removes every copy.
                ExcludedParamList.Add(sParamList.ToUpper());
                TextToProcess = TextToProcess.Replace(m.Value, sParamList);
            }
            // Returns the input with each matched call replaced by its bare parameter list, e.g.
            // "x + a,b"; with no match, the text comes back unchanged.
            return TextToProcess;
        }
        #endregion

        #region GetApplicationName
        /// <summary>
        /// Get the current application name.
        /// </summary>
        /// <returns>Returns the current application name.</returns>
        public static string GetApplicationName() {
            // The title is the running program's AssemblyTitle, or this library's own where no
            // program assembly is known (as under ASP.NET); an assembly without that attribute
            // gives its assembly name instead.
            Assembly a = Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly();
            AssemblyTitleAttribute at
                = (AssemblyTitleAttribute)Attribute.GetCustomAttribute(a, typeof(AssemblyTitleAttribute));
            return at == null ? a.GetName().Name : at.Title;
        }
        #endregion

        #region GetApplicationInfo
        /// <summary>
        /// Returns the current application name and version.
        /// </summary>
        /// <returns>Returns the current application name and version.</returns>
        public static string GetApplicationInfo() {
            Assembly a = Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly();
            AssemblyTitleAttribute at
                = (AssemblyTitleAttribute)Attribute.GetCustomAttribute(a, typeof(AssemblyTitleAttribute));
            // The result is the title, a space, then the four-part assembly version; the same
            // missing-title rule applies.
            return (at == null ? a.GetName().Name : at.Title) + " " + a.GetName().Version;
        }
        #endregion

        #region GetAssemblyDirectory
        /// <summary>
        /// Get the currently loaded assembly path.
        /// </summary>
        /// <returns>A string value to the assembly directory.</returns>
        public static string GetAssemblyDirectory() {
            // Under ASP.NET, the bin folder under the web application's physical path is returned;
            // outside a web request HttpContext.Current is null, and the assembly's own folder is
            // used.
            if ((HttpContext.Current != null) && (HttpContext.Current.Request.PhysicalApplicationPath != null)) {
                return System.IO.Path.Combine(HttpContext.Current.Request.PhysicalApplicationPath, "bin");
            }
            try {
                // If reading the location or its directory throws, the process working directory
                // is returned instead, which may differ from the assembly folder.
                return Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            } catch {
                return Environment.CurrentDirectory;
            }
        }
        #endregion

        #region GetCurrentDirectory
        /// <summary>
        /// Get the current path of the executing application
        /// </summary>
        /// <returns>A string value of the current running directory</returns>
        public static string GetCurrentDirectory() {
            if ((HttpContext.Current != null) && (HttpContext.Current.Request.PhysicalApplicationPath != null)) {
                // Does the same lookup as GetAssemblyDirectory, except that the web root itself is
                // returned without bin; the logging class uses this result as the default log
                // folder.
                return HttpContext.Current.Request.PhysicalApplicationPath;
            }
            try {
                return Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            } catch {
                return Environment.CurrentDirectory;
            }
        } 
        #endregion

        #region GetEventID
        /// <summary>
        /// Get the original EventID from the Event by converting the InstanceID
        /// to the EventID
        /// </summary>
        /// <param name="instanceID">InstanceID of the event containing the EventID embedded</param>
        /// <returns>An integer valid which represent an EventID</returns>
        public static int GetEventID(long instanceID) {
            // Uses the same computation as FLibEnums.GetEventID: the low 30 bits of the magnitude
            // with the original sign, so 1073741825 gives 1 and -1073741825 gives -1.
            long mask = (instanceID < 0) ? -instanceID : instanceID;
            int original = (int)(mask & ((1 << 30) - 1));
            return (instanceID >= 0) ? original : -original;
        }
        #endregion

        #region GetRequestingUser
        /// <summary>
        /// Get the current user's name, if any.
        /// </summary>
        /// <returns>[UNKNOWN] (string) or the busniess user name</returns>
        public static string GetRequestingUser() {
            string userName = string.Empty;

            try {
                if (HttpContext.Current != null) {
                    // In a web request, the authenticated identity name is used; a null User
                    // throws into the catch below and leaves userName empty.
                    userName = HttpContext.Current.User.Identity.Name;
                }
                else {
                    userName = Environment.UserDomainName + @"\" + Environment.UserName;
                }
            } catch {
                // We don't care at this point
            }

            // Whatever FLibValidation.IsString rejects, including the empty value left after a
            // swallowed exception, is replaced by the literal UNKNOWN.
            if (!FLibValidation.IsString(userName)) {
                userName = "UNKNOWN";
            }
            return userName;
        }
        #endregion

        #region GetSHA1Hash
        /// <summary>
        /// Return the SHA-1 hash of a given string
        /// </summary>
        /// <param name="text">The string of text to get the SHA-1 hash for</param>
        /// <returns>SHA-1 Hash</returns>
        public static string GetSHA1Hash(string text) {
            SHA1CryptoServiceProvider cryptoTransformSHA1 = new SHA1CryptoServiceProvider();
            string hash = null;
            string temp;

            // Convert the input string to a byte array and compute the hash.
            byte[] data = Encoding.ASCII.GetBytes(text);
            // Encoding.ASCII turns every non-ASCII character into '?', so such characters produce
            // the same bytes and hash as a literal '?'. SHA-1 always gives 20 bytes, each written
            // as two lower-case hex digits, for 40 characters; a null text throws
            // ArgumentNullException from GetBytes.
            foreach (byte b in cryptoTransformSHA1.ComputeHash(data)) {
                temp = Convert.ToString(b, 16);
                // Convert.ToString(b, 16) drops leading zeros, so 0x0A becomes "a" and is padded
                // here to "0a".
                if ((temp.Length) == 1) { temp = "0" + temp; }
                hash = hash + temp;
            }
            cryptoTransformSHA1.Dispose();
            return hash;
        }
        #endregion

        #region Is64BitOperatingSystem
        /// <summary>
        /// Determine what the OS is running for the local computer
        /// </summary>
        /// <returns>TRUE if the OS is 64-bit, otherwise FALSE for 32-bit</returns>
        public static Boolean Is64BitOperatingSystem() {
            try {
                // PROCESSOR_ARCHITECTURE is read from the machine-wide environment stored in the
                // registry, not from the current process's environment variables.
                RegistryKey rk = Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\Control\Session Manager\Environment");

                if (rk != null) {
                    string processorArchitecture = (string)rk.GetValue("PROCESSOR_ARCHITECTURE");
                    rk.Close();

                    // Only X86 counts as 32-bit, and any other value such as AMD64 returns true; a
                    // missing value is null, throws in ToUpper, and the catch turns that into
                    // false.
                    if (processorArchitecture.ToUpper() == "X86") {
                        return false;
                    }
                    else {
                        return true;
                    }
                }
                else {
                    // A missing key is reported the same as a 32-bit system.
                    return false;
                }
            } catch (Exception) {
                return false;
            }
        }
        #endregion
        #region Is64BitOperatingSystem [remote]
        /// <summary>
        /// Determine what the OS is running for the remote computer
        /// </summary>
        /// <returns>TRUE if the OS is 64-bit, otherwise FALSE for 32-bit</returns>
        public static Boolean Is64BitOperatingSystem(string ComputerName) {
            try {
                RegistryKey remoteKey
                    = RegistryKey.OpenRemoteBaseKey(RegistryHive.LocalMachine, ComputerName);
                RegistryKey rk = remoteKey.OpenSubKey(@"SYSTEM\CurrentControlSet\Control\Session Manager\Environment");

                if (rk != null) {
                    string processorArchitecture = (string)rk.GetValue("PROCESSOR_ARCHITECTURE");
                    rk.Close();
                    remoteKey.Close();

                    if (processorArchitecture.ToUpper() == "X86") {
                        return false;
                    }
                    else {
                        return true;
                    }
                }
                else {
                    remoteKey.Close();
                    return false;
                }
            } catch (Exception) {
                return false;
            }
        }
        #endregion

        #region OccurencesOfChar
        /// <summary>
        /// Return the number of occurences of a given char in a string
        /// </summary>
        /// <param name="strValue">String to search in</param>
        /// <param name="c">Char to search for</param>
        /// <returns>Number of times found</returns>
        public static int OccurencesOfChar(string strValue, Char c) {
            int intReturn = 0;
            // Both sides are upper-cased before comparing, so the count ignores case: "Banana"
            // with 'a' gives 3. A null strValue throws NullReferenceException.
            string strMatch = c.ToString().ToUpper();
            foreach (Char ch in strValue) {
                if (strMatch == ch.ToString().ToUpper()) {
                    intReturn++;
                }
            }
            return intReturn;
        }
        #endregion
    }
}
