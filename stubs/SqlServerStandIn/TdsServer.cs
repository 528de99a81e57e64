// Stand-in for SQL Server, for local runs and tests only (see Program.cs). It speaks just enough
// TDS for System.Data.SqlClient without encryption: pre-login, a login that takes any user,
// SQL batches, sp_executesql calls and transactions. Every statement goes to SQLite; the login's
// database is the file <name>.db in the data folder, also reachable under the schema name dbo.
using System.Buffers.Binary;
using System.Globalization;
using System.Net;
using System.Net.Sockets;
using System.Numerics;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;

namespace SqlServerStandIn
{
    public class TdsServer
    {
        private readonly TcpListener _listener;
        private readonly string _dataFolder;

        public TdsServer(int port, string dataFolder)
        {
            _listener = new TcpListener(IPAddress.Loopback, port);
            _dataFolder = dataFolder;
            Directory.CreateDirectory(dataFolder);
        }

        public int Port => ((IPEndPoint)_listener.LocalEndpoint).Port;

        public void Start()
        {
            _listener.Start();
            _ = AcceptConnections();
        }

        public void Stop() => _listener.Stop();

        private async Task AcceptConnections()
        {
            while (true)
            {
                TcpClient client;
                try
                {
                    client = await _listener.AcceptTcpClientAsync();
                }
                catch (Exception)
                {
                    return; // the listener was stopped
                }
                _ = Task.Run(() => new TdsSession(client, _dataFolder).Run());
            }
        }
    }

    internal class TdsSession
    {
        private const byte SqlBatch = 0x01, Rpc = 0x03, Tabular = 0x04, TransactionManager = 0x0E, Login7 = 0x10, PreLogin = 0x12;
        private const byte Done = 0xFD, DoneProc = 0xFE, DoneInProc = 0xFF;
        private const int PacketSize = 4096;
        // SQL_Latin1_General_CP1_CI_AS
        private static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };

        private readonly TcpClient _client;
        private readonly NetworkStream _stream;
        private readonly string _dataFolder;
        private SqliteConnection _db;
        private string _database = "", _loginDatabase;
        private long _transactionId;

        public TdsSession(TcpClient client, string dataFolder)
        {
            _client = client;
            _stream = client.GetStream();
            _dataFolder = dataFolder;
        }

        public void Run()
        {
            try
            {
                while (true)
                {
                    // On a reset request this only switches back to the login's database; SQL
                    // Server also clears the rest of the session state, such as temporary tables
                    // and SET options.
                    var (type, status, payload) = ReadMessage();
                    // A pooled connection that is handed out again asks for a reset: back to the login's database.
                    if ((status & 0x18) != 0 && _database != _loginDatabase)
                        Use(_loginDatabase, null);

                    var response = new MemoryStream();
                    var w = new BinaryWriter(response, Encoding.Unicode);
                    switch (type)
                    {
                        case PreLogin:
                            // VERSION, ENCRYPTION (not supported), INSTOPT, MARS, terminator; then their data.
                            w.Write(new byte[] { 0x00, 0, 21, 0, 6, 0x01, 0, 27, 0, 1, 0x02, 0, 28, 0, 1, 0x04, 0, 29, 0, 1, 0xFF,
                                                 16, 0, 0, 0, 0, 0, 0x02, 0x00, 0x00 });
                            break;
                        case Login7:
                            Login(payload, w);
                            break;
                        case SqlBatch:
                            var headers = BitConverter.ToInt32(payload, 0);
                            Execute(Encoding.Unicode.GetString(payload, headers, payload.Length - headers), new(), w, Done);
                            break;
                        case Rpc:
                            ExecuteSql(payload, w);
                            break;
                        case TransactionManager:
                            Transaction(payload, w);
                            break;
                        default:
                            WriteError(w, $"Packet type {type} is not supported by the stand-in.");
                            WriteDone(w, Done, 0x02, 0, 0);
                            break;
                    }
                    Send(response.ToArray());
                }
            }
            catch (Exception ex) when (ex is IOException or EndOfStreamException or ObjectDisposedException)
            {
                // the client closed the connection
            }
            finally
            {
                _db?.Dispose();
                _client.Dispose();
            }
        }

