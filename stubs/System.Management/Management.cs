// Stand-in for WMI (System.Management), whose Mono copy throws NotImplementedException: the members
// that ManagementProvider, SystemInfo, SCCM2012Info and FLibConverter call. Win32_OperatingSystem
// in root\cimv2 is answered from this machine; other instances come from the XML repository file
// that the environment variable WMI_REPOSITORY names. A class or instance it does not hold throws,
// as WMI does. Every instance keeps its class and namespace in __CLASS and __NAMESPACE, as WMI's do.
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml.Linq;

namespace System.Management
{
    public class ConnectionOptions
    {
        public string Username { get; set; }
        public string Password { get; set; }
    }

    public class EnumerationOptions
    {
        public bool ReturnImmediately { get; set; }
        public int BlockSize { get; set; }
        public bool Rewindable { get; set; }
    }

    public class ManagementPath
    {
        private string m_Namespace;

        public string Server { get; set; }

        /// <summary>
        /// A path of the form \\server\root\x also sets the server.
        /// </summary>
        public string NamespacePath
        {
            get { return m_Namespace; }
            set
            {
                string server;
                m_Namespace = Repository.SplitServer(value, out server);
                Server = server ?? Server;
            }
        }

        public string Path
        {
            get { return @"\\" + (Server ?? ".") + @"\" + m_Namespace; }
        }
    }

    public class ManagementScope
    {
        public ManagementScope(ManagementPath path, ConnectionOptions options)
        {
            // The connection options are dropped, so a user name and password change nothing,
            // while System.Management uses them to connect to the server.
            Path = path;
        }

        public ManagementPath Path { get; private set; }
    }

    public class ObjectQuery
    {
        internal readonly string m_Query;

        public ObjectQuery(string query)
        {
            m_Query = query;
        }
    }

    public class PropertyData
    {
        public object Value { get; internal set; }
    }

    public class PropertyDataCollection
    {
        private readonly Dictionary<string, object> m_Values;

        internal PropertyDataCollection(Dictionary<string, object> values)
        {
            m_Values = values;
        }

        public PropertyData this[string propertyName]
        {
            get
            {
                object value;
                // A missing property throws a plain Exception in this stub, where
                // System.Management throws a ManagementException with the NotFound code.
                if (!m_Values.TryGetValue(propertyName, out value))
                    throw new Exception("Not found");
                return new PropertyData { Value = value };
            }
        }
    }

    public class ManagementBaseObject
    {
        internal Dictionary<string, object> m_Values;
        internal string m_Path;

        internal ManagementBaseObject(Dictionary<string, object> values)
        {
            m_Values = values;
        }

        /// <summary>
        /// An object made from a path finds its instance here, on first use, as WMI binds late.
        /// </summary>
        public PropertyDataCollection Properties
        {
            get { return new PropertyDataCollection(m_Values = m_Values ?? Repository.Get(m_Path)); }
        }
    }

    public class ManagementObject : ManagementBaseObject
    {
        public ManagementObject(string path) : base(null)
        {
            m_Path = path;
        }
    }

    public class ManagementClass : ManagementObject
    {
        public ManagementClass(string path) : base(path)
        {
        }
    }

    public class ManagementObjectSearcher
    {
        private readonly ManagementScope m_Scope;
        private readonly ObjectQuery m_Query;

        public ManagementObjectSearcher(ManagementScope scope, ObjectQuery query, EnumerationOptions options)
        {
            // The enumeration options are not kept and have no effect in this stub.
            m_Scope = scope;
            m_Query = query;
        }

