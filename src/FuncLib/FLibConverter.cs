/*
 * Converts values between strings, numbers, booleans, byte arrays, hex text, dates and
 * SecureString through independent static methods that share no state. Most converters catch every
 * exception and return a fallback instead of throwing: string.Empty for the table, item array,
 * byte and object forms, null for the hex and byte-array parsers, DateTime.MinValue or
 * DateTime.Now for date parsing, and 0 or false for the number and boolean parsers. Date
 * formatting builds its text from zero-padded integer components, so the output does not depend on
 * culture separators. StringToUnsecureString is the only method that throws on bad input, and it
 * is an extension method on SecureString.
 */
using System;
using System.Data;
using System.Deployment.Application;
using System.Management;
using System.Security;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using FuncLib;

namespace FuncLib {
    /// <summary>
    /// Functions to convert one data type to another
    /// </summary>
    public static class FLibConverter {

        #region BoolToIntString
        /// <summary>
        /// Convert boolean to a string integer value
        /// </summary>
        /// <param name="boolValue">Value as a boolean</param>
        /// <returns>Returns a string value of '0' or '1'</returns>
        public static string BoolToIntString(bool boolValue) {
            // Convert.ToInt32 maps true to 1 and false to 0, so the result is always "1" or "0".
            return Convert.ToInt32(boolValue).ToString();
        }
        #endregion

        #region ByteArrayToString
        /// <summary>
        /// Convert a byte array into a string representation
        /// </summary>
        /// <param name="ByteArray">byte array byte[] hex</param>
        /// <returns>string value of ByteArray</returns>
        public static string ByteArrayToString(byte[] ByteArray) {
            try {
                // BitConverter.ToString yields upper-case hex pairs joined by dashes, so {0x0A,
                // 0xFF} gives "0A-FF" and removing the dashes leaves "0AFF". A null array throws
                // inside the try and comes back as string.Empty.
                return BitConverter.ToString(ByteArray).Replace("-", null);
            } catch (Exception) {
                return string.Empty;
            }
        }
        #endregion

        #region DataTableRowToString
        /// <summary>
        /// Return the string value representation of a 
        /// DataTable row
        /// </summary>
        /// <param name="dataTable">System.Data.DataTable to work with</param>
        /// <param name="row">Row x to return as a string array</param>
        /// <param name="excludedColumns">List of column names to exclude in the output</param>
        /// <returns>String represetation of object row array values</returns>
        public static string DataTableRowToString(ref DataTable dataTable, int row, System.Collections.Generic.List<string> excludedColumns = null) {
            // Concatenates the upper-cased text of every column in the chosen row with no
            // separator, so columns holding "ab" and 1 give "AB1", and DBNull values add nothing.
            // Any failure, such as a row index outside the table or a null table, returns
            // string.Empty, which callers cannot tell apart from a row whose values are all empty.
            // The table is passed by ref but is never reassigned here.
            try {
                StringBuilder sb = new StringBuilder();

                for (int i = 0; i < dataTable.Columns.Count; i++) {
                    if (excludedColumns == null) {
                        sb.Append(dataTable.Rows[row][dataTable.Columns[i].ColumnName].ToString().ToUpper());
                    }
                    else {
                        // The column name is upper-cased before the lookup but the list entries
                        // are not, so excluded names must be given in upper case: "ID" in the list
                        // excludes a column named Id, while "Id" does not.
                        if (!excludedColumns.Contains(dataTable.Columns[i].ColumnName.ToUpper())) {
                            sb.Append(dataTable.Rows[row][dataTable.Columns[i].ColumnName].ToString().ToUpper());
                        }
                    }
                }
                return sb.ToString();
            } catch (Exception) {
                return string.Empty;
            }
        }
        #endregion

        #region DateTimeToDMTFDateTime
        /// <summary>
        /// Convert a .NET [System.DateTime] object to the WBEM DateTime value
        /// </summary>
        /// <param name="oDate">System.DateTime object</param>
        /// <returns>WBEM DateTime value</returns>
        /// <example>
        /// string strDate = Lib.FLibConverter.DateTimeToDMTFDateTime(DateTime.Now);
        /// </example>
        public static string DateTimeToDMTFDateTime(System.DateTime oDate) {
            // ManagementDateTimeConverter produces the DMTF text form used by WMI: digits for year
            // through microseconds followed by a signed UTC offset in minutes.
            return ManagementDateTimeConverter.ToDmtfDateTime(oDate);
        }
        #endregion