        private (byte type, byte status, byte[] payload) ReadMessage()
        {
            var payload = new MemoryStream();
            var header = new byte[8];
            byte type = 0, status = 0;
            for (var first = true; ; first = false)
            {
                _stream.ReadExactly(header);
                if (first)
                {
                    type = header[0];
                    status = header[1];
                }
                var body = new byte[BinaryPrimitives.ReadUInt16BigEndian(header.AsSpan(2)) - 8];
                _stream.ReadExactly(body);
                payload.Write(body);
                if ((header[1] & 0x01) != 0)
                    return (type, status, payload.ToArray());
            }
        }

        private void Send(byte[] data)
        {
            var offset = 0;
            byte packetId = 1;
            do
            {
                var size = Math.Min(PacketSize - 8, data.Length - offset);
                var packet = new byte[size + 8];
                packet[0] = Tabular;
                packet[1] = (byte)(offset + size == data.Length ? 0x01 : 0x00);
                BinaryPrimitives.WriteUInt16BigEndian(packet.AsSpan(2), (ushort)packet.Length);
                packet[6] = packetId++;
                Array.Copy(data, offset, packet, 8, size);
                _stream.Write(packet);
                offset += size;
            } while (offset < data.Length);
        }

        private void Login(byte[] payload, BinaryWriter w)
        {
            // LOGIN7: the database name's offset and length (in characters) stand at bytes 68 and 70.
            var offset = BitConverter.ToUInt16(payload, 68);
            var length = BitConverter.ToUInt16(payload, 70);
            _loginDatabase = length > 0 ? Encoding.Unicode.GetString(payload, offset, length * 2) : "master";
            // SQL Server rejects a login to a database that does not exist, but here opening the
            // file creates an empty <name>.db, so a mistyped name quietly gives a new database;
            // USE statements take the same path.
            Use(_loginDatabase, w);
            WriteEnvChange(w, 7, Collation, Array.Empty<byte>());

            var program = "SQL Server stand-in";
            w.Write((byte)0xAD); // LOGINACK
            w.Write((ushort)(1 + 4 + 1 + program.Length * 2 + 4));
            w.Write((byte)1);
            w.Write(new byte[] { 0x74, 0x00, 0x00, 0x04 }); // TDS 7.4
            WriteBVarChar(w, program);
            w.Write(new byte[] { 16, 0, 0, 0 });
            WriteDone(w, Done, 0, 0, 0);
        }

        private void Use(string database, BinaryWriter w)
        {
            _db?.Dispose();
            var file = Path.Combine(_dataFolder, database + ".db");
            _db = new SqliteConnection(new SqliteConnectionStringBuilder { DataSource = file, Pooling = false }.ToString());
            _db.Open();
            using (var attach = _db.CreateCommand())
            {
                attach.CommandText = "ATTACH DATABASE @file AS dbo";
                attach.Parameters.AddWithValue("@file", file);
                attach.ExecuteNonQuery();
            }
            if (w != null)
                WriteEnvChange(w, 1, Encoding.Unicode.GetBytes(database), Encoding.Unicode.GetBytes(_database), 2);
            _database = database;
        }

        private void Transaction(byte[] payload, BinaryWriter w)
        {
            var request = BitConverter.ToUInt16(payload, BitConverter.ToInt32(payload, 0));
            // Only begin, commit and rollback are handled. Other transaction manager requests,
            // such as saving a transaction, answer with an error, and the isolation level and name
            // sent with a begin are ignored, unlike SQL Server.
            var (statement, envChange) = request switch
            {
                5 => ("BEGIN", (byte)8),
                7 => ("COMMIT", (byte)9),
                8 => ("ROLLBACK", (byte)10),
                _ => (null, (byte)0),
            };
            try
            {
                using var command = _db.CreateCommand();
                command.CommandText = statement ?? throw new NotSupportedException($"Transaction request {request} is not supported by the stand-in.");
                command.ExecuteNonQuery();
                if (request == 5)
                    WriteEnvChange(w, envChange, BitConverter.GetBytes(++_transactionId), Array.Empty<byte>());
                else
                    WriteEnvChange(w, envChange, Array.Empty<byte>(), BitConverter.GetBytes(_transactionId));
                WriteDone(w, Done, 0, 0, 0);
            }
            catch (Exception ex)
            {
                WriteError(w, ex.Message);
                WriteDone(w, Done, 0x02, 0, 0);
            }
        }

