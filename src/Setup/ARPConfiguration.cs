/*
 * Reads, writes and deletes a product's entry under the machine-wide Uninstall registry key, which
 * is the list Windows shows as installed programs. The ten string properties mirror the entry's
 * values: Load fills them from the registry, Save writes them back, and Delete removes the whole
 * key. Load and Delete both find the key through GetUninstallKey, which picks the 32-bit or 64-bit
 * registry view from the SystemInfo architecture. No public method throws; a failure is stored in
 * ARPInfoException and reported as a false or null result.
 */
using System;
using Microsoft.Win32;

namespace Setup
{
    // ====================================================================================================================================

    /// https://msdn.microsoft.com/de-de/library/windows/desktop/aa372105(v=vs.85).aspx
    internal class ARPConfiguration
    {
        #region Readonly Fields

        /// <summary>
        /// Supplies the OS architecture that decides which registry views GetUninstallKey searches,
        /// and any exception raised while gathering it, which Load and GetUninstallKey rethrow so
        /// it ends up in ARPInfoException.
        /// </summary>
        private readonly SystemInfo m_SystemInfo;

        #endregion

        #region Private Fields

        /// <summary>
        /// Names the subkey under Uninstall; Load and GetUninstallKey overwrite it on every call,
        /// and Save refuses to run while it is null or empty.
        /// </summary>
        private string m_ProductGuid;

        #endregion
        
        #region Constructors

        public ARPConfiguration()
        {
            m_SystemInfo = new SystemInfo(null);
        }

        public ARPConfiguration(string productGuid)
            : this()
        {
            m_ProductGuid = productGuid;
        }

        #endregion
        
        #region Fields

        /// <summary>
        /// Each property mirrors the registry value of the same name; Load sets every one, with an
        /// empty string for a missing value, and Save writes null ones as empty strings.
        /// </summary>
        public string DisplayIcon { get; set; }
        public string DisplayName { get; set; }
        public string DisplayVersion { get; set; }
        public string HelpLink { get; set; }
        public string InstallDate { get; set; }
        public string InstallLocation { get; set; }
        public string Publisher { get; set; }
        public string UninstallString { get; set; }
        public string URLInfoAbout { get; set; }
        public string URLUpdateInfo { get; set; }

        #endregion

        #region Public Properties

        public string ProductGuid { get { return m_ProductGuid; } }
        
        /// <summary>
        /// Possible exception during last operation.
        /// </summary>
        public Exception ARPInfoException { get; private set; }

        #endregion

        #region Instance Methods

        /// <summary>
        /// Copies the entry's values into the properties. Returns false, leaving the properties
        /// unchanged, when the key is found in no searched view or when the lookup sets
        /// ARPInfoException.
        /// </summary>
        public bool Load(string productGuid)
        {
            try
            {
                m_ProductGuid = productGuid;

                // Rethrowing sends a SystemInfo failure into the catch below, so it is kept in
                // ARPInfoException instead of escaping to the caller.
                if (m_SystemInfo.SystemInfoException != null)
                    throw m_SystemInfo.SystemInfoException;
                
                RegistryKey productKey = GetUninstallKey(productGuid);
                if ((ARPInfoException != null) || (productKey == null))
                    return false;

                // The GetValue default turns a missing value into an empty string, so ToString
                // never runs on null; a non-string value is kept as its ToString text, so a DWORD
                // of 5 becomes "5".
                DisplayIcon = productKey.GetValue("DisplayIcon", string.Empty).ToString();
                DisplayName = productKey.GetValue("DisplayName", string.Empty).ToString();
                DisplayVersion = productKey.GetValue("DisplayVersion", string.Empty).ToString();
                HelpLink = productKey.GetValue("HelpLink", string.Empty).ToString();
                InstallDate = productKey.GetValue("InstallDate", string.Empty).ToString();
                InstallLocation = productKey.GetValue("InstallLocation", string.Empty).ToString();
                Publisher = productKey.GetValue("Publisher", string.Empty).ToString();
                UninstallString = productKey.GetValue("UninstallString", string.Empty).ToString();
                URLInfoAbout = productKey.GetValue("URLInfoAbout", string.Empty).ToString();
                URLUpdateInfo = productKey.GetValue("URLUpdateInfo", string.Empty).ToString();
                productKey.Close();
            }
            catch (Exception ex)
            {
                ARPInfoException = ex;
                return false;
            }

            return true;
        }

