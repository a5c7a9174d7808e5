// Part of the stand-in for SQL Server (stubs/SqlServer): not a database of its own.
// One client connection: TDS packets, pre-login, login, and the requests System.Data.SqlClient sends
// (RPC by procedure name, sp_executesql, SQL batches). Every statement runs on MariaDB.
using System.Data;
using System.Net.Sockets;
using System.Text;
using MySqlConnector;

namespace SqlServerStandIn
{
    /// <summary>
    /// Serves one TDS connection, with one MariaDB connection behind it.
    /// </summary>
    internal sealed partial class TdsSession
    {
        private const byte SqlBatch = 0x01, Rpc = 0x03, Reply = 0x04, Attention = 0x06, BulkLoad = 0x07, Login7 = 0x10, PreLogin = 0x12;
        private const ushort DoneMore = 0x01, DoneError = 0x02, DoneCount = 0x10, DoneAttention = 0x20;
        private const ushort CurCmdSelect = 0xC1, CurCmdUpdate = 0xC5;

        private readonly TcpClient client;
        private readonly Stream stream;
        private readonly string mariaDbSettings;
        private readonly Dictionary<string, ProcedureInfo> procedures = new Dictionary<string, ProcedureInfo>(StringComparer.OrdinalIgnoreCase);
        private MemoryStream output = new MemoryStream();
        private BinaryWriter tokens;
        private int packetSize = 4096;
        private byte packetId;
        private MySqlConnection db;

        public TdsSession(TcpClient client, string mariaDbSettings)
        {
            this.client = client;
            this.stream = client.GetStream();
            this.mariaDbSettings = mariaDbSettings;
            this.tokens = new BinaryWriter(output, Encoding.Unicode);
        }

        /// <summary>
        /// Answers requests until the client closes the connection.
        /// </summary>
        public void Run()
        {
            try
            {
                byte type;
                byte[] message;
                while (ReadMessage(out type, out message))
                {
                    switch (type)
                    {
                        case PreLogin:
                            AnswerPreLogin();
                            break;
                        case Login7:
                            AnswerLogin(message);
                            break;
                        case Rpc:
                            AnswerRpc(message);
                            break;
                        case SqlBatch:
                            AnswerBatch(message);
                            break;
                        case BulkLoad:
                            AnswerBulkLoad(message);
                            break;
                        case Attention:
                            WriteDone(0xFD, DoneAttention, 0, 0);
                            break;
                        default:
                            // Any other message type, such as a transaction manager request, gets
                            // error 50000 here, whereas SQL Server handles it.
                            WriteError(50000, "The stand-in does not handle TDS message type 0x" + type.ToString("X2"));
                            WriteDone(0xFD, DoneError, 0, 0);
                            break;
                    }
                    Send();
                }
            }
            catch (Exception ex) when (ex is IOException || ex is EndOfStreamException || ex is SocketException || ex is ObjectDisposedException)
            {
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine("stand-in: connection closed: " + ex);
            }
            finally
            {
                db?.Dispose();
                client.Dispose();
            }
        }

        // ---- packets ----

        private bool ReadMessage(out byte type, out byte[] message)
        {
            type = 0;
            message = null;
            using (MemoryStream body = new MemoryStream())
            {
                byte status;
                do
                {
                    byte[] header = new byte[8];
                    if (!ReadExactly(header))
                    {
                        return false;
                    }
                    type = header[0];
                    status = header[1];
                    int length = header[2] << 8 | header[3];
                    byte[] payload = new byte[length - 8];
                    if (!ReadExactly(payload))
                    {
                        return false;
                    }
                    body.Write(payload);
                }
                while ((status & 0x01) == 0);
                message = body.ToArray();
                return true;
            }
        }

        private bool ReadExactly(byte[] buffer)
        {
            int read = 0;
            while (read < buffer.Length)
            {
                int n = stream.Read(buffer, read, buffer.Length - read);
                if (n == 0)
                {
                    return false;
                }
                read += n;
            }
            return true;
        }

