/*
 * Covers the FuncLib utility classes, one area per test. The areas are command-line parsing in
 * FLibCMD, conversions in FLibConverter including dates and SecureString, and enum descriptions
 * and flag helpers in FLibEnums. They also include the string, path, user and hash helpers in
 * FLibHelper, the registry read behind Is64BitOperatingSystem, deep copying through ObjectCopier,
 * and a PasswordEncryptor round trip. Most assertions pair a normal input with a bad or empty one,
 * pinning down the fallback value each helper returns instead of throwing. The registry test
 * changes machine-wide state and restores it in a finally block.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.IO;
using System.Linq;
using System.Security;
using FuncLib;
using Microsoft.Win32;
using Setup;
using Xunit;

namespace Setup.Tests
{
    public class FuncLibTests
    {
        /// <summary>
        /// Flag values, one of them with a Description, so lookups by name, by description and on
        /// combined values can be told apart.
        /// </summary>
        [Flags]
        public enum Color
        {
            [Description("Bright red")] Red = 1,
            Green = 2,
            Blue = 4
        }

        [Fact]
        public void CmdFindsSwitchesValuesAndCommand()
        {
            // Keys start with "-". The LogFile value carries spaces around the path and an inner
            // equals sign.
            string[] args = { "-LogFile= c:\\x = y", "-Quiet", "-CMD=Uninstall", "/Other" };
            // Key matching ignores case; with false the key must match the whole switch name.
            Assert.True(FLibCMD.CheckForCommandLineKey(args, "quiet", false));
            Assert.False(FLibCMD.CheckForCommandLineKey(args, "-QUIET", true));
            // With true a leading part of the name is enough, so "log" matches LogFile. A key
            // given with its dash does not match.
            Assert.True(FLibCMD.CheckForCommandLineKey(args, "log", true));
            // The switch written with "/" is not found.
            Assert.False(FLibCMD.CheckForCommandLineKey(args, "other", false));
            // Spaces are dropped from the value, and only the first equals sign separates key from
            // value.
            Assert.Equal("c:\\x=y", FLibCMD.GetCommandLineValue(args, "logfile"));
            // Value lookup needs the full key name, so "log" gives an empty string.
            Assert.Equal("", FLibCMD.GetCommandLineValue(args, "log"));
            Assert.True(FLibCMD.GetCommand(args, "uninstall"));
            Assert.False(FLibCMD.HasCommand(args, "install"));
            // Two CMD switches make the lookup fail, even though one of them equals the command.
            Assert.False(FLibCMD.GetCommand(new[] { "-CMD=a=b", "-CMD=a" }, "a"));
        }

        [Fact]
        public void ConverterConvertsAndFallsBackOnBadInput()
        {
            Assert.Equal("1", FLibConverter.BoolToIntString(true));
            // Each byte becomes two uppercase hex digits; null gives an empty string.
            Assert.Equal("0AFF", FLibConverter.ByteArrayToString(new byte[] { 0x0A, 0xFF }));
            Assert.Equal("", FLibConverter.ByteArrayToString(null));
            Assert.Equal(new byte[] { 0x0A, 0xFF }, FLibConverter.StringToByteArray("0aFF"));
            // An odd length or a non-hex digit gives null instead of an exception.
            Assert.Null(FLibConverter.StringToByteArray("0aF"));
            Assert.Null(FLibConverter.StringToByteArray("zz"));
            // Each character becomes two hex digits; the round trip below keeps a newline intact.
            Assert.Equal("3222", FLibConverter.StringToHexString("2\""));
            Assert.Equal("2\"", FLibConverter.HexStringToString("3222"));
            Assert.Null(FLibConverter.HexStringToString("322"));
            Assert.Null(FLibConverter.HexStringToString("zz"));
            Assert.Null(FLibConverter.StringToHexString(null));
            Assert.Equal("a\nb", FLibConverter.HexStringToString(FLibConverter.StringToHexString("a\nb")));

            Assert.Equal(42, FLibConverter.StringToInt32("42"));
            // Input that is not a whole number gives 0.
            Assert.Equal(0, FLibConverter.StringToInt32("1.5"));
            // "yes", "Checked" and "1" read as true, while "on" and null read as false.
            Assert.True(FLibConverter.StringToBool("yes") && FLibConverter.StringToBool("Checked") && FLibConverter.StringToBool("1"));
            Assert.False(FLibConverter.StringToBool("on") || FLibConverter.StringToBool(null));

            // Items are concatenated and uppercased; a single null item empties the whole result.
            Assert.Equal("AB1", FLibConverter.ItemArrayToString(new object[] { "ab", 1 }));
            Assert.Equal("", FLibConverter.ItemArrayToString(new object[] { "ab", null }));
            DataTable table = new DataTable();
            table.Columns.Add("Id", typeof(int));
            table.Columns.Add("Name");
            table.Rows.Add(7, "ab");
            Assert.Equal("7AB", FLibConverter.DataTableRowToString(ref table, 0));
            // Columns to leave out are matched by name ignoring case, so "ID" drops Id. A row
            // index past the end gives an empty string.
            Assert.Equal("AB", FLibConverter.DataTableRowToString(ref table, 0, new[] { "ID" }.ToList()));
            Assert.Equal("", FLibConverter.DataTableRowToString(ref table, 1));
            // A space is inserted before each inner capital letter.
            Assert.Equal("My Product Name", FLibConverter.StringToTitleCase("MyProductName"));
            Assert.Equal("", FLibConverter.ToString(null));
        }

        [Fact]
        public void ConverterDatesAndSecureString()
        {
            DateTime date = new DateTime(2024, 3, 7, 9, 5, 1);
            // The ISO form separates the date parts with dashes; the SQL form writes them
            // together.
            Assert.Equal("2024-03-07 09:05:01", FLibConverter.DateTimeToISO8601DateTime(date));
            Assert.Equal("20240307 09:05:01", FLibConverter.DateTimeToSQLDateTime(date));
            Assert.Equal(date, FLibConverter.StringToDateTime("2024-03-07 09:05:01"));
            // An unreadable date gives DateTime.MinValue, while the SCCM variant below falls back
            // to the current time.
            Assert.Equal(DateTime.MinValue, FLibConverter.StringToDateTime("no date"));
            Assert.Equal(date, FLibConverter.StringToDateTimeSCCM("2024-03-07 09:05:01"));
            Assert.InRange(FLibConverter.StringToDateTimeSCCM("no date"), DateTime.Now.AddMinutes(-1), DateTime.Now);

            SecureString secure = new SecureString();
            foreach (char c in "pa$$") secure.AppendChar(c);
            Assert.Equal("pa$$", secure.StringToUnsecureString());
            // The extension method throws for a null SecureString.
            Assert.Throws<ArgumentNullException>(() => ((SecureString)null).StringToUnsecureString());
        }

        [Fact]
        public void EnumsDescribeLookUpListAndFlag()
        {
            Assert.Equal("Bright red", FLibEnums.GetEnumDescription(Color.Red));
            Assert.Equal("Green", FLibEnums.GetEnumDescription(Color.Green));
            // A combined value matches no single member and gives an empty string. The lookup by
            // type and name is case-sensitive.
            Assert.Equal("", FLibEnums.GetEnumDescription(Color.Red | Color.Green));
            Assert.Equal("Bright red", FLibEnums.GetEnumDescription(typeof(Color), "Red"));
            Assert.Equal("", FLibEnums.GetEnumDescription(typeof(Color), "red"));
            // GetEnumValue accepts a description or a name and returns the member. When nothing
            // matches, it returns the input string itself, as GetEnumByName also does.
            Assert.Equal(Color.Red, FLibEnums.GetEnumValue(typeof(Color), "Bright red"));
            Assert.Equal(Color.Blue, FLibEnums.GetEnumValue(typeof(Color), "Blue"));
            Assert.Equal("none", FLibEnums.GetEnumValue(typeof(Color), "none"));
            Assert.Equal(Color.Green, FLibEnums.GetEnumByName(typeof(Color), "Green"));
            Assert.Equal("green", FLibEnums.GetEnumByName(typeof(Color), "green"));
            // true lists the numeric values and false the names, in declaration order.
            Assert.Equal("1,2,4", FLibEnums.ToConcatenatedString(typeof(Color), true));
            Assert.Equal("Red,Green,Blue", FLibEnums.ToConcatenatedString(typeof(Color), false));
            Assert.Equal("4", FLibEnums.ToString(Color.Blue));
            // GetEventID returns -1 for this code.
            Assert.Equal(-1, FLibEnums.GetEventID(-1073741825));

            Color flags = Color.Blue;
            // Set ORs the flag in and Unset clears it; clearing Green, which was never set,
            // changes nothing.
            FLibEnums.Set(ref flags, Color.Red);
            Assert.Equal(Color.Blue | Color.Red, flags);
            Assert.True(FLibEnums.IsSet(flags, Color.Red));
            Assert.False(FLibEnums.IsSet(flags, Color.Green));
            FLibEnums.Unset(ref flags, Color.Blue);
            FLibEnums.Unset(ref flags, Color.Green);
            Assert.Equal(Color.Red, flags);
        }

        [Fact]
        public void HelperFormatsNamesFoldersUserAndHashes()
        {
            // Expects a GUID in braces with uppercase hex digits.
            Assert.Matches("^{[0-9A-F]{8}(-[0-9A-F]{4}){3}-[0-9A-F]{12}}$", FLibHelper.CreateGUID());
            // Single quotes are doubled.
            Assert.Equal("it''s", FLibHelper.EscapeQuotes("it's"));
            System.Collections.Generic.List<string> excluded;
            // Calls to the named function are removed ignoring case, and only their argument text
            // stays. The out list receives each argument list in upper case, in order.
            Assert.Equal("x + a,b - a,b", FLibHelper.ExludeFunctionCalls("x + Upper(a,b) - upper(a,b)", "upper", out excluded));
            Assert.Equal(new[] { "A,B", "A,B" }, excluded);
            Assert.Equal("x", FLibHelper.ExludeFunctionCalls("x", "upper", out excluded));
            // MyUpper is a different name and is left alone; only the standalone upper call is
            // unwrapped.
            Assert.Equal("MyUpper(a) + b", FLibHelper.ExludeFunctionCalls("MyUpper(a) + upper(b)", "upper"));
            // excluded still holds the result of the "x" call: when no call is found, the list is
            // null.
            Assert.Null(excluded);
            // These helpers report the FuncLib assembly, not the test assembly.
            Assert.Equal("FuncLib", FLibHelper.GetApplicationName());
            Assert.Equal("FuncLib 1.0.0.0", FLibHelper.GetApplicationInfo());
            string folder = Path.GetDirectoryName(typeof(FLibHelper).Assembly.Location);
            Assert.Equal(folder, FLibHelper.GetAssemblyDirectory());
            Assert.Equal(folder, FLibHelper.GetCurrentDirectory());
            Assert.Equal(Environment.UserDomainName + "\\" + Environment.UserName, FLibHelper.GetRequestingUser());
            Assert.Equal("a9993e364706816aba3e25717850c26c9cd0d89d", FLibHelper.GetSHA1Hash("abc"));
            // Counting ignores case: a, A and a give 3.
            Assert.Equal(3, FLibHelper.OccurencesOfChar("BanAna", 'a'));
        }

        [Fact]
        public void Is64BitReadsProcessorArchitectureFromRegistry()
        {
            const string path = @"SYSTEM\CurrentControlSet\Control\Session Manager\Environment", name = "PROCESSOR_ARCHITECTURE";
            string created = null, part = null;
            // Walks the path one level at a time and records the first key that does not exist
            // yet, so the finally block removes only keys this test created.
            foreach (string s in path.Split('\\'))
            {
                part = part == null ? s : part + "\\" + s;
                if (created == null && Registry.LocalMachine.OpenSubKey(part) == null)
                    created = part;
            }
            RegistryKey key = Registry.LocalMachine.CreateSubKey(path);
            // Keeps any existing value so the machine is left as it was.
            object old = key.GetValue(name);
            try
            {
                key.SetValue(name, "AMD64");
                Assert.True(FLibHelper.Is64BitOperatingSystem());
                key.SetValue(name, "x86");
                Assert.False(FLibHelper.Is64BitOperatingSystem());
                // A missing value counts as not 64-bit.
                key.DeleteValue(name);
                Assert.False(FLibHelper.Is64BitOperatingSystem());
            }
            finally
            {
                if (old != null)
                    key.SetValue(name, old);
                else
                    key.DeleteValue(name, false);
                key.Close();
                if (created != null)
                    Registry.LocalMachine.DeleteSubKeyTree(created);
            }
        }

        [Fact]
        public void ObjectCopierCopiesDeepAndRefusesUnserializable()
        {
            Configuration source = new Configuration { ApplicationName = "App" };
            source.FileList.Add("a.txt");
            Configuration copy = ObjectCopier.Clone(source);
            // The copy has its own list rather than a shared reference, so the clone is deep.
            Assert.NotSame(source.FileList, copy.FileList);
            Assert.Equal("App", copy.ApplicationName);
            Assert.Equal(new[] { "a.txt" }, copy.FileList);
            Assert.Null(ObjectCopier.Clone<Configuration>(null));
            // Cloning an FLibProvider throws ArgumentException.
            Assert.Throws<ArgumentException>(() => ObjectCopier.Clone(new FLibProvider()));
        }

        [Fact]
        public void PasswordEncryptorDecryptsWhatItEncrypted()
        {
            // Encryption must change the text, and decryption must restore it exactly, including
            // the non-ASCII letter.
            string crypted = PasswordEncryptor.Encrypt("Secret pa$$wörd");
            Assert.NotEqual("Secret pa$$wörd", crypted);
            Assert.Equal("Secret pa$$wörd", PasswordEncryptor.Decrypt(crypted));
        }
    }
}