        /// <summary>
        /// A missing entry counts as success, so calling Delete twice returns true both times; only
        /// a lookup or deletion error gives false.
        /// </summary>
        public bool Delete(string productGuid)
        {
            try
            {
                RegistryKey baseKey;
                RegistryKey productKey = GetUninstallKey(productGuid, out baseKey);
                if (ARPInfoException != null)
                    return false;

                if (productKey == null)
                    return true;

                // baseKey is the view in which GetUninstallKey found the entry, so on a 64-bit
                // system the 32-bit copy is deleted when one exists, and the 64-bit one otherwise.
                productKey.Close();
                baseKey.DeleteSubKeyTree(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\" + productGuid);
                baseKey.Close();
            }
            catch (Exception ex)
            {
                ARPInfoException = ex;
                return false;
            }

            return true;
        }

        /// <summary>
        /// A non-null productGuid replaces the stored GUID before the check. Unlike Load, this
        /// method never consults SystemInfo, so the entry goes to whichever view the caller passes.
        /// </summary>
        public bool Save(RegistryView registryView = RegistryView.Default, string productGuid = null)
        {
            if (productGuid != null)
                m_ProductGuid = productGuid;

            try
            {
                if (!FuncLib.FLibValidation.IsString(m_ProductGuid))
                    throw new Exception("The Product GUID must not be empty.");
                
                RegistryKey baseKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, registryView);
                // CreateSubKey opens an existing key for writing, so saving over an existing entry
                // overwrites its values instead of failing.
                RegistryKey productKey = baseKey.CreateSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\" + ProductGuid);
                if (productKey == null)
                    throw new Exception("Unable to create uninstall key for product GUID '" + ProductGuid + "*.");

                productKey.SetValue("DisplayIcon", DisplayIcon ?? "", RegistryValueKind.String);
                productKey.SetValue("DisplayName", DisplayName ?? "", RegistryValueKind.String);
                productKey.SetValue("DisplayVersion", DisplayVersion ?? "", RegistryValueKind.String);
                productKey.SetValue("HelpLink", HelpLink ?? "", RegistryValueKind.String);
                productKey.SetValue("InstallDate", InstallDate ?? "", RegistryValueKind.String);
                productKey.SetValue("InstallLocation", InstallLocation ?? "", RegistryValueKind.String);
                productKey.SetValue("Publisher", Publisher ?? "", RegistryValueKind.String);
                productKey.SetValue("UninstallString", UninstallString ?? "", RegistryValueKind.String);
                productKey.SetValue("URLInfoAbout", URLInfoAbout ?? "", RegistryValueKind.String);
                productKey.SetValue("URLUpdateInfo", URLUpdateInfo ?? "", RegistryValueKind.String);

                productKey.Flush();
                productKey.Close();
                baseKey.Close();
            }
            catch (Exception ex)
            {
                ARPInfoException = ex;
                return false;
            }

            return true;
        }

        public RegistryKey GetUninstallKey(string productGuid)
        {
            RegistryKey baseKey;
            return GetUninstallKey(productGuid, out baseKey);
        }

        /// <summary>
        /// Opens the entry writable and sets baseKey to the view it came from. A 32-bit system
        /// searches only the 32-bit view; a 64-bit system tries the 32-bit view first, so an entry
        /// present in both is found there. Any other architecture value returns null without
        /// recording an error.
        /// </summary>
        public RegistryKey GetUninstallKey(string productGuid, out RegistryKey baseKey)
        {
            baseKey = null;
            RegistryKey productKey;

            try
            {
                m_ProductGuid = productGuid;
                ARPInfoException = null;

                if (m_SystemInfo.SystemInfoException != null)
                    throw m_SystemInfo.SystemInfoException;

                if (m_SystemInfo.OSArchitecture == SystemInfo.OSArchitectures.bit32)
                {
                    baseKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32);
                    productKey = baseKey.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\" + productGuid, true);
                    if (productKey == null)
                        return null;
                }
                else if (m_SystemInfo.OSArchitecture == SystemInfo.OSArchitectures.bit64)
                {
                    baseKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32);
                    productKey = baseKey.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\" + productGuid, true);
                    if (productKey == null)
                    {
                        // After a miss in both views the out value is left as the 64-bit base key,
                        // although null is returned.
                        baseKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64);
                        productKey = baseKey.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\" + productGuid, true);
                        if (productKey == null)
                            return null;
                    }
                }
                else
                {
                    return null;
                }
            }
            catch (Exception ex)
            {
                ARPInfoException = ex;
                return null;
            }

            return productKey;
        }

        #endregion
    }

    // ====================================================================================================================================
}
