/*
 * Looks for switches in a command-line argument array. Switches start with a dash, match
 * case-insensitively, and may carry a value after sep, as in -Key=Value. CheckForCommandLineKey
 * tests for a switch, GetCommandLineValue returns its value, and GetCommand and HasCommand test
 * the value of a -CMD switch.
 */
using System;

namespace FuncLib
{
    public static class FLibCMD
    {
        #region Constants
        /// <summary>Separator for your command - Value pairs. Value = comand + sep + "Value"</summary>
        /// <example> E.g. "-ExportRefinmentDll=c:\\temp\\dll"</example>
        internal const char sep = '=';
        #endregion

        #region "Class Methods"

        /// <summary>Check if commandline contains the given Command/Value</summary>
        /// <param name="args">Passed commandlineargs</param>
        /// <param name="Key">Command to check for</param>
        /// <param name="CheckValue">Specifies if this is just a command or if it also has a value assigned</param>
        /// <returns>bool</returns>
        public static bool CheckForCommandLineKey(string[] args, string Key, Boolean CheckValue)
        {
            // Adds the dash when missing and matches by prefix, so Key "log" also matches
            // "-LOGFILE"; only the first matching argument is examined. With CheckValue set, that
            // argument counts only if it contains sep. A null Key or args throws.
            Boolean RetVal = false;

            if (!Key.StartsWith("-")) Key = "-" + Key;
            Key = Key.ToUpper();
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i].ToUpper().StartsWith(Key))
                {
                    if (CheckValue == false)
                        RetVal = true;
                    else
                    {
                        string[] sParams = args[i].Split(FLibCMD.sep);
                        if (sParams.Length >= 2) RetVal = true;
                    }
                    break;
                }
            }
            return RetVal;
        }

        public static Boolean GetCommand(String[] args, String Command)
        {
            Boolean RetVal = false;
            Command = Command.ToUpper();

            for (int i = 0; i < args.Length; i++)
            {
                // Only the first argument starting with -CMD is examined, and a different value
                // there ends the search with false. Example: for -CMD=Uninstall, GetCommand(args,
                // "uninstall") is true, while -CMD=a=b splits into three parts and gives false.
                if (args[i].ToUpper().StartsWith("-CMD")) //sep = {=}
                {
                    string[] sParams = args[i].Split(FLibCMD.sep);
                    if ((sParams.Length == 2) && (sParams[1].ToUpper() == Command.ToUpper())) 
                        RetVal = true;
                    break;
                }
            }
            return RetVal;
        }

        /// <summary>Get value of a given command</summary>
        /// <param name="args">Passed commandlineargs</param>
        /// <param name="Key">Command who's value to get</param>
        /// <returns></returns>
        public static string GetCommandLineValue(string[] args, string Key)
        {
            // Returns the text after the first sep of the first argument whose name part equals
            // Key, compared trimmed and case-insensitively, or an empty string when none matches.
            // Later sep characters are put back, so -Path=a=b yields a=b; each part is trimmed, so
            // -Path= a = b also yields a=b.
            string RetVal = string.Empty;

            if (!Key.StartsWith("-")) Key = "-" + Key;
            Key = Key.ToUpper();
            for (int i = 0; i < args.Length; i++)
            {
                string[] sParams = args[i].Split(FLibCMD.sep);
                if (sParams[0].Trim().ToUpper() == Key)
                {
                    for (int j = 1; j < sParams.Length; j++)    //might contain more than one =
                    {
                        RetVal += sParams[j].Trim();
                        if (j < sParams.Length - 1)
                            RetVal += FLibCMD.sep;
                    }
                    break;
                }
            }
            return RetVal;
        }

        public static Boolean HasCommand(String[] args, String Command)
        {
            // Same result as GetCommand for the same arguments.
            return GetCommand(args, Command);
        }
        #endregion
    }
}
