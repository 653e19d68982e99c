// Stands in for Microsoft SQL Server, which cannot be had on these machines: a TDS 7.4 listener on 127.0.0.1 that
// runs what DataLayer sends on SQLite, one file <name>.db per database in its data folder. It keeps to what
// DataLayer's calls need: login without TLS, SQL batches, sp_executesql with nvarchar and varbinary parameters,
// result sets, row counts and errors, sys.databases, CREATE DATABASE and IF [NOT] EXISTS (<select>) <statement>.
// Start: mono SqlServer.exe <port> <data folder>
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

namespace SqlServer
{
    public class TdsServer
    {
        private const byte PreloginPacket = 0x12, LoginPacket = 0x10, BatchPacket = 0x01, RpcPacket = 0x03;
        private const byte DoneToken = 0xFD, DoneProcToken = 0xFE, DoneInProcToken = 0xFF;
        private const ushort DoneMore = 0x01, DoneError = 0x02, DoneCount = 0x10, SelectCommand = 0xC1;
        private const int PacketSize = 4096;

        // VERSION, ENCRYPTION = NOT_SUP, INSTOPT, MARS off
        private static readonly byte[] PreloginAnswer =
        {
            0x00, 0x00, 21, 0x00, 6, 0x01, 0x00, 27, 0x00, 1, 0x02, 0x00, 28, 0x00, 1, 0x04, 0x00, 29, 0x00, 1, 0xFF,
            16, 0, 0, 0, 0, 0, 0x02, 0x00, 0x00
        };
        // SQL_Latin1_General_CP1_CI_AS
        private static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };
        private static readonly object DatabaseLock = new object();

        private readonly string dataFolder;

        public TdsServer(string dataFolder)
        {
            this.dataFolder = Path.GetFullPath(dataFolder);
            Directory.CreateDirectory(this.dataFolder);
            if (!File.Exists(DatabaseFile("master")))
            {
                File.Create(DatabaseFile("master")).Dispose();
            }
        }

        public static void Main(string[] args)
        {
            new TdsServer(args[1]).Listen(int.Parse(args[0]));
            Console.WriteLine("SQL Server stand-in listening on 127.0.0.1,{0}, databases in {1}", args[0], Path.GetFullPath(args[1]));
            Thread.Sleep(Timeout.Infinite);
        }