        /// <summary>
        /// Sends the tokens written so far as one reply message, split into packets.
        /// </summary>
        private void Send()
        {
            byte[] data = output.ToArray();
            int offset = 0;
            do
            {
                int chunk = Math.Min(packetSize - 8, data.Length - offset);
                bool last = offset + chunk == data.Length;
                byte[] packet = new byte[chunk + 8];
                packet[0] = Reply;
                packet[1] = last ? (byte)0x01 : (byte)0x00;
                packet[2] = (byte)(packet.Length >> 8);
                packet[3] = (byte)packet.Length;
                // Bytes 4 and 5 carry the same fixed SPID for every connection, whereas SQL Server
                // gives each session its own.
                packet[5] = 0x33;
                packet[6] = packetId++;
                Array.Copy(data, offset, packet, 8, chunk);
                stream.Write(packet);
                offset += chunk;
            }
            while (offset < data.Length);
            output = new MemoryStream();
            tokens = new BinaryWriter(output, Encoding.Unicode);
        }

        // ---- pre-login and login ----

        private void AnswerPreLogin()
        {
            // VERSION, ENCRYPTION (2: not supported), INSTOPT, THREADID, MARS, then the terminator.
            byte[][] options = { new byte[] { 16, 0, 0, 0, 0, 0 }, new byte[] { 2 }, new byte[] { 0 }, new byte[4], new byte[] { 0 } };
            int offset = options.Length * 5 + 1;
            for (int i = 0; i < options.Length; i++)
            {
                tokens.Write((byte)i);
                tokens.Write((byte)(offset >> 8));
                tokens.Write((byte)offset);
                tokens.Write((byte)0);
                tokens.Write((byte)options[i].Length);
                offset += options[i].Length;
            }
            tokens.Write((byte)0xFF);
            foreach (byte[] option in options)
            {
                tokens.Write(option);
            }
        }

        private void AnswerLogin(byte[] login)
        {
            packetSize = Math.Clamp((int)BitConverter.ToUInt32(login, 8), 512, 32767);
            string database = Encoding.Unicode.GetString(login, BitConverter.ToUInt16(login, 68), BitConverter.ToUInt16(login, 70) * 2);
            try
            {
                MySqlConnectionStringBuilder settings = new MySqlConnectionStringBuilder(mariaDbSettings)
                {
                    Database = database,
                    AllowUserVariables = true,
                    GuidFormat = MySqlGuidFormat.None
                };
                db = new MySqlConnection(settings.ConnectionString);
                db.Open();
            }
            catch (MySqlException ex)
            {
                WriteError(18456, "Login failed: " + ex.Message, 14);
                WriteDone(0xFD, DoneError, 0, 0);
                return;
            }

            byte[] program = Encoding.Unicode.GetBytes("SQL Server stand-in");
            tokens.Write((byte)0xAD);
            tokens.Write((ushort)(1 + 4 + 1 + program.Length + 4));
            tokens.Write((byte)1);
            tokens.Write(new byte[] { 0x74, 0x00, 0x00, 0x04 });
            tokens.Write((byte)(program.Length / 2));
            tokens.Write(program);
            tokens.Write(new byte[] { 16, 0, 0, 0 });

            WriteEnvChange(1, database, "master");
            tokens.Write((byte)0xE3);
            tokens.Write((ushort)(1 + 1 + TdsType.DefaultCollation.Length + 1));
            tokens.Write((byte)7);
            tokens.Write((byte)TdsType.DefaultCollation.Length);
            tokens.Write(TdsType.DefaultCollation);
            tokens.Write((byte)0);
            WriteEnvChange(4, packetSize.ToString(), packetSize.ToString());
            WriteDone(0xFD, 0, 0, 0);
        }

        // ---- requests ----

        /// <summary>
        /// One RPC parameter as the client sent it.
        /// </summary>
        private sealed class RpcParameter
        {
            public string Name;
            public bool IsOutput;
            public TdsType Type;
            public object Value;
        }