        #region DateTimeToISO8601DateTime
        /// <summary>
        /// Convert a [System.DateTime] object to ISO 8601 DateTime value
        /// </summary>
        /// <param name="datetime">[System.DateTime] datetime object</param>
        /// <returns>ISO 8601 DateTime string value</returns>
        public static string DateTimeToISO8601DateTime(DateTime datetime) {
            // Each component is zero-padded to a fixed width, so hour 9 and minute 5 become "09"
            // and "05", and the result always has the shape yyyy-MM-dd HH:mm:ss on a 24-hour
            // clock.
            return string.Format("{0}-{1}-{2} {3}:{4}:{5}", datetime.Year.ToString().PadLeft(4, '0')
                , datetime.Month.ToString().PadLeft(2, '0')
                , datetime.Day.ToString().PadLeft(2, '0')
                , datetime.Hour.ToString().PadLeft(2, '0')
                , datetime.Minute.ToString().PadLeft(2, '0')
                , datetime.Second.ToString().PadLeft(2, '0'));
        }
        #endregion

        #region DateTimeToSQLDateTime
        /// <summary>
        /// Convert a [System.DateTime] object to SQL DateTime value
        /// </summary>
        /// <param name="datetime">[System.DateTime] datetime object</param>
        /// <returns>SQL DateTime string value</returns>
        public static string DateTimeToSQLDateTime(DateTime datetime) {
            // Uses the same padding as the method above, but the date parts are joined with no
            // separator, giving yyyyMMdd HH:mm:ss; for example, month 3 and day 7 appear as "0307"
            // after the year.
            return string.Format("{0}{1}{2} {3}:{4}:{5}", datetime.Year.ToString().PadLeft(4, '0')
                , datetime.Month.ToString().PadLeft(2, '0')
                , datetime.Day.ToString().PadLeft(2, '0')
                , datetime.Hour.ToString().PadLeft(2, '0')
                , datetime.Minute.ToString().PadLeft(2, '0')
                , datetime.Second.ToString().PadLeft(2, '0'));
        }
        #endregion

        #region DMTFStrToDateTime
        /// <summary>
        /// Convert an WBEM InstallDate formatted string to a .NET DateTime format
        /// </summary>
        /// <param name="sDateTime">WBEM InstallDate</param>
        /// <returns>.NET DateTime</returns>
        /// <example>
        /// string dtINSTALLDATE = Convert.ToString(gFLibProvider.DMTFDateTimeToDateTime(CHILD_PROPERTY_REGISTRY_INSTALLDATE));
        /// System.DateTime dtWBEM = System.Convert.ToDateTime(dtSCCM);
        /// </example>
        public static System.DateTime DMTFDateTimeToDateTime(string sDateTime) {
            try {
                // A string that is null, too short or not in DMTF form makes the converter throw;
                // every such failure becomes DateTime.MinValue, so callers should treat MinValue
                // as "not parsed".
                return ManagementDateTimeConverter.ToDateTime(sDateTime);
            } catch (Exception) {
                return System.DateTime.MinValue;
            }
        }
        #endregion

        #region HexStringToString
        /// <summary>
        /// Convert a string representation of a Hex value back into human text
        /// </summary>
        /// <param name="hex">the hexadecimal string to convert back into human readable text</param>
        /// <returns>the string representation of the given hexString</returns>
        /// <remarks>
        /// <para>
        /// Convert a string representation of a Hex value back into human text
        /// </para>
        /// </remarks>
        /// <example>
        /// <code lang="C#">
        /// string hexString = Library.FLibConverter.StringToHexString(strX);
        /// //strX = 2"
        /// string ascString = Library.FLibConverter.HexStringToString(hexString);
        /// //ascString = 2"
        /// </code>
        /// <code lang="VB">
        /// Dim hexString As String = Library.FLibConverter.StringToHexString(strX);
        /// 'strX = 2"
        /// Dim ascString As String = Library.FLibConverter.HexStringToString(hexString)
        /// 'ascString = 2"
        /// </code>
        /// </example>
        public static string HexStringToString(string hex) {
            try {
                // Each output character comes from exactly two hex digits, so an odd length is
                // rejected up front; the exception is caught below and turned into null.
                if ((hex.Length % 2) != 0) {
                    throw new Exception("hex.Length % 2 must be 0.");
                }

                StringBuilder sb = new StringBuilder();
                for (int i = 0; i < (hex.Length / 2); i++) {
                    // Each pair is parsed as base 16 and cast to a char, so "3222" becomes the
                    // characters with codes 0x32 and 0x22. Only two-digit pairs are read, so no
                    // character above code 0xFF can be produced; an invalid digit throws, and the
                    // method returns null.
                    sb.Append((char)Convert.ToUInt16(hex.Substring((i * 2), 2), 16));
                }

                return sb.ToString();
            } catch {
                return null;
            }
        }
        #endregion