        public void Listen(int port)
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Run(() =>
            {
                while (true)
                {
                    TcpClient client = listener.AcceptTcpClient();
                    Run(() => Serve(client));
                }
            });
        }

        private static void Run(ThreadStart work)
        {
            new Thread(work) { IsBackground = true }.Start();
        }

        private string DatabaseFile(string name)
        {
            return Path.Combine(dataFolder, name + ".db");
        }

        private void Serve(TcpClient client)
        {
            SQLiteConnection database = null;
            try
            {
                using (client)
                using (NetworkStream stream = client.GetStream())
                {
                    byte type;
                    byte[] message;
                    while ((message = ReadMessage(stream, out type)) != null)
                    {
                        MemoryStream answer = new MemoryStream();
                        BinaryWriter tokens = new BinaryWriter(answer);
                        if (type == PreloginPacket)
                        {
                            tokens.Write(PreloginAnswer);
                        }
                        else if (type == LoginPacket)
                        {
                            database = Login(message, tokens);
                        }
                        else if (type == BatchPacket)
                        {
                            int headers = BitConverter.ToInt32(message, 0);
                            Execute(database, () => Encoding.Unicode.GetString(message, headers, message.Length - headers), new List<SQLiteParameter>(), tokens, DoneToken, DoneToken);
                        }
                        else if (type == RpcPacket)
                        {
                            List<SQLiteParameter> parameters = new List<SQLiteParameter>();
                            Execute(database, () => ReadExecuteSql(message, parameters), parameters, tokens, DoneInProcToken, DoneProcToken);
                        }
                        Send(stream, answer.ToArray());
                        if (database == null && type == LoginPacket)
                        {
                            return;
                        }
                    }
                }
            }
            catch (Exception)
            {
                // the client went away or sent what this stand-in does not speak: drop the connection
            }
            finally
            {
                if (database != null)
                {
                    database.Dispose();
                }
            }
        }

        private static byte[] ReadMessage(Stream stream, out byte type)
        {
            MemoryStream message = new MemoryStream();
            byte[] header = new byte[8];
            type = 0;
            do
            {
                if (!ReadFully(stream, header))
                {
                    return null;
                }
                byte[] payload = new byte[((header[2] << 8) | header[3]) - header.Length];
                if (!ReadFully(stream, payload))
                {
                    return null;
                }
                message.Write(payload, 0, payload.Length);
            }
            while ((header[1] & 0x01) == 0);
            type = header[0];
            return message.ToArray();
        }

        private static bool ReadFully(Stream stream, byte[] buffer)
        {
            int read = 0;
            while (read < buffer.Length)
            {
                int count = stream.Read(buffer, read, buffer.Length - read);
                if (count <= 0)
                {
                    return false;
                }
                read += count;
            }
            return true;
        }

        private static void Send(Stream stream, byte[] data)
        {
            int offset = 0;
            byte packetId = 1;
            do
            {
                int size = Math.Min(PacketSize - 8, data.Length - offset);
                byte[] packet = new byte[size + 8];
                packet[0] = 0x04;
                packet[1] = (byte)(offset + size == data.Length ? 0x01 : 0x00);
                packet[2] = (byte)((size + 8) >> 8);
                packet[3] = (byte)(size + 8);
                packet[6] = packetId++;
                Array.Copy(data, offset, packet, 8, size);
                stream.Write(packet, 0, packet.Length);
                offset += size;
            }
            while (offset < data.Length);
        }

        private SQLiteConnection Login(byte[] login, BinaryWriter tokens)
        {
            // Only the database name is read from the login, and user name and password are
            // ignored, unlike SQL Server, which checks the credentials. An empty name opens master
            // here, where SQL Server uses the login's default database.
            string name = Encoding.Unicode.GetString(login, BitConverter.ToUInt16(login, 68), BitConverter.ToUInt16(login, 70) * 2);
            if (name == "")
            {
                name = "master";
            }
            if (!File.Exists(DatabaseFile(name)))
            {
                WriteError(tokens, 4060, string.Format("Cannot open database \"{0}\" requested by the login. The login failed.", name));
                WriteDone(tokens, DoneToken, DoneError, 0, 0);
                return null;
            }
            SQLiteConnection database = new SQLiteConnection("Data Source=" + DatabaseFile(name));
            database.Open();

            tokens.Write((byte)0xE3);
            tokens.Write((ushort)(3 + name.Length * 2));
            tokens.Write((byte)1);
            WriteName(tokens, name);
            tokens.Write((byte)0);

            tokens.Write((byte)0xE3);
            tokens.Write((ushort)(3 + Collation.Length));
            tokens.Write((byte)7);
            tokens.Write((byte)Collation.Length);
            tokens.Write(Collation);
            tokens.Write((byte)0);

            string program = "SqlServer stand-in";
            tokens.Write((byte)0xAD);
            tokens.Write((ushort)(10 + program.Length * 2));
            tokens.Write((byte)1);
            tokens.Write(new byte[] { 0x74, 0x00, 0x00, 0x04 });
            WriteName(tokens, program);
            tokens.Write(new byte[] { 16, 0, 0, 0 });

            WriteDone(tokens, DoneToken, 0, 0, 0);
            return database;
        }

        // RPC sp_executesql: the statement, its declaration, then the named parameters (nvarchar, varbinary)
        private static string ReadExecuteSql(byte[] message, List<SQLiteParameter> parameters)
        {
            BinaryReader reader = new BinaryReader(new MemoryStream(message));
            reader.ReadBytes(reader.ReadInt32() - 4);
            // Only sp_executesql, called by its procedure id, is accepted here, and any other RPC
            // comes back as an error, unlike SQL Server, which runs any stored procedure it is
            // asked for.
            if (reader.ReadUInt16() != 0xFFFF || reader.ReadUInt16() != 10)
            {
                throw new NotSupportedException("only sp_executesql is served");
            }
            reader.ReadUInt16();
            while (reader.BaseStream.Position < reader.BaseStream.Length)
            {
                string name = Encoding.Unicode.GetString(reader.ReadBytes(reader.ReadByte() * 2));
                reader.ReadByte();
                byte type = reader.ReadByte();
                bool plp = reader.ReadUInt16() == 0xFFFF;
                if (type == 0xE7)
                {
                    reader.ReadBytes(Collation.Length);
                }
                else if (type != 0xA5)
                {
                    throw new NotSupportedException(string.Format("parameter {0} of type 0x{1:X2}", name, type));
                }
                byte[] value = plp ? ReadPlp(reader) : ReadShortValue(reader);
                parameters.Add(new SQLiteParameter(name, value == null ? DBNull.Value : type == 0xE7 ? (object)Encoding.Unicode.GetString(value) : value));
            }
            string statement = (string)parameters[0].Value;
            parameters.RemoveRange(0, 2);
            return statement;
        }

        private static byte[] ReadShortValue(BinaryReader reader)
        {
            ushort length = reader.ReadUInt16();
            return length == 0xFFFF ? null : reader.ReadBytes(length);
        }

        private static byte[] ReadPlp(BinaryReader reader)
        {
            if (reader.ReadUInt64() == ulong.MaxValue)
            {
                return null;
            }
            MemoryStream value = new MemoryStream();
            for (int chunk = reader.ReadInt32(); chunk > 0; chunk = reader.ReadInt32())
            {
                value.Write(reader.ReadBytes(chunk), 0, chunk);
            }
            return value.ToArray();
        }

        private void Execute(SQLiteConnection database, Func<string> readStatement, List<SQLiteParameter> parameters, BinaryWriter tokens, byte statementDone, byte finalDone)
        {
            try
            {
                long affected;
                // One static lock serialises every statement from every connection in this stub,
                // unlike SQL Server, which runs sessions concurrently.
                lock (DatabaseLock)
                {
                    affected = Run(database, readStatement(), parameters, tokens, statementDone);
                }
                if (affected >= 0)
                {
                    WriteDone(tokens, statementDone, DoneMore | DoneCount, 0, affected);
                }
                WriteDone(tokens, finalDone, 0, 0, 0);
            }
            catch (Exception ex)
            {
                // Every failure is reported here as error 50000 with the exception's message,
                // unlike SQL Server, which gives each error its own number and text.
                WriteError(tokens, 50000, ex.Message);
                WriteDone(tokens, finalDone, DoneError, 0, 0);
            }
        }

        private long Run(SQLiteConnection database, string sql, List<SQLiteParameter> parameters, BinaryWriter tokens, byte statementDone)
        {
            // SET DATEFORMAT is dropped in this stub, so it has no effect on how date strings are
            // read, unlike SQL Server, which applies it. The text (max) is stripped from type
            // names.
            sql = Regex.Replace(sql, @"SET\s+DATEFORMAT\s+\w+;?|\(\s*max\s*\)", "", RegexOptions.IgnoreCase);
            // Here sys.databases becomes a list of the .db files in the data folder, with only
            // name and database_id, numbered 1 upward in name order. SQL Server has many more
            // columns, and its ids do not follow name order.
            sql = Regex.Replace(sql, @"\bsys\.databases\b", DatabasesQuery(), RegexOptions.IgnoreCase);
            // Only an IF [NOT] EXISTS at the very start of the batch is understood. When the
            // condition fails, the whole rest of the batch is skipped, unlike SQL Server, where IF
            // governs only the next statement or block.
            Match condition = Regex.Match(sql, @"^\s*IF\s+(NOT\s+)?EXISTS\s*\(", RegexOptions.IgnoreCase);
            if (condition.Success)
            {
                int end = condition.Length;
                for (int depth = 1; depth > 0; end++)
                {
                    depth += sql[end] == '(' ? 1 : sql[end] == ')' ? -1 : 0;
                }
                using (SQLiteCommand command = new SQLiteCommand(sql.Substring(condition.Length, end - 1 - condition.Length), database))
                using (SQLiteDataReader reader = command.ExecuteReader())
                {
                    if (reader.Read() == condition.Groups[1].Success)
                    {
                        return -1;
                    }
                }
                sql = sql.Substring(end);
            }
            Match create = Regex.Match(sql, @"^\s*CREATE\s+DATABASE\s+\[?(\w+)\]?\s*;?\s*$", RegexOptions.IgnoreCase);
            if (create.Success)
            {
                // CREATE DATABASE only makes an empty file here, and an existing name fails
                // through Execute as error 50000 rather than with SQL Server's own error.
                new FileStream(DatabaseFile(create.Groups[1].Value), FileMode.CreateNew).Dispose();
                return -1;
            }
            using (SQLiteCommand command = new SQLiteCommand(sql, database))
            {
                command.Parameters.AddRange(parameters.ToArray());
                using (SQLiteDataReader reader = command.ExecuteReader())
                {
                    do
                    {
                        if (reader.FieldCount > 0)
                        {
                            WriteResultSet(reader, tokens, statementDone);
                        }
                    }
                    while (reader.NextResult());
                    reader.Close();
                    return reader.RecordsAffected;
                }
            }
        }

        private string DatabasesQuery()
        {
            IEnumerable<string> names = Directory.GetFiles(dataFolder, "*.db").Select(Path.GetFileNameWithoutExtension).OrderBy(name => name);
            return "(" + string.Join(" UNION ALL ", names.Select((name, i) => string.Format("SELECT '{0}' AS name, {1} AS database_id", name.Replace("'", "''"), i + 1))) + ")";
        }

        private static void WriteResultSet(SQLiteDataReader reader, BinaryWriter tokens, byte statementDone)
        {
            List<object[]> rows = new List<object[]>();
            while (reader.Read())
            {
                object[] row = new object[reader.FieldCount];
                for (int i = 0; i < row.Length; i++)
                {
                    row[i] = ReadValue(reader, i);
                }
                rows.Add(row);
            }

            // a column takes the type that all its values share, text when they differ
            Type[] types = new Type[reader.FieldCount];
            tokens.Write((byte)0x81);
            tokens.Write((ushort)types.Length);
            for (int i = 0; i < types.Length; i++)
            {
                // Column types here are inferred from the values returned, not from the declared
                // types that SQL Server reports. A column that is empty, all null or mixed goes
                // out as text, and integers always go out as 8-byte values.
                Type[] found = rows.Select(row => row[i]).Where(value => value != DBNull.Value).Select(value => value.GetType()).Distinct().ToArray();
                types[i] = found.Length == 1 ? found[0] : typeof(string);
                tokens.Write(0);
                tokens.Write((ushort)0x0001);
                if (types[i] == typeof(long) || types[i] == typeof(double))
                {
                    tokens.Write((byte)(types[i] == typeof(long) ? 0x26 : 0x6D));
                    tokens.Write((byte)8);
                }
                else
                {
                    tokens.Write((byte)(types[i] == typeof(byte[]) ? 0xA5 : 0xE7));
                    tokens.Write((ushort)0xFFFF);
                    if (types[i] != typeof(byte[]))
                    {
                        tokens.Write(Collation);
                    }
                }
                WriteName(tokens, reader.GetName(i));
            }

            foreach (object[] row in rows)
            {
                tokens.Write((byte)0xD1);
                for (int i = 0; i < types.Length; i++)
                {
                    if (types[i] == typeof(long) || types[i] == typeof(double))
                    {
                        tokens.Write((byte)(row[i] == DBNull.Value ? 0 : 8));
                        if (row[i] != DBNull.Value)
                        {
                            tokens.Write(types[i] == typeof(long) ? BitConverter.GetBytes((long)row[i]) : BitConverter.GetBytes((double)row[i]));
                        }
                    }
                    else if (row[i] == DBNull.Value)
                    {
                        tokens.Write(ulong.MaxValue);
                    }
                    else
                    {
                        byte[] bytes = types[i] == typeof(byte[]) ? (byte[])row[i] : Encoding.Unicode.GetBytes(Convert.ToString(row[i], CultureInfo.InvariantCulture));
                        tokens.Write((ulong)bytes.Length);
                        if (bytes.Length > 0)
                        {
                            tokens.Write(bytes.Length);
                            tokens.Write(bytes);
                        }
                        tokens.Write(0);
                    }
                }
            }
            WriteDone(tokens, statementDone, DoneMore | DoneCount, SelectCommand, rows.Count);
        }

        private static object ReadValue(SQLiteDataReader reader, int i)
        {
            switch (reader.GetFieldAffinity(i))
            {
                case TypeAffinity.Null:
                    return DBNull.Value;
                case TypeAffinity.Int64:
                    return reader.GetInt64(i);
                case TypeAffinity.Double:
                    return reader.GetDouble(i);
                case TypeAffinity.Blob:
                    byte[] bytes = new byte[reader.GetBytes(i, 0, null, 0, 0)];
                    reader.GetBytes(i, 0, bytes, 0, bytes.Length);
                    return bytes;
                default:
                    return reader.GetString(i);
            }
        }

        private static void WriteName(BinaryWriter tokens, string name)
        {
            tokens.Write((byte)name.Length);
            tokens.Write(Encoding.Unicode.GetBytes(name));
        }

        private static void WriteError(BinaryWriter tokens, int number, string message)
        {
            tokens.Write((byte)0xAA);
            tokens.Write((ushort)(14 + message.Length * 2));
            tokens.Write(number);
            tokens.Write((byte)1);
            tokens.Write((byte)16);
            tokens.Write((ushort)message.Length);
            tokens.Write(Encoding.Unicode.GetBytes(message));
            tokens.Write((byte)0);
            tokens.Write((byte)0);
            tokens.Write(0);
        }

        private static void WriteDone(BinaryWriter tokens, byte token, ushort status, ushort command, long rows)
        {
            tokens.Write(token);
            tokens.Write(status);
            tokens.Write(command);
            tokens.Write(rows);
        }
    }
}