        /// <summary>
        /// Understands SELECT * FROM class, in the scope's namespace.
        /// </summary>
        public ManagementObjectCollection Get()
        {
            // Only SELECT * FROM a class passes. A WHERE clause or a list of properties, which WQL
            // allows, throws here.
            Match match = Regex.Match(m_Query.m_Query, @"^\s*SELECT\s+\*\s+FROM\s+(\w+)\s*$", RegexOptions.IgnoreCase);
            if (!match.Success)
                throw new Exception("Invalid query");
            List<ManagementBaseObject> found = Repository.Select(m_Scope.Path.NamespacePath, match.Groups[1].Value, new Dictionary<string, string>())
                .Select(values => new ManagementBaseObject(values)).ToList();
            // A class with no instances throws here as if it were unknown, while WMI returns an
            // empty collection for it.
            if (found.Count == 0)
                throw new Exception("Invalid class");
            return new ManagementObjectCollection(found);
        }
    }

    public class ManagementObjectCollection
    {
        private readonly List<ManagementBaseObject> m_Objects;

        internal ManagementObjectCollection(List<ManagementBaseObject> objects)
        {
            m_Objects = objects;
        }

        public ManagementObjectEnumerator GetEnumerator()
        {
            return new ManagementObjectEnumerator(m_Objects);
        }

        public class ManagementObjectEnumerator : IEnumerator, IDisposable
        {
            private readonly List<ManagementBaseObject> m_Objects;
            private int m_Index = -1;

            internal ManagementObjectEnumerator(List<ManagementBaseObject> objects)
            {
                m_Objects = objects;
            }

            public ManagementBaseObject Current
            {
                get { return m_Objects[m_Index]; }
            }

            object IEnumerator.Current
            {
                get { return Current; }
            }

            public bool MoveNext()
            {
                return ++m_Index < m_Objects.Count;
            }

            public void Reset()
            {
                m_Index = -1;
            }

            public void Dispose()
            {
            }
        }
    }

    /// <summary>
    /// DMTF date-times: yyyymmddHHMMSS.mmmmmm and the offset from UTC in minutes, as +060.
    /// </summary>
    public static class ManagementDateTimeConverter
    {
        public static string ToDmtfDateTime(DateTime date)
        {
            int offset = date.Kind == DateTimeKind.Utc ? 0 : (int)TimeZoneInfo.Local.GetUtcOffset(date).TotalMinutes;
            return date.ToString("yyyyMMddHHmmss.ffffff", CultureInfo.InvariantCulture) + (offset < 0 ? "-" : "+") + Math.Abs(offset).ToString("000");
        }

        /// <summary>
        /// Returns the local time.
        /// </summary>
        public static DateTime ToDateTime(string dmtfDate)
        {
            if (dmtfDate.Length != 25 || (dmtfDate[21] != '+' && dmtfDate[21] != '-'))
                throw new ArgumentOutOfRangeException("dmtfDate");
            DateTime time = DateTime.ParseExact(dmtfDate.Substring(0, 21), "yyyyMMddHHmmss.ffffff", CultureInfo.InvariantCulture);
            int offset = int.Parse(dmtfDate.Substring(21), NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture);
            return new DateTime(time.AddMinutes(-offset).Ticks, DateTimeKind.Utc).ToLocalTime();
        }
    }

    internal static class Repository
    {
        /// <summary>
        /// Splits \\server\root\x into server and root\x; root\x alone gives no server.
        /// </summary>
        internal static string SplitServer(string path, out string server)
        {
            server = null;
            if (path.StartsWith(@"\\"))
            {
                int end = path.IndexOf('\\', 2);
                server = path.Substring(2, end - 2);
                path = path.Substring(end);
            }
            return path.TrimStart('\\');
        }

