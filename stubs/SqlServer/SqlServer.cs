// Stand-in for SQL Server: speaks TDS 7.4 on a loopback port (pre-login without encryption, a SQL
// login checked against its one user and password, SQL batches). It answers
// "SELECT SERVERPROPERTY('<name>') AS <alias>" from its own table (NULL for a name it does not
// know) and "SELECT name FROM sys.databases [WHERE name NOT IN (...)] [ORDER BY name]" from the
// databases it was given; anything else gets an error message.
// By hand: mono SqlServer.exe <port> <user> <password> [database ...]
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

namespace Stubs
{
    public sealed class SqlServer : IDisposable
    {
        // SQL_Latin1_General_CP1_CI_AS: LCID 1033 with its compare flags, sort id 52.
        private static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };
        private readonly TcpListener m_listener;
        private readonly string m_user, m_password;
        private readonly string[] m_databases;
        /// <summary>
        /// These values are fixed apart from the machine name, whatever host runs this stub, while
        /// SQL Server reports its own build, edition, collation and settings.
        /// </summary>
        private readonly Dictionary<string, object> m_properties = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase)
        {
            { "BuildClrVersion", "v4.0.30319" }, { "Collation", "SQL_Latin1_General_CP1_CI_AS" },
            { "ComputerNamePhysicalNetBIOS", Environment.MachineName }, { "Edition", "Developer Edition (64-bit)" },
            { "EditionID", -2117995310 }, { "IsClustered", 0 }, { "IsFullTextInstalled", 1 },
            { "IsIntegratedSecurityOnly", 0 }, { "IsSingleUser", 0 }, { "LCID", 1033 },
            { "ProductVersion", "15.0.2000.5" }, { "ProductLevel", "RTM" },
        };

        public SqlServer(int port, string user, string password, params string[] databases)
        {
            // Only loopback clients can connect here, whereas SQL Server listens on the addresses
            // it is configured for.
            m_listener = new TcpListener(IPAddress.Loopback, port);
            m_user = user;
            m_password = password;
            m_databases = databases;
        }

        public static void Main(string[] args)
        {
            new SqlServer(int.Parse(args[0]), args[1], args[2], args.Skip(3).ToArray()).Start();
            Console.WriteLine("Listening on 127.0.0.1," + args[0]);
            Thread.Sleep(Timeout.Infinite);
        }

        public SqlServer Start()
        {
            m_listener.Start();
            new Thread(() =>
            {
                try
                {
                    while (true)
                    {
                        TcpClient client = m_listener.AcceptTcpClient();
                        new Thread(() => Serve(client)) { IsBackground = true }.Start();
                    }
                }
                catch (SocketException) { }
            }) { IsBackground = true }.Start();
            return this;
        }

        public void Dispose()
        {
            m_listener.Stop();
        }

        private void Serve(TcpClient client)
        {
            using (client)
            using (NetworkStream stream = client.GetStream())
            {
                try
                {
                    byte type;
                    byte[] data;
                    while ((data = Read(stream, out type)) != null)
                    {
                        MemoryStream reply = new MemoryStream();
                        BinaryWriter w = new BinaryWriter(reply);
                        bool open = true;
                        if (type == 0x12)
                        {
                            // VERSION 15.0.2000 and ENCRYPTION = ENCRYPT_NOT_SUP, then the terminator.
                            w.Write(new byte[] { 0, 0, 11, 0, 6, 1, 0, 17, 0, 1, 0xFF, 15, 0, 0x07, 0xD0, 0, 0, 2 });
                        }
                        else if (type == 0x10)
                        {
                            open = Login(data, w);
                        }
                        else if (type == 0x01)
                        {
                            int headers = BitConverter.ToInt32(data, 0);
                            Batch(Encoding.Unicode.GetString(data, headers, data.Length - headers), w);
                        }
                        else
                        {
                            // Any other packet type, such as an RPC request or an attention, ends
                            // the connection, while SQL Server would process it.
                            return;
                        }
                        Send(stream, reply.ToArray());
                        if (!open)
                        {
                            return;
                        }
                    }
                }
                catch (IOException) { }
            }
        }

        private bool Login(byte[] data, BinaryWriter w)
        {
            // The client sends the password with each byte's nibbles swapped and then XORed with 0xA5.
            int at = BitConverter.ToUInt16(data, 44);
            for (int i = at; i < at + BitConverter.ToUInt16(data, 46) * 2; i++)
            {
                int b = data[i] ^ 0xA5;
                data[i] = (byte)(b >> 4 | b << 4);
            }
            string user = Field(data, 40);
            if (!String.Equals(user, m_user, StringComparison.OrdinalIgnoreCase) || Field(data, 44) != m_password)
            {
                Error(w, 18456, 14, "Login failed for user '" + user + "'.");
                return false;
            }
            // Any database name is accepted and sent back unchecked, and an empty one gives
            // master. SQL Server refuses a login to a database that does not exist, and otherwise
            // uses the login's default database.
            string database = Field(data, 68);
            database = database.Length == 0 ? "master" : database;
            w.Write((byte)0xE3);
            w.Write((ushort)(3 + database.Length * 2));
            w.Write((byte)1);
            Text(w, database, 1);
            w.Write((byte)0);
            w.Write(new byte[] { 0xE3, 8, 0, 7, 5 });
            w.Write(Collation);
            w.Write((byte)0);
            w.Write(new byte[] { 0xAD, 28, 0, 1, 0x74, 0, 0, 4 });
            Text(w, "SqlServer", 1);
            w.Write(new byte[] { 15, 0, 0x07, 0xD0 });
            Done(w, 0, 0);
            return true;
        }

        private void Batch(string query, BinaryWriter w)
        {
            RegexOptions ci = RegexOptions.IgnoreCase;
            Match m = Regex.Match(query, @"^\s*SELECT\s+SERVERPROPERTY\s*\(\s*'([^']*)'\s*\)\s+AS\s+(\w+)\s*;?\s*$", ci);
            if (m.Success)
            {
                object value;
                m_properties.TryGetValue(m.Groups[1].Value, out value);
                // One sql_variant column: a NULL, an int, or an nvarchar with its collation and maximum length.
                Column(w, m.Groups[2].Value, 1, 0x62, BitConverter.GetBytes(8009));
                w.Write((byte)0xD1);
                string text = value as string;
                if (value == null)
                {
                    w.Write(0);
                }
                else if (text == null)
                {
                    w.Write(6);
                    w.Write(new byte[] { 0x38, 0 });
                    w.Write((int)value);
                }
                else
                {
                    w.Write(9 + text.Length * 2);
                    w.Write(new byte[] { 0xE7, 7 });
                    w.Write(Collation);
                    w.Write((ushort)8000);
                    Text(w, text, 0);
                }
                Done(w, 0x10, 1);
                return;
            }
            m = Regex.Match(query, @"^\s*SELECT\s+name\s+FROM\s+sys\.databases(\s+WHERE\s+name\s+NOT\s+IN\s*\(([^)]*)\))?(\s+ORDER\s+BY\s+name(\s+ASC|\s+(DESC))?)?\s*;?\s*$", ci);
            if (m.Success)
            {
                HashSet<string> excluded = new HashSet<string>(Regex.Matches(m.Groups[2].Value, "'([^']*)'").Cast<Match>().Select(n => n.Groups[1].Value), StringComparer.OrdinalIgnoreCase);
                // Only the names given to the constructor are listed, so master, tempdb, model and
                // msdb appear only if passed. SQL Server always lists them in sys.databases.
                IEnumerable<string> names = m_databases.Where(n => !excluded.Contains(n));
                if (m.Groups[3].Success)
                {
                    names = names.OrderBy(n => n, StringComparer.OrdinalIgnoreCase);
                    names = m.Groups[5].Success ? names.Reverse() : names;
                }
                // One sysname column: nvarchar(128).
                Column(w, "name", 0, 0xE7, new byte[] { 0, 1 }.Concat(Collation).ToArray());
                int count = 0;
                foreach (string name in names)
                {
                    w.Write((byte)0xD1);
                    w.Write((ushort)(name.Length * 2));
                    Text(w, name, 0);
                    count++;
                }
                Done(w, 0x10, count);
                return;
            }
            // Every other batch, valid T-SQL included, gets this error at severity 16, where SQL
            // Server would run it.
            Error(w, 50000, 16, "The stand-in does not run this batch: " + query);
        }

        private static void Column(BinaryWriter w, string name, ushort flags, byte type, byte[] typeInfo)
        {
            w.Write((byte)0x81);
            w.Write((ushort)1);
            w.Write(0);
            w.Write(flags);
            w.Write(type);
            w.Write(typeInfo);
            Text(w, name, 1);
        }

        private static void Error(BinaryWriter w, int number, byte severity, string message)
        {
            w.Write((byte)0xAA);
            w.Write((ushort)(14 + message.Length * 2));
            w.Write(number);
            w.Write((byte)1);
            w.Write(severity);
            Text(w, message, 2);
            w.Write((ushort)0);
            w.Write(1);
            Done(w, 2, 0);
        }

        private static void Done(BinaryWriter w, ushort status, long count)
        {
            w.Write((byte)0xFD);
            w.Write(status);
            w.Write((ushort)0xC1);
            w.Write(count);
        }

        // UTF-16 text after a length in characters of 0, 1 or 2 bytes.
        private static void Text(BinaryWriter w, string text, int prefix)
        {
            byte[] bytes = Encoding.Unicode.GetBytes(text);
            if (prefix == 1)
            {
                w.Write((byte)text.Length);
            }
            else if (prefix == 2)
            {
                w.Write((ushort)text.Length);
            }
            w.Write(bytes);
        }

        private static string Field(byte[] data, int at)
        {
            return Encoding.Unicode.GetString(data, BitConverter.ToUInt16(data, at), BitConverter.ToUInt16(data, at + 2) * 2);
        }

        private static byte[] Read(Stream stream, out byte type)
        {
            MemoryStream message = new MemoryStream();
            byte[] header = new byte[8];
            type = 0;
            do
            {
                if (!Fill(stream, header))
                {
                    return null;
                }
                byte[] body = new byte[(header[2] << 8 | header[3]) - 8];
                if (!Fill(stream, body))
                {
                    return null;
                }
                message.Write(body, 0, body.Length);
                type = header[0];
            } while ((header[1] & 1) == 0);
            return message.ToArray();
        }

        private static bool Fill(Stream stream, byte[] buffer)
        {
            for (int n = 0, r; n < buffer.Length; n += r)
            {
                if ((r = stream.Read(buffer, n, buffer.Length - n)) == 0)
                {
                    return false;
                }
            }
            return true;
        }

        // Tabular-result packets of at most 4096 bytes, the last one marked end-of-message.
        private static void Send(Stream stream, byte[] data)
        {
            int offset = 0;
            do
            {
                int n = Math.Min(4088, data.Length - offset);
                byte[] packet = new byte[n + 8];
                packet[0] = 4;
                packet[1] = (byte)(offset + n == data.Length ? 1 : 0);
                packet[2] = (byte)((n + 8) >> 8);
                packet[3] = (byte)(n + 8);
                packet[6] = 1;
                Buffer.BlockCopy(data, offset, packet, 8, n);
                stream.Write(packet, 0, packet.Length);
                offset += n;
            } while (offset < data.Length);
        }
    }
}