        /// <summary>
        /// An RPC request: sp_executesql with the statement, the parameters' declarations, then the parameters.
        /// </summary>
        private void ExecuteSql(byte[] payload, BinaryWriter w)
        {
            var pos = BitConverter.ToInt32(payload, 0);
            var nameLength = BitConverter.ToUInt16(payload, pos);
            // The procedure name or id is skipped, not read. Every RPC runs as sp_executesql, with
            // the first parameter taken as the statement and the second dropped, where SQL Server
            // would run the named procedure.
            pos += 2 + (nameLength == 0xFFFF ? 2 : nameLength * 2) + 2;
            var values = new List<(string name, object value)>();
            try
            {
                while (pos < payload.Length)
                {
                    var name = Encoding.Unicode.GetString(payload, pos + 1, payload[pos] * 2);
                    pos += 1 + payload[pos] * 2 + 1;
                    values.Add((name, ReadValue(payload, ref pos)));
                }
            }
            catch (Exception ex)
            {
                WriteError(w, ex.Message);
                WriteDone(w, DoneProc, 0x02, 0, 0);
                return;
            }
            Execute((string)values[0].value, values.Skip(2).ToList(), w, DoneInProc);
            WriteDone(w, DoneProc, 0, 0, 0);
        }

        private void Execute(string sql, List<(string name, object value)> parameters, BinaryWriter w, byte doneToken)
        {
            try
            {
                var use = Regex.Match(sql.Trim().TrimEnd(';'), @"^use\s+\[?([^\]]+?)\]?$", RegexOptions.IgnoreCase);
                if (use.Success)
                {
                    Use(use.Groups[1].Value, w);
                    WriteDone(w, doneToken, 0, 0, 0);
                    return;
                }
                using var command = _db.CreateCommand();
                // The only T-SQL rewritten: OFFSET .. FETCH paging, and (max) lengths in type names.
                sql = Regex.Replace(sql, @"OFFSET\s+(\S+)\s+ROWS?\s+FETCH\s+(?:NEXT|FIRST)\s+(\S+)\s+ROWS?\s+ONLY", "LIMIT $2 OFFSET $1", RegexOptions.IgnoreCase);
                command.CommandText = Regex.Replace(sql, @"\(\s*max\s*\)", "", RegexOptions.IgnoreCase);
                foreach (var (name, value) in parameters)
                    command.Parameters.AddWithValue(name, value ?? DBNull.Value);
                using var reader = command.ExecuteReader();
                do
                {
                    if (reader.FieldCount > 0)
                        WriteResultSet(reader, w, doneToken);
                } while (reader.NextResult());
                var affected = reader.RecordsAffected;
                WriteDone(w, doneToken, (ushort)(affected >= 0 ? 0x10 : 0), 0, Math.Max(affected, 0));
            }
            catch (Exception ex)
            {
                WriteError(w, ex.Message);
                WriteDone(w, doneToken, 0x02, 0, 0);
            }
        }

