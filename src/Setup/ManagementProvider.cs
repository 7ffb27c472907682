/*
 * Wraps access to a WMI namespace. Each constructor builds a ManagementScope from a namespace
 * path, an optional server and optional credentials, and the Get methods create classes, objects,
 * searchers and result sets from it. No method throws: on failure it returns null and stores the
 * exception in ManagementProviderException, which only the constructors reset, so callers should
 * check for null and read the field at once. The collection and enumerator methods build on
 * GetManagementObjectSearcher, so a failure there comes back to them as null.
 */
using System;
using System.Collections;
using System.Management;

namespace Setup
{
    public class ManagementProvider
    {
        private readonly ConnectionOptions m_ConnectionOptions = null;
        private readonly ManagementPath m_ManagementPath = null;

        private readonly string m_Server = null;
        private readonly string m_Path = null;
        private readonly string m_UserName = null;
        private readonly string m_Password = null;

        public ManagementScope managementScope
        { get; private set; }

        public Exception ManagementProviderException;

        public string Server
        {
            get { return m_Server; }
        }
        public string Path
        {
            get { return managementScope.Path.Path; }
        }

        /// <summary>
        /// The server, if any, comes from the namespace path and is read back from the parsed
        /// ManagementPath. Credentials are set only when a user name is given; a null or empty name
        /// connects as the current user.
        /// </summary>
        public ManagementProvider(string path, string username = null, string password = null)
        {
            ManagementProviderException = null;

            m_Path = path;
            m_UserName = username;
            m_Password = password;

            m_ConnectionOptions =
                new ConnectionOptions();

            if (!string.IsNullOrEmpty(m_UserName))
            {
                m_ConnectionOptions.Username = m_UserName;
                m_ConnectionOptions.Password = m_Password;
            }

            m_ManagementPath = new ManagementPath();
            m_ManagementPath.NamespacePath = path;

            m_Server = m_ManagementPath.Server;
            managementScope = new ManagementScope(m_ManagementPath, m_ConnectionOptions);
        }
        public ManagementProvider(string server, string path, string username = null, string password = null)
        {
            ManagementProviderException = null;

            m_Server = server;
            m_Path = path;
            m_UserName = username;
            m_Password = password;

            m_ConnectionOptions =
                new ConnectionOptions();

            if (!string.IsNullOrEmpty(m_UserName))
            {
                m_ConnectionOptions.Username = m_UserName;
                m_ConnectionOptions.Password = m_Password;
            }

            m_ManagementPath = new ManagementPath();
            m_ManagementPath.Server = server;
            m_ManagementPath.NamespacePath = path;

            managementScope = new ManagementScope(m_ManagementPath, m_ConnectionOptions);
        }

        /// <summary>
        /// Builds the class path from m_Path and the class name, for example
        /// "root\cimv2:Win32_Process"; managementScope, with its server and credentials, is not
        /// passed here.
        /// </summary>
        public ManagementClass GetManagementClass(string className)
        {
            try
            {
                return new ManagementClass(m_Path + ":" + className);
            }
            catch (Exception E)
            {
                ManagementProviderException = E;
                return null;
            }
        }
        /// <summary>
        /// instancePath is used exactly as given, so it must carry its own server and namespace;
        /// managementScope is not applied.
        /// </summary>
        public ManagementObject GetManagementObject(string instancePath)
        {
            try
            {
                return new ManagementObject(instancePath);
            }
            catch (Exception E)
            {
                ManagementProviderException = E;
                return null;
            }
        }
        /// <summary>
        /// Builds a searcher for the query text against managementScope with the options from
        /// GetEnumerationOptions; the query runs only when Get is called on it.
        /// </summary>
        public ManagementObjectSearcher GetManagementObjectSearcher(string query)
        {
            try
            {
                ObjectQuery objectQuery = new ObjectQuery(query);

                EnumerationOptions eOptions = GetEnumerationOptions();

                return new ManagementObjectSearcher(
                    managementScope, objectQuery, eOptions);
            }
            catch (Exception E)
            {
                ManagementProviderException = E;
                return null;
            }
        }
        /// <summary>
        /// A null searcher makes Get throw a NullReferenceException here, which overwrites the
        /// exception stored a moment earlier.
        /// </summary>
        public ManagementObjectCollection GetManagementObjectCollection(string query)
        {
            try
            {
                return GetManagementObjectSearcher(query).Get();
            }
            catch (Exception E)
            {
                ManagementProviderException = E;
                return null;
            }
        }
        public IEnumerator GetEnumerator(string query)
        {
            try
            {
                return GetManagementObjectCollection(query).GetEnumerator();
            }
            catch (Exception E)
            {
                ManagementProviderException = E;
                return null;
            }
        }

        /// <summary>
        /// ReturnImmediately lets Get return before all results arrive, BlockSize 1 fetches one
        /// object at a time, and Rewindable allows the results to be enumerated more than once. A
        /// fresh instance is built on every call, so callers may change it.
        /// </summary>
        public static EnumerationOptions GetEnumerationOptions()
        {
            EnumerationOptions enumOptions = new EnumerationOptions();
            enumOptions.ReturnImmediately = true;
            enumOptions.BlockSize = 1;
            enumOptions.Rewindable = true;

            return enumOptions;
        }
    }
}
