/*
 * Reads DescriptionAttribute text from enum members, maps descriptions or names back to enum
 * values, lists an enum's members, and tests, sets and clears bit flags. Everything works through
 * reflection over the enum's public fields or through boxing to Int32, and no state is shared
 * between calls. The integer and flag helpers need the enum's underlying type to be int; an enum
 * backed by another integral type makes the unboxing cast throw InvalidCastException. Lookups that
 * find nothing fall back to the input text instead of throwing.
 */
using System;
using System.Linq;
using System.Reflection;
using System.ComponentModel;

namespace FuncLib {
    /// <summary>
    /// Function for working with .NET Enum types
    /// </summary>
    public static class FLibEnums {

        #region GetEnumDescription
        /// <summary>
        /// Return the Description of a type System.Enumeration
        /// </summary>
        /// <param name="value">Enumeration type to retrieve the value of</param>
        /// <returns>Returns the Description or Name of the [value] parameter</returns>
        /// <example>
        /// SettingSource enumElement = SetupManagerSettings.SettingSources_CommandLine;
        /// string enumValue = Library.Functions.GetEnumDescription(enumElement);
        /// </example>
        public static string GetEnumDescription(System.Enum value) {
            // The field is found by the member name that ToString produces; a combined flags value
            // ("A, B") or a number with no named member has no such field, so those inputs return
            // string.Empty.
            FieldInfo fi = value.GetType().GetField(value.ToString());

            if(fi == null)
              return string.Empty;

            DescriptionAttribute[] attributes = 
                (DescriptionAttribute[])fi.GetCustomAttributes(typeof(DescriptionAttribute), false);
                        
            // Only the first DescriptionAttribute is used; a member without one falls back to its
            // own name.
            if (attributes.Length > 0) {
              return attributes[0].Description;
            }
            else {
              return value.ToString();
            } 
        }
        #endregion
        #region GetEnumDescription<Type>
        /// <summary>
        /// Return the Description of a type System.Enumeration
        /// </summary>
        /// <param name="value">Enumeration type to retrieve the value of</param>
        /// <param name="name">Name of the enumeration member</param>
        /// <returns>Returns the Description or Name of the [value] parameter</returns>
        /// <example>
        /// Winsock.ErrorCodes wsErrorCode = Winsock.ErrorCodes.WSAEINPROGRESS;
        /// string enumValue = Library.Functions.GetEnumDescription(typeof(Winsock.ErrorCodes), wsErrorCode.ToString());
        /// </example>
        public static string GetEnumDescription(Type value, string name) {
            // Type.GetField matches the name case-sensitively, so a wrongly cased name finds
            // nothing and returns string.Empty; a null name throws ArgumentNullException from
            // GetField.
            FieldInfo fi = value.GetField(name);

            if (fi == null)
                return string.Empty;

            DescriptionAttribute[] attributes =
                (DescriptionAttribute[])fi.GetCustomAttributes(typeof(DescriptionAttribute), false);

            if (attributes.Length > 0) {
                return attributes[0].Description;
            }
            else {
                return name;
            }
        }
        #endregion

        #region GetEnumValue
        /// <summary>
        /// Return the value of a given Enumeration requested by description 
        /// string.
        /// </summary>
        /// <param name="TypeOfEnum"> The type of Enumeration to search for the value in.</param>
        /// <param name="EnumDescription">The value sought </param>
        /// <returns>The string value of the requested enumeration.</returns>
        public static System.Object GetEnumValue(System.Type TypeOfEnum, string EnumDescription) {
            // Fields are checked one at a time, description before name, and the first field that
            // matches either way wins; both comparisons are exact and case-sensitive.
            System.Reflection.FieldInfo[] fiMembers = TypeOfEnum.GetFields();
            foreach(System.Reflection.FieldInfo fi in fiMembers) {
                DescriptionAttribute[] attributes =
                    (DescriptionAttribute[])fi.GetCustomAttributes(typeof(DescriptionAttribute), false);
                if (attributes.Length > 0 && attributes[0].Description == EnumDescription) {
                    // The string argument is ignored for static fields, which enum members are, so
                    // this returns the boxed enum value.
                    return fi.GetValue(fi.Name);
                }
                if(fi.Name == EnumDescription) {
                    return fi.GetValue(fi.Name);
                }
            }
            // With no match, the input string itself is returned, so the result is a string rather
            // than an enum value, and casting it to the enum type throws.
            return EnumDescription;
        }
        #endregion
        #region GetEnumByName
        /// <summary>
        /// Return the value of a given Enumeration requested by name 
        /// string.
        /// </summary>
        /// <param name="TypeOfEnum"> The type of Enumeration to search for the value in.</param>
        /// <param name="Name">The value sought </param>
        /// <returns>The string value of the requested enumeration.</returns>
        public static System.Object GetEnumByName(System.Type TypeOfEnum, string Name) {
            System.Reflection.FieldInfo[] fiMembers = TypeOfEnum.GetFields();
            foreach(System.Reflection.FieldInfo fi in fiMembers) {
                // Names are compared exactly, so "Red" does not match "red"; with no match, the
                // name string itself is returned instead of an enum value.
                if(fi.Name == Name) {
                    return fi.GetValue(fi.Name);
                }
            }
            return Name;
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
            // Works on the magnitude and then restores the sign, keeping only the low 30 bits:
            // 1073741825 (0x40000001) gives 1, -1073741825 gives -1, and a positive value below
            // 2^30 is returned unchanged.
            long mask = (instanceID < 0) ? -instanceID : instanceID;
            int original = (int)(mask & ((1 << 30) - 1));
            return (instanceID >= 0) ? original : -original;
        } 
        #endregion