        /// <summary>
        /// Finds the instance that a path such as \\server\root\x:Class.Key='a',Other="b\"c" or
        /// root\x:Class=@ (a singleton) names. The server is not asked: every one answers alike.
        /// </summary>
        internal static Dictionary<string, object> Get(string path)
        {
            string server;
            // The path needs a namespace before a colon, whereas System.Management resolves a path
            // without one in its default namespace, root\cimv2.
            int colon = path.IndexOf(':');
            string rest = path.Substring(colon + 1);
            int end = rest.IndexOfAny(new[] { '.', '=' });
            Dictionary<string, string> keys = new Dictionary<string, string>();
            for (int i = end + 1; end >= 0 && rest[end] == '.' && i < rest.Length; i++)
            {
                int equals = rest.IndexOf('=', i);
                string key = rest.Substring(i, equals - i);
                StringBuilder value = new StringBuilder();
                i = equals + 1;
                if (rest[i] == '"' || rest[i] == '\'')
                {
                    for (char quote = rest[i++]; rest[i] != quote; i++)
                        value.Append(rest[rest[i] == '\\' ? ++i : i]);
                    i++;
                }
                else
                {
                    for (; i < rest.Length && rest[i] != ','; i++)
                        value.Append(rest[i]);
                }
                keys[key] = value.ToString();
            }
            Dictionary<string, object> found = Select(SplitServer(path.Substring(0, colon), out server), end < 0 ? rest : rest.Substring(0, end), keys).FirstOrDefault();
            if (found == null)
                throw new Exception("Not found");
            return found;
        }

        internal static IEnumerable<Dictionary<string, object>> Select(string nameSpace, string className, Dictionary<string, string> keys)
        {
            return Instances().Where(values => Same(values["__NAMESPACE"], nameSpace) && Same(values["__CLASS"], className)
                && keys.All(key => values.ContainsKey(key.Key) && Same(values[key.Key], key.Value)));
        }

        private static bool Same(object value, string text)
        {
            return string.Equals(Convert.ToString(value, CultureInfo.InvariantCulture), text, StringComparison.OrdinalIgnoreCase);
        }

        private static Dictionary<string, object> NewInstance(string nameSpace, string className)
        {
            return new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase) { { "__NAMESPACE", nameSpace }, { "__CLASS", className } };
        }

        private static IEnumerable<Dictionary<string, object>> Instances()
        {
            string[] release = File.Exists("/etc/os-release") ? File.ReadAllLines("/etc/os-release") : new string[0];
            Dictionary<string, object> os = NewInstance(@"root\cimv2", "Win32_OperatingSystem");
            os["Caption"] = release.Where(line => line.StartsWith("PRETTY_NAME=")).Concat(release.Where(line => line.StartsWith("NAME=")))
                .Select(line => line.Substring(line.IndexOf('=') + 1).Trim('"')).FirstOrDefault() ?? Environment.OSVersion.VersionString;
            os["Version"] = Environment.OSVersion.Version.ToString();
            // ProductType is fixed at 1, a workstation, whereas WMI reports 2 on a domain
            // controller and 3 on a server.
            os["ProductType"] = 1u;
            os["OSLanguage"] = (uint)CultureInfo.InstalledUICulture.LCID;
            os["OSArchitecture"] = Environment.Is64BitOperatingSystem ? "64-bit" : "32-bit";
            yield return os;

            string repository = Environment.GetEnvironmentVariable("WMI_REPOSITORY");
            if (!string.IsNullOrEmpty(repository))
            {
                foreach (XElement instance in XDocument.Load(repository).Root.Elements("instance"))
                    yield return Read(instance);
            }
        }

        /// <summary>
        /// Reads &lt;instance namespace="root\x" class="C"&gt; with &lt;property name="P"&gt; elements.
        /// A property holds text, an array of strings (&lt;value&gt; elements) or an array of
        /// embedded objects (&lt;instance&gt; elements).
        /// </summary>
        private static Dictionary<string, object> Read(XElement instance)
        {
            Dictionary<string, object> values = NewInstance((string)instance.Attribute("namespace"), (string)instance.Attribute("class"));
            foreach (XElement property in instance.Elements("property"))
            {
                List<XElement> items = property.Elements().ToList();
                // Text values stay strings whatever their CIM type, where System.Management gives
                // typed values such as uint or bool.
                values[(string)property.Attribute("name")] = items.Count == 0 ? property.Value
                    : items[0].Name == "value" ? (object)items.Select(item => item.Value).ToArray()
                    : items.Select(item => new ManagementBaseObject(Read(item))).ToArray();
            }
            return values;
        }
    }
}