        private static object ReadValue(byte[] p, ref int pos)
        {
            var type = p[pos++];
            switch (type)
            {
                case 0x26: // INTN
                case 0x68: // BITN
                case 0x6D: // FLTN
                case 0x24: // GUID
                case 0x6F: // DATETIMN
                {
                    pos++;
                    int length = p[pos++];
                    var v = p.AsSpan(pos, length);
                    pos += length;
                    if (length == 0) return null;
                    return type switch
                    {
                        0x26 => length switch
                        {
                            1 => (long)v[0],
                            2 => BinaryPrimitives.ReadInt16LittleEndian(v),
                            4 => BinaryPrimitives.ReadInt32LittleEndian(v),
                            _ => BinaryPrimitives.ReadInt64LittleEndian(v),
                        },
                        0x68 => v[0] != 0,
                        0x6D => length == 4 ? BinaryPrimitives.ReadSingleLittleEndian(v) : BinaryPrimitives.ReadDoubleLittleEndian(v),
                        0x24 => new Guid(v).ToString().ToUpperInvariant(),
                        // days since 1900-01-01, then three-hundredths of a second since midnight
                        _ => new DateTime(1900, 1, 1).AddDays(BinaryPrimitives.ReadInt32LittleEndian(v))
                                 .AddTicks((long)Math.Round(BinaryPrimitives.ReadUInt32LittleEndian(v[4..]) * 100000.0 / 3)),
                    };
                }
                case 0x6A: // DECIMALN
                case 0x6C: // NUMERICN
                {
                    var scale = p[pos + 2];
                    pos += 3;
                    int length = p[pos++];
                    if (length == 0) return null;
                    var value = (decimal)new BigInteger(p.AsSpan(pos + 1, length - 1), isUnsigned: true) / (decimal)BigInteger.Pow(10, scale);
                    pos += length;
                    return p[pos - length] == 1 ? value : -value;
                }
                case 0xE7: // NVARCHAR
                case 0xA7: // VARCHAR
                case 0xEF: // NCHAR
                case 0xAF: // CHAR
                case 0xA5: // VARBINARY
                case 0xAD: // BINARY
                {
                    var maxLength = BitConverter.ToUInt16(p, pos);
                    pos += 2 + (type is 0xA5 or 0xAD ? 0 : 5);
                    if (maxLength == 0xFFFF)
                        return Decode(type, ReadPartiallyLengthPrefixed(p, ref pos));
                    var length = BitConverter.ToUInt16(p, pos);
                    pos += 2;
                    if (length == 0xFFFF) return null;
                    pos += length;
                    return Decode(type, p[(pos - length)..pos]);
                }
                case 0x63: // NTEXT, which SqlClient uses for a statement longer than 4000 characters
                {
                    pos += 4 + 5;
                    var length = BitConverter.ToInt32(p, pos);
                    pos += 4;
                    if (length == -1) return null;
                    pos += length;
                    return Decode(type, p[(pos - length)..pos]);
                }
                default:
                    // Parameter types outside this list, such as datetime2, date, money or xml,
                    // give an error here, though SQL Server accepts them.
                    throw new NotSupportedException($"Parameter type 0x{type:X2} is not supported by the stand-in.");
            }
        }

        private static byte[] ReadPartiallyLengthPrefixed(byte[] p, ref int pos)
        {
            var total = BitConverter.ToUInt64(p, pos);
            pos += 8;
            if (total == ulong.MaxValue) return null;
            var data = new MemoryStream();
            for (var chunk = BitConverter.ToInt32(p, pos); chunk != 0; chunk = BitConverter.ToInt32(p, pos))
            {
                data.Write(p, pos + 4, chunk);
                pos += 4 + chunk;
            }
            pos += 4;
            return data.ToArray();
        }

        private static object Decode(byte type, byte[] bytes) => bytes == null ? null : type switch
        {
            0xA5 or 0xAD => bytes,
            0xA7 or 0xAF => Encoding.Latin1.GetString(bytes),
            _ => Encoding.Unicode.GetString(bytes),
        };