        #region ToConcatenatedString
        /// <summary>
        /// Get a string containing the list of enumerated elements from the Enumerated type, comma separated.
        /// Method usage: string enumeratedList = gFlib.ToConcatenatedString(typeof(EnumType), flag);
        /// Flag = true to return the integer values as string, flag = false to return the key text.
        /// </summary>
        public static string ToConcatenatedString(Type TypeOfEnum, bool getValues) {
            string text = String.Empty;
            System.Reflection.FieldInfo[] fiMembers = TypeOfEnum.GetFields();
            int count = 0;
            foreach (FieldInfo fi in fiMembers) {
                // The first field returned by GetFields is skipped, and every other field is
                // appended with a trailing comma that TrimEnd removes; when the skipped field is
                // the enum's instance value field, enum { A = 1, B = 2 } gives "1,2" with
                // getValues and "A,B" without it.
                if (count == 0) {
                    count++;
                    continue;
                }
                if (getValues) {
                    // The boxed member is unboxed straight to int, so this branch needs an
                    // int-backed enum.
                    text += ((int)fi.GetValue(fi.Name)).ToString() + ",";
                }
                else {
                    text += fi.Name + ",";
                }
            }
            return text.TrimEnd(',');
        }
        #endregion

        #region ToInt
        public static int ToInt(Object EnumObject) {
            // Unboxing to int succeeds for an int-backed enum or a plain boxed int; a long-backed
            // enum or any other object throws InvalidCastException.
            return (int)EnumObject;
        }
        #endregion
        #region ToString
        public static string ToString(Object EnumObject) {
            // Returns the numeric value as text, e.g. "2", never the member name.
            return ToInt(EnumObject).ToString();
        }
        #endregion

        #region IsSet
        /// <summary>
        /// Check to see if a flag is on in an Enumerated type.
        /// </summary>
        public static bool IsSet<T>(T flags, T flag) where T : struct {
            // Boxing to object lets the generic T be unboxed as int, which only works for
            // int-backed enums. For example, flags 6 (binary 110) with flag 2 gives 6 & 2 = 2, so
            // the result is true; a flag of 0 always gives false.
            int flagsValue = (int)(Object)flags;
            int flagValue = (int)(Object)flag;

            return (flagsValue & flagValue) != 0;
        }
        #endregion
        #region Set
        /// <summary>
        /// Set a flag on in an Enumerated type.
        /// </summary>
        public static void Set<T>(ref T flags, T flag) where T : struct {
            int flagsValue = (int)(Object)flags;
            int flagValue = (int)(Object)flag;

            // The OR result is boxed as int and unboxed to T, which the runtime allows for an
            // int-backed enum; 4 | 1 stores 5 back through the ref parameter, and setting a flag
            // that is already on changes nothing.
            flags = (T)(Object)(flagsValue | flagValue);
        }
        #endregion
        #region Unset
        /// <summary>
        /// Unset a flag in an Enumerated type.
        /// </summary>
        public static void Unset<T>(ref T flags, T flag) where T : struct {
            int flagsValue = (int)(Object)flags;
            int flagValue = (int)(Object)flag;

            // Clears only the bits of flag, so 7 & ~2 = 5; clearing a flag that is not set leaves
            // flags unchanged.
            flags = (T)(Object)(flagsValue & (~flagValue));
        }
        #endregion
    }
}