        #region ItemArrayToString
        /// <summary>
        /// Return the string value representation of a 
        /// DataTable.Row.ItemArray
        /// </summary>
        /// <param name="itemArray">Object array to convert into a string</param>
        /// <returns>String represetation of object item array values</returns>
        public static string ItemArrayToString(object[] itemArray) {
            try {
                StringBuilder sb = new StringBuilder(itemArray.Length);

                foreach (object item in itemArray) {
                    // Values are upper-cased and joined with no separator, so {"ab", 1} gives
                    // "AB1". A null element throws in ToString and the whole result becomes
                    // string.Empty, as it does for a null array.
                    sb.Append(item.ToString().ToUpper());
                }
                return sb.ToString();
            } catch (Exception) {
                return string.Empty;
            }
        }
        #endregion

        #region StringToDateTime
        /// <summary>
        /// Tries to convert the string representation of a date and time to its DateTime equivalent
        /// </summary>
        /// <param name="strValue">System.String</param>
        /// <returns>Returns the converted DateTime if strValue was converted successfully; otherwise, the default DateTime</returns>
        public static DateTime StringToDateTime(string strValue) {
            DateTime oDateTimeValue = new DateTime();
            // TryParse uses the current culture and leaves the out value at default(DateTime),
            // which is DateTime.MinValue, when parsing fails or the input is null; its return
            // value is ignored, so MinValue is what signals failure.
            DateTime.TryParse(strValue, out oDateTimeValue);
            return oDateTimeValue;
        }

        /// <summary>
        /// SCCMDateTime
        /// </summary>
        /// <param name="strValue">SCCM date time string</param>
        /// <returns>.NET DateTime</returns>
        public static System.DateTime StringToDateTimeSCCM(string strValue) {
            DateTime oDateTimeValue = new DateTime();

            // Unlike StringToDateTime, a failed parse returns the current local time, so a caller
            // cannot tell an unparseable string from one that held the present moment.
            if (DateTime.TryParse(strValue, out oDateTimeValue)) {
                return oDateTimeValue;
            } else {
                return System.DateTime.Now;
            }
        }
        #endregion

        #region StringToInt
        /// <summary>
        /// Convert a System.String type value to an Integer
        /// </summary>
        /// <param name="strValue">String representation of an integer</param>
        /// <returns>Returns [strValue] as an integer. Otherwise, returns Zero</returns>
        /// <example>
        /// int value = gFLibConverter.StringToInt32("100");
        /// </example>
        public static int StringToInt32(string strValue) {
            int intTryParse;
            // Any text that is not a whole number in Int32 range, including null, empty, "1.5" or
            // "2147483648", yields 0, the same as a real "0".
            if (int.TryParse(strValue, out intTryParse)) {
                return intTryParse;
            } else {
                return 0;
            }
        }
        #endregion

        #region StringToBool
        /// <summary>
        /// Convert a System.String value to a Boolean value
        /// </summary>
        /// <param name="boolValue">string representation of a boolean</param>
        /// <returns>Boolean conversion of [boolValue]</returns>
        public static bool StringToBool(string boolValue) {
            bool tmpBool = false;

            try {
                // Upper-casing makes the match case-insensitive, so "yes", "True" and "checked"
                // all give true; a null string throws here and the catch returns false.
                boolValue = boolValue.ToUpper();
                // Only these four spellings count as true; anything else, such as "on", "Y" or "
                // true" with a leading space, leaves tmpBool false.
                if (boolValue == "1" || boolValue == "TRUE" || boolValue == "YES" || boolValue == "CHECKED") {
                    tmpBool = true;
                }
            } catch (Exception) {
                return false;
            }

            return tmpBool;
        }
        #endregion