        /// <summary>
        /// Column types are taken from the first value that is not null: integer, real, blob, or else text.
        /// </summary>
        private static void WriteResultSet(SqliteDataReader reader, BinaryWriter w, byte doneToken)
        {
            var rows = new List<object[]>();
            while (reader.Read())
            {
                var row = new object[reader.FieldCount];
                reader.GetValues(row);
                rows.Add(row);
            }
            var types = Enumerable.Range(0, reader.FieldCount)
                .Select(i => rows.Select(r => r[i]).FirstOrDefault(v => v is not DBNull)?.GetType() ?? typeof(string))
                .ToArray();

            w.Write((byte)0x81); // COLMETADATA
            w.Write((ushort)types.Length);
            for (var i = 0; i < types.Length; i++)
            {
                w.Write(0);
                w.Write((ushort)0x0001); // nullable
                // Columns go out only as bigint, float, nvarchar(max) or varbinary(max). A reader
                // therefore gets Int64 and strings where SQL Server would report the declared
                // types, such as int, bit, datetime or decimal, and a column with no non-null
                // value comes as nvarchar.
                if (types[i] == typeof(long) || types[i] == typeof(double))
                {
                    w.Write(types[i] == typeof(long) ? (byte)0x26 : (byte)0x6D);
                    w.Write((byte)8);
                }
                else
                {
                    w.Write(types[i] == typeof(byte[]) ? (byte)0xA5 : (byte)0xE7);
                    w.Write((ushort)0xFFFF);
                    if (types[i] != typeof(byte[])) w.Write(Collation);
                }
                var name = reader.GetName(i);
                WriteBVarChar(w, name.Length > 128 ? name[..128] : name);
            }

            foreach (var row in rows)
            {
                w.Write((byte)0xD1); // ROW
                for (var i = 0; i < types.Length; i++)
                {
                    var value = row[i];
                    if (types[i] == typeof(long) || types[i] == typeof(double))
                    {
                        w.Write((byte)(value is DBNull ? 0 : 8));
                        if (value is DBNull) continue;
                        if (types[i] == typeof(long)) w.Write(Convert.ToInt64(value, CultureInfo.InvariantCulture));
                        else w.Write(Convert.ToDouble(value, CultureInfo.InvariantCulture));
                    }
                    else if (value is DBNull)
                    {
                        w.Write(ulong.MaxValue);
                    }
                    else
                    {
                        var bytes = value as byte[] ?? Encoding.Unicode.GetBytes(Convert.ToString(value, CultureInfo.InvariantCulture));
                        w.Write((ulong)bytes.Length);
                        if (bytes.Length > 0)
                        {
                            w.Write(bytes.Length);
                            w.Write(bytes);
                        }
                        w.Write(0);
                    }
                }
            }
            WriteDone(w, doneToken, 0x01 | 0x10, 0xC1, rows.Count);
        }

        private static void WriteDone(BinaryWriter w, byte token, ushort status, ushort command, long rows)
        {
            w.Write(token);
            w.Write(status);
            w.Write(command);
            w.Write(rows);
        }

        private static void WriteError(BinaryWriter w, string message)
        {
            var server = "standin";
            message = message.Length > 2000 ? message[..2000] : message;
            w.Write((byte)0xAA);
            w.Write((ushort)(4 + 1 + 1 + 2 + message.Length * 2 + 1 + server.Length * 2 + 1 + 4));
            // Every failure is reported as error number 50000, state 1, severity 16, with SQLite's
            // message, instead of SQL Server's own number for that error, so callers checking
            // SqlException.Number always see 50000.
            w.Write(50000);
            w.Write((byte)1);
            w.Write((byte)16);
            w.Write((ushort)message.Length);
            w.Write(Encoding.Unicode.GetBytes(message));
            WriteBVarChar(w, server);
            WriteBVarChar(w, "");
            w.Write(1);
        }

        private static void WriteEnvChange(BinaryWriter w, byte type, byte[] newValue, byte[] oldValue, int unit = 1)
        {
            w.Write((byte)0xE3);
            w.Write((ushort)(3 + newValue.Length + oldValue.Length));
            w.Write(type);
            w.Write((byte)(newValue.Length / unit));
            w.Write(newValue);
            w.Write((byte)(oldValue.Length / unit));
            w.Write(oldValue);
        }

        private static void WriteBVarChar(BinaryWriter w, string value)
        {
            w.Write((byte)value.Length);
            w.Write(Encoding.Unicode.GetBytes(value));
        }
    }
}