        private void AnswerRpc(byte[] message)
        {
            using (BinaryReader r = new BinaryReader(new MemoryStream(message), Encoding.Unicode))
            {
                r.BaseStream.Position = r.ReadUInt32();
                ushort nameLength = r.ReadUInt16();
                // Of the procedures named by number, only 10, sp_executesql, is known here; any
                // other becomes an empty name and then fails as an unknown procedure, whereas SQL
                // Server also runs its other numbered procedures, such as sp_prepare.
                string procedure = nameLength == 0xFFFF ? (r.ReadUInt16() == 10 ? "sp_executesql" : "") : ReadUnicode(r, nameLength);
                r.ReadUInt16();
                List<RpcParameter> parameters = new List<RpcParameter>();
                // Parameters are read to the end of the message, so a message holding several RPC
                // requests behind batch separators is not split into them, whereas SQL Server runs
                // each request in turn.
                while (r.BaseStream.Position < r.BaseStream.Length)
                {
                    RpcParameter p = new RpcParameter { Name = ReadUnicode(r, r.ReadByte()) };
                    byte status = r.ReadByte();
                    p.IsOutput = (status & 0x01) != 0;
                    p.Type = TdsType.Read(r);
                    p.Value = p.Type.ReadValue(r);
                    if ((status & 0x02) != 0)
                    {
                        p.Value = DBNull.Value;
                    }
                    parameters.Add(p);
                }

                try
                {
                    if (procedure == "sp_executesql")
                    {
                        // The statement goes to MariaDB unchanged and the declarations in the
                        // second parameter are skipped, so the text must be MariaDB SQL, whereas
                        // SQL Server parses T-SQL and converts each value to its declared type.
                        ExecuteText(Convert.ToString(parameters[0].Value), parameters.Skip(2), 0xFF);
                        WriteReturnStatus(0);
                    }
                    else
                    {
                        ExecuteProcedure(procedure, parameters);
                    }
                }
                catch (Exception ex) when (ex is MySqlException || ex is SqlError)
                {
                    // MariaDB's error numbers and messages pass through as they are, so they do
                    // not match what SQL Server reports for the same failure.
                    WriteError(ErrorNumber(ex), ex.Message);
                    WriteDone(0xFE, DoneError, 0, 0);
                    return;
                }
                WriteDone(0xFE, 0, 0, 0);
            }
        }

        private void AnswerBatch(byte[] message)
        {
            int headers = BitConverter.ToInt32(message, 0);
            string text = Encoding.Unicode.GetString(message, headers, message.Length - headers);
            try
            {
                if (!AnswerBulkCopyBatch(text))
                {
                    ExecuteText(text, Enumerable.Empty<RpcParameter>(), 0xFD);
                }
            }
            catch (Exception ex) when (ex is MySqlException || ex is SqlError)
            {
                WriteError(ErrorNumber(ex), ex.Message);
                WriteDone(0xFD, DoneError, 0, 0);
                return;
            }
            WriteDone(0xFD, 0, 0, 0);
        }

        /// <summary>
        /// Runs a statement with named parameters and sends its results.
        /// </summary>
        private void ExecuteText(string text, IEnumerable<RpcParameter> parameters, byte doneToken)
        {
            using (MySqlCommand cmd = new MySqlCommand(text, db))
            {
                foreach (RpcParameter p in parameters)
                {
                    cmd.Parameters.AddWithValue(p.Name, p.Value);
                }
                SendResults(cmd, doneToken);
            }
        }

        /// <summary>
        /// Runs a command and sends each result set, then the count of rows it changed.
        /// </summary>
        private void SendResults(MySqlCommand cmd, byte doneToken)
        {
            int affected;
            using (MySqlDataReader reader = cmd.ExecuteReader())
            {
                do
                {
                    if (reader.FieldCount == 0)
                    {
                        continue;
                    }
                    System.Collections.ObjectModel.ReadOnlyCollection<System.Data.Common.DbColumn> schema = reader.GetColumnSchema();
                    TdsType[] types = new TdsType[reader.FieldCount];
                    for (int i = 0; i < types.Length; i++)
                    {
                        types[i] = TdsType.ForClr(reader.GetFieldType(i), schema[i].NumericScale ?? 0);
                    }
                    WriteColumns(schema.Select(c => c.ColumnName).ToArray(), types);
                    long rows = 0;
                    while (reader.Read())
                    {
                        tokens.Write((byte)0xD1);
                        for (int i = 0; i < types.Length; i++)
                        {
                            types[i].WriteValue(tokens, reader.GetValue(i));
                        }
                        rows++;
                    }
                    WriteDone(doneToken, DoneMore | DoneCount, CurCmdSelect, rows);
                }
                while (reader.NextResult());
                affected = reader.RecordsAffected;
            }
            if (affected >= 0)
            {
                WriteDone(doneToken, DoneMore | DoneCount, CurCmdUpdate, affected);
            }
        }

