/*
 * Holds the installation settings that the wizard loads from a binary file and shows as text. Load
 * deserializes a Configuration with BinaryFormatter through MySerializationBinder, which resolves
 * each type name the stream asks for and rejects any outside a fixed list; Save writes the object
 * back without a binder. ReplaceTokens fills placeholders in page texts from the settings, and
 * GetSummaryTreeNodes builds a tree describing them. Both file methods log failures through
 * Default.flibProvider, so that provider must exist before either runs.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.IO;
using System.Reflection.Emit;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters;
using System.Runtime.Serialization.Formatters.Binary;
using System.Windows.Forms;

namespace Setup
{
    // ====================================================================================================================================

    internal sealed class MySerializationBinder : SerializationBinder
    {
        /// <summary>
        /// Resolves a type name from the stream. The type is first looked up in the loaded assembly
        /// whose simple name is __Uninstall, whatever assembly the stream records, then by the
        /// recorded assembly name, and the result must pass IsPermittedType. A type that is not
        /// found, not permitted, or whose lookup throws ends deserialization with a
        /// SerializationException.
        /// </summary>
        public override Type BindToType(string assemblyName, string typeName)
        {
            Type typeToDeserialize = null;
            try
            {
                foreach (Assembly a in AppDomain.CurrentDomain.GetAssemblies())
                {
                    // FullName begins with the simple name followed by a comma, so the first split
                    // part compares only the name and ignores version, culture and key.
                    if (a.FullName.Split(',')[0] == "__Uninstall")
                    {
                        // A miss here still leaves the loop, and the fallback below then tries the
                        // name with the recorded assembly.
                        typeToDeserialize = a.GetType(typeName);
                        break;
                    }
                }

                if (typeToDeserialize == null)
                    typeToDeserialize = Type.GetType(typeName + ", " + assemblyName, false);

                if (!IsPermittedType(typeToDeserialize))
                    typeToDeserialize = null;
            }
            catch
            {
                typeToDeserialize = null;
            }

            if (typeToDeserialize == null)
                throw new SerializationException("Type '" + typeName + "' is not permitted in the configuration file.");

            return typeToDeserialize;
        }

        /// <summary>
        /// Arrays are judged by their element type, List&lt;T&gt; by its type argument, and the
        /// listed primitive-like types always pass. Anything else must be non-generic and come from
        /// the __Uninstall assembly. For example, List&lt;string&gt; and string[] pass, while
        /// Dictionary&lt;string, string&gt; and List&lt;object&gt; fail.
        /// </summary>
        private static bool IsPermittedType(Type type)
        {
            if (type == null)
                return false;
            if (type.IsArray)
                return IsPermittedType(type.GetElementType());
            if (type.IsPrimitive || type.IsEnum || type == typeof(string) || type == typeof(decimal) ||
                type == typeof(DateTime) || type == typeof(TimeSpan) || type == typeof(Guid) || type == typeof(Version))
                return true;
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                foreach (Type argument in type.GetGenericArguments())
                {
                    if (!IsPermittedType(argument))
                        return false;
                }
                return true;
            }
            return !type.IsGenericType && type.Assembly.FullName.Split(',')[0] == "__Uninstall";
        }
    }

    // ====================================================================================================================================

    [Serializable]
    public class Configuration
    {
        #region Fields
        /// <summary>
        /// Should installation be done in a 32 bit environment regardless of system architecture.
        /// </summary>
        public bool Use32BitEnvironmentOn64BitSystems { get; set; }
        public string DestinationLocation { get; set; }
        public string ProductGUID { get; set; }
        public string ApplicationName { get; set; }
        public string ApplicationCamelCaseName { get; set; }
        public string ApplicationVersion { get; set; }
        public string ApplicationIconFile { get; set; }
        public string Manufacturer { get; set; }
        public string ManufacturerUrl { get; set; }
        public string ManufacturerSupportUrl  { get; set; }
        public SystemInfo SystemInfo { get; set; }
        public SqlInfo SqlInfo { get; set; }
        public SCCM2012Info Sccm2012Info { get; set; }
        public List<string> DirectoryList { get; set; }
        public List<string> FileList { get; set; }
        public bool AdminRightsRequired { get; set; }
        public long RequiredDiskSpaceMB { get; set; }
        public string StartMenuFolder { get; set; }
        public string StartMenuLinkFile { get; set; }
        #endregion

        #region Constructors

        /// <summary>
        /// Gives a new object fixed manufacturer name and links, requires admin rights, and starts
        /// empty lists so entries can be added without a null check. BinaryFormatter does not run
        /// this constructor, so a loaded object takes these values only from the file.
        /// </summary>
        public Configuration()
        {
            Manufacturer = "weldeDor";
            ManufacturerUrl = "http://www.weldedor.example";
            ManufacturerSupportUrl = "http://www.weldedor.example/support";

            AdminRightsRequired = true;

            DirectoryList = new List<string>();
            FileList = new List<string>();
            ApplicationIconFile = string.Empty;
        }

        #endregion

        #region Instance Methods
        /// <summary>
        /// Each placeholder is replaced with its property. The closing brace in every token keeps
        /// {MANUFACTURER} from matching inside {MANUFACTURERURL}. A null property removes its
        /// placeholder, since String.Replace treats a null replacement as empty, and a null
        /// strValue throws. Example: "{APPLICATIONNAME} {APPLICATIONVERSION}" with App and 2.1
        /// gives "App 2.1".
        /// </summary>
        public string ReplaceTokens(string strValue)
        {
            strValue = strValue.Replace("{PRODUCTGUID}", ProductGUID);
            strValue = strValue.Replace("{APPLICATIONNAME}", ApplicationName);
            strValue = strValue.Replace("{APPLICATIONCAMELCASENAME}", ApplicationCamelCaseName);
            strValue = strValue.Replace("{APPLICATIONVERSION}", ApplicationVersion);
            strValue = strValue.Replace("{MANUFACTURER}", Manufacturer);
            strValue = strValue.Replace("{MANUFACTURERURL}", ManufacturerUrl);
            strValue = strValue.Replace("{MANUFACTURERSUPPORTURL}", ManufacturerSupportUrl);

            return strValue;
        }

        #endregion

        #region Class Methods

        /// <summary>
        /// Returns null when the file is missing, cannot be opened or read, or holds a disallowed
        /// or different type; the cause goes to the log, not to the caller. The finally block
        /// closes the stream in every case.
        /// </summary>
        public static Configuration Load(string FileName)
        {
            RuntimeMethodHandle methodHandle = MethodBase.GetCurrentMethod().MethodHandle;
            Stream stream = null;

            try
            {
                if (!File.Exists(FileName))
                    throw new Exception("File '" + FileName + "' not found.");

                BinaryFormatter formatter = new BinaryFormatter();
                /*
                    Set the AssemblyFormat of the BinaryFormatter to FormatterAssemblyStyle.Simple 
                    to allow deserialization of objects when the assembly changed. 
                    For more details about binary serialization see: 
                    https://msdn.microsoft.com/en-us/library/system.runtime.serialization.formatters.binary.binaryformatter.aspx
                */
                formatter.AssemblyFormat = FormatterAssemblyStyle.Simple;
                // Every type named in the file passes through this binder, so only types
                // MySerializationBinder permits are created.
                formatter.Binder = new MySerializationBinder();

                stream = new FileStream(FileName, FileMode.Open, FileAccess.Read, FileShare.None);
                // A root object that is not a Configuration makes the cast throw, and the catch
                // turns that into a null result.
                return (Configuration)formatter.Deserialize(stream);
            }
            catch (Exception ex)
            {
                Default.flibProvider.Logging.LogEvent(methodHandle, ex.Message, ex.StackTrace, FuncLib.FLibErrorLevels.Error);
                return null;
            }
            finally
            {
                if (stream != null)
                    stream.Close();
            }
        }

        /// <summary>
        /// FileMode.Create replaces any existing file. When serialization throws, for example on a
        /// referenced object that is not serializable, the error is logged and false is returned.
        /// </summary>
        public bool Save(string FileName)
        {
            RuntimeMethodHandle methodHandle = MethodBase.GetCurrentMethod().MethodHandle;
            Stream stream = null;

            try
            {
                BinaryFormatter formatter = new BinaryFormatter();
                formatter.AssemblyFormat = FormatterAssemblyStyle.Simple;

                stream = new FileStream(FileName, FileMode.Create, FileAccess.Write, FileShare.None);
                formatter.Serialize(stream, this);

                return true;
            }
            catch (Exception ex)
            {
                Default.flibProvider.Logging.LogEvent(methodHandle, ex.Message, ex.StackTrace, FuncLib.FLibErrorLevels.Error);
                return false;
            }
            finally
            {
                if (stream != null)
                    stream.Close();
            }
        }

        /// <summary>
        /// The root names the application and version, the destination section is always present,
        /// and the system, SQL Server and SCCM sections appear only when their info objects are
        /// set. User name and password lines appear only when Windows or integrated authentication
        /// is off.
        /// </summary>
        public TreeNode GetSummaryTreeNodes()
        {
            TreeNode root = new TreeNode("Installation Summary for " + ApplicationName + " " + ApplicationVersion);
            TreeNode node;

            if (this.SystemInfo != null)
            {
                node = root.Nodes.Add("System");
                node.Nodes.Add("Computer Name: " + this.SystemInfo.ComputerName);
                node.Nodes.Add("Operating System: " + this.SystemInfo.ToString());
                node.Nodes.Add("Administrative Rights: " + this.SystemInfo.IsAdministrator.ToString());
            }

            node = root.Nodes.Add("Destination Location");
            node.Nodes.Add(this.DestinationLocation);

            if (this.SqlInfo != null)
            {
                node = root.Nodes.Add("SQL Server");
                node.Nodes.Add("Computer Name: " + this.SqlInfo.ComputerNamePhysicalNetBIOS);
                node.Nodes.Add("Windows Authentication: " + this.SqlInfo.WindowsAuthentication.ToString());
                if (!this.SqlInfo.WindowsAuthentication)
                {
                    node.Nodes.Add("Username: " + this.SqlInfo.Username);
                    // Shows one asterisk per character of what PasswordEncryptor.Decrypt returns,
                    // so an 8-character password appears as ********.
                    node.Nodes.Add("Password: " + new String('*', PasswordEncryptor.Decrypt(this.SqlInfo.Password).Length));
                }
                if (!string.IsNullOrEmpty(this.SqlInfo.SelectedDatabase))
                {
                    node.Nodes.Add("Selected Database: " + this.SqlInfo.SelectedDatabase);
                }
            }

            if (Sccm2012Info != null)
            {
                node = root.Nodes.Add("SCCM 2012 Server");
                node.Nodes.Add("Computer Name: " + Sccm2012Info.ComputerName);
                node.Nodes.Add("Site Code: " + Sccm2012Info.SiteCode);
                node.Nodes.Add("Site Name: " + Sccm2012Info.SiteName);
                node.Nodes.Add("Version: " + Sccm2012Info.SiteVersion);
                node.Nodes.Add("Build Number: " + Sccm2012Info.SiteBuildNumber);
                node.Nodes.Add("Integrated Authentication: " + Sccm2012Info.IntegratedAuthentication.ToString());
                if (!Sccm2012Info.IntegratedAuthentication)
                {
                    node.Nodes.Add("Username: " + Sccm2012Info.Username);
                    node.Nodes.Add("Password: " + new String('*', PasswordEncryptor.Decrypt(Sccm2012Info.Password).Length));
                }
            }

            return root;
        }
        
        #endregion
    }        
}