        #region StringToByteArray
        /// <summary>
        /// Convert a string value to a byte[]
        /// </summary>
        /// <param name="byteString">String value representation of a byte</param>
        /// <returns>Returns the [byteString] value as a byte[]. Otherwise returns null on error.</returns>
        public static byte[] StringToByteArray(string byteString) {
            try {
                // Two hex digits make one byte, so an odd length cannot be split evenly; the
                // exception is caught and null is returned.
                if ((byteString.Length % 2) != 0) {
                    throw new Exception("byteString.Length % 2 must be 0.");
                }
                byte[] ba = new byte[byteString.Length / 2];
                for (int i = 0; i < byteString.Length; i += 2) {
                    // Each pair is parsed as hexadecimal in either case and stored at half its
                    // character index, so "0aFF" gives {0x0A, 0xFF}. A non-hex pair such as "zz"
                    // throws, and the whole result becomes null.
                    ba[i / 2] = ((byte)int.Parse(byteString.Substring(i, 2), System.Globalization.NumberStyles.HexNumber));
                }
                return ba;
            } catch (Exception) {
                return null;
            }
        }
        #endregion

        #region StringToHexString
        /// <summary>
        /// Convert a regular string into a Hexadecimal string representation
        /// </summary>
        /// <param name="str">string value to be converted into Hex</param>
        /// <returns>the [str] value in Hex an ASCII string</returns>
        /// <remarks>
        /// <para>
        /// Convert a regular string into a Hexadecimal string representation
        /// </para>
        /// </remarks>
        /// <example>
        /// <code lang="C#">
        /// string hexString = Library.FLibConverter.StringToHexString(strX);
        /// //strX = 2"
        /// </code>
        /// <code lang="VB">
        /// Dim hexString As String = Library.FLibConverter.StringToHexString(strX);
        /// 'strX = 2"
        /// </code>
        /// </example>
        public static string StringToHexString(string str) {
            try {
                StringBuilder sb = new StringBuilder();

                for (int i = 0; i < str.Length; i++) {
                    // Each character's code is written as two lower-case hex digits, so the
                    // example input 2" becomes "32" then "22", i.e. "3222", and a newline "0a". A
                    // null input throws on str.Length and returns null; an empty input returns an
                    // empty string.
                    sb.Append(Convert.ToInt32(str[i]).ToString("x2"));
                }
                return sb.ToString();
            } catch {
                return null;
            }
        }
        #endregion

        #region StringToTitleCase
        /// <summary>
        /// Return a string value formatted in Title case
        /// </summary>
        /// <param name="stringValue">The string to be formatted</param>
        /// <returns>Returns a String value representation of [stringValue] in Title/Sentence Case</returns>
        public static string StringToTitleCase(string stringValue) {
            // \B[A-Z] matches a capital that is not at the start of a word, and the replacement
            // puts a space before it, so "MyProductName" becomes "My Product Name" and "ABC"
            // becomes "A B C". Letter case is not changed, and a null input throws from
            // Regex.Replace.
            string sTitleSpace = Regex.Replace(stringValue, @"(\B[A-Z])", " $1");
            return sTitleSpace;
        }
        #endregion

        #region StringToUnsecureString
        /// <summary>
        /// Convert a system.Security.SecureString into a plain-text string
        /// </summary>
        /// <param name="SecurePassword">SecureString to convert into a plain-text string</param>
        /// <returns>plain-text string</returns>
        public static string StringToUnsecureString(this SecureString SecurePassword) {
            
            // The check runs before any unmanaged memory is allocated, so a null argument throws
            // ArgumentNullException instead of being converted.
            if (SecurePassword == null) {
                throw new ArgumentNullException("SecurePassword");
            }
            
            IntPtr unmanagedString = IntPtr.Zero;
            try {
                // The secure contents are copied into unmanaged Unicode memory and then read into
                // a managed string; the finally block zeroes and frees that buffer whether or not
                // the read succeeds.
                unmanagedString = Marshal.SecureStringToGlobalAllocUnicode(SecurePassword);
                return Marshal.PtrToStringUni(unmanagedString);
            } finally {
                Marshal.ZeroFreeGlobalAllocUnicode(unmanagedString);
            }
        }
        #endregion

        #region ToString
        /// <summary>
        /// A string representation of an System.Object
        /// </summary>
        /// <param name="obj">The object to convert into a string value</param>
        /// <returns>Returns a string representation of an object if valid; 
        /// otherwise, returns string.Empty</returns>
        public static string ToString(System.Object obj) {
            try {
                // Any exception from the object's own ToString, including the
                // NullReferenceException for a null obj, is caught and mapped to string.Empty.
                return obj.ToString();
            } catch (Exception) {
                return string.Empty;
            }
        }
        #endregion
    }
}