        /// <summary>
        /// A stored procedure's declared parameters, in order.
        /// </summary>
        private sealed class ProcedureInfo
        {
            public string Name;
            public List<(string Name, string Mode)> Parameters = new List<(string, string)>();
        }

        private static string Key(string parameterName)
        {
            return parameterName.Trim().TrimStart('@').ToLowerInvariant();
        }

        private ProcedureInfo Describe(string name)
        {
            ProcedureInfo info;
            if (procedures.TryGetValue(name, out info))
            {
                return info;
            }
            using (MySqlCommand cmd = new MySqlCommand("SELECT ROUTINE_NAME FROM information_schema.ROUTINES WHERE ROUTINE_SCHEMA = DATABASE() AND ROUTINE_TYPE = 'PROCEDURE' AND ROUTINE_NAME = @name", db))
            {
                cmd.Parameters.AddWithValue("@name", name);
                string found = cmd.ExecuteScalar() as string;
                if (found == null)
                {
                    return null;
                }
                info = new ProcedureInfo { Name = found };
            }
            using (MySqlCommand cmd = new MySqlCommand("SELECT PARAMETER_NAME, PARAMETER_MODE FROM information_schema.PARAMETERS WHERE SPECIFIC_SCHEMA = DATABASE() AND SPECIFIC_NAME = @name AND ROUTINE_TYPE = 'PROCEDURE' AND ORDINAL_POSITION > 0 ORDER BY ORDINAL_POSITION", db))
            {
                cmd.Parameters.AddWithValue("@name", info.Name);
                using (MySqlDataReader reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        info.Parameters.Add((reader.GetString(0), reader.GetString(1)));
                    }
                }
            }
            procedures[name] = info;
            return info;
        }

        /// <summary>
        /// CALLs the MariaDB procedure of that name, matching parameters by name; sends its result
        /// sets, its rows changed, its return status (OUT RETURN_VALUE) and its output parameters.
        /// </summary>
        private void ExecuteProcedure(string name, List<RpcParameter> sent)
        {
            string bare = name.Split('.').Last().Trim('[', ']');
            ProcedureInfo info = Describe(bare);
            if (info == null)
            {
                throw new SqlError(2812, "Could not find stored procedure '" + name + "'.");
            }

            List<string> arguments = new List<string>();
            List<string> outputs = new List<string>();
            using (MySqlCommand call = new MySqlCommand("", db))
            using (MySqlCommand prepare = new MySqlCommand("", db))
            {
                for (int i = 0; i < info.Parameters.Count; i++)
                {
                    (string declared, string mode) = info.Parameters[i];
                    RpcParameter match = sent.FirstOrDefault(p => Key(p.Name) == Key(declared));
                    // A declared parameter the client did not send goes in as NULL, and a sent one
                    // the procedure does not declare is dropped, whereas SQL Server uses the
                    // default or raises an error for the first and raises an error for the second.
                    object value = match == null ? DBNull.Value : match.Value;
                    if (mode == "IN")
                    {
                        arguments.Add("@p" + i);
                        call.Parameters.AddWithValue("@p" + i, value);
                        continue;
                    }
                    string variable = "@standin_out" + i;
                    arguments.Add(variable);
                    outputs.Add(variable);
                    prepare.CommandText += "SET " + variable + " = @p" + i + "; ";
                    prepare.Parameters.AddWithValue("@p" + i, mode == "INOUT" ? value : DBNull.Value);
                }
                if (outputs.Count > 0)
                {
                    prepare.ExecuteNonQuery();
                }
                call.CommandText = "CALL `" + info.Name + "`(" + string.Join(", ", arguments) + ")";
                SendResults(call, 0xFF);
            }

            Dictionary<string, object> values = new Dictionary<string, object>();
            if (outputs.Count > 0)
            {
                using (MySqlCommand read = new MySqlCommand("SELECT " + string.Join(", ", outputs), db))
                using (MySqlDataReader reader = read.ExecuteReader())
                {
                    reader.Read();
                    int column = 0;
                    foreach ((string declared, string mode) in info.Parameters.Where(p => p.Mode != "IN"))
                    {
                        values[Key(declared)] = reader.GetValue(column++);
                    }
                }
            }

            object status;
            WriteReturnStatus(values.TryGetValue("return_value", out status) && !(status is DBNull) ? Convert.ToInt32(status) : 0);
            for (int i = 0; i < sent.Count; i++)
            {
                if (!sent[i].IsOutput)
                {
                    continue;
                }
                object value;
                values.TryGetValue(Key(sent[i].Name), out value);
                tokens.Write((byte)0xAC);
                tokens.Write((ushort)i);
                WriteBVarChar(sent[i].Name);
                tokens.Write((byte)0x01);
                tokens.Write(0u);
                tokens.Write((ushort)0x0001);
                sent[i].Type.Write(tokens);
                sent[i].Type.WriteValue(tokens, value);
            }
        }

