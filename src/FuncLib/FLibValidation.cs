/*
 * Checks on values before they are used.
 */
using System;

namespace FuncLib
{
    public static class FLibValidation
    {
        /// <summary>
        /// True for a string with content: null, empty and whitespace-only strings give false.
        /// </summary>
        public static Boolean IsString(string strValue)
        {
            return !String.IsNullOrWhiteSpace(strValue);
        }
    }
}