        /// <summary>
        /// An error the stand-in itself raises, as SQL Server would.
        /// </summary>
        private sealed class SqlError : Exception
        {
            public readonly int Number;

            public SqlError(int number, string message) : base(message)
            {
                Number = number;
            }
        }

        private static int ErrorNumber(Exception ex)
        {
            return ex is SqlError own ? own.Number : ((MySqlException)ex).Number;
        }

        // ---- tokens ----

        private static string ReadUnicode(BinaryReader r, int characters)
        {
            return Encoding.Unicode.GetString(r.ReadBytes(characters * 2));
        }

        private void WriteBVarChar(string text)
        {
            tokens.Write((byte)text.Length);
            tokens.Write(Encoding.Unicode.GetBytes(text));
        }

        private void WriteUsVarChar(string text)
        {
            tokens.Write((ushort)text.Length);
            tokens.Write(Encoding.Unicode.GetBytes(text));
        }

        private void WriteColumns(string[] names, TdsType[] types)
        {
            tokens.Write((byte)0x81);
            tokens.Write((ushort)types.Length);
            for (int i = 0; i < types.Length; i++)
            {
                tokens.Write(0u);
                tokens.Write((ushort)0x0009);
                types[i].Write(tokens);
                WriteBVarChar(names[i]);
            }
        }

        private void WriteEnvChange(byte type, string newValue, string oldValue)
        {
            tokens.Write((byte)0xE3);
            tokens.Write((ushort)(1 + 1 + newValue.Length * 2 + 1 + oldValue.Length * 2));
            tokens.Write(type);
            WriteBVarChar(newValue);
            WriteBVarChar(oldValue);
        }

        private void WriteDone(byte token, ushort status, ushort curCmd, long rows)
        {
            tokens.Write(token);
            tokens.Write(status);
            tokens.Write(curCmd);
            tokens.Write(rows);
        }

        private void WriteReturnStatus(int status)
        {
            tokens.Write((byte)0x79);
            tokens.Write(status);
        }

        private void WriteError(int number, string text, byte severity = 16)
        {
            string server = "standin";
            tokens.Write((byte)0xAA);
            tokens.Write((ushort)(4 + 1 + 1 + 2 + text.Length * 2 + 1 + server.Length * 2 + 1 + 4));
            tokens.Write(number);
            tokens.Write((byte)1);
            tokens.Write(severity);
            WriteUsVarChar(text);
            WriteBVarChar(server);
            tokens.Write((byte)0);
            tokens.Write(0);
        }
    }
}
