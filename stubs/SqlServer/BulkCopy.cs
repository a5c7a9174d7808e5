// Part of the stand-in for SQL Server (stubs/SqlServer): not a database of its own.
// SqlBulkCopy as SqlClient does it: a batch asking for the destination's metadata, an "insert bulk"
// batch, then a bulk-load message (COLMETADATA, ROWs, DONE) whose rows go into the MariaDB table.
using System.Text.RegularExpressions;
using MySqlConnector;

namespace SqlServerStandIn
{
    internal sealed partial class TdsSession
    {
        private static readonly Regex MetadataBatch = new Regex(@"SET\s+FMTONLY\s+ON\s+select\s+\*\s+from\s+(\S+)\s+SET\s+FMTONLY\s+OFF", RegexOptions.IgnoreCase);
        private static readonly Regex InsertBulkBatch = new Regex(@"^\s*insert\s+bulk\s+(\S+?)\s*\(", RegexOptions.IgnoreCase);
        private string bulkTable;

        private static string TableName(string quoted)
        {
            // Only the last dotted part is kept, so any database or schema in the name is dropped
            // and the MariaDB table of that name is used, whereas SQL Server resolves the whole
            // name.
            return quoted.Split('.').Last().Trim('[', ']');
        }

        /// <summary>
        /// Answers the two batches of a bulk copy: the destination's metadata (the transaction
        /// count, the table's columns with no rows, and their collations) and "insert bulk".
        /// </summary>
        private bool AnswerBulkCopyBatch(string text)
        {
            Match insert = InsertBulkBatch.Match(text);
            if (insert.Success)
            {
                bulkTable = TableName(insert.Groups[1].Value);
                return true;
            }
            Match metadata = MetadataBatch.Match(text);
            if (!metadata.Success)
            {
                return false;
            }
            string table = TableName(metadata.Groups[1].Value);

            WriteColumns(new[] { "" }, new[] { new TdsType { Code = TdsType.IntN, MaxLength = 4 } });
            tokens.Write((byte)0xD1);
            // The transaction count always goes out as 0 here, whereas SQL Server reports the
            // session's real count.
            new TdsType { Code = TdsType.IntN, MaxLength = 4 }.WriteValue(tokens, 0);
            WriteDone(0xFD, DoneMore | DoneCount, CurCmdSelect, 1);

            using (MySqlCommand columns = new MySqlCommand("SELECT * FROM `" + table.Replace("`", "``") + "` LIMIT 0", db))
            {
                SendResults(columns, 0xFD);
            }
            // tds_collation_100 and collation_name are NULL for every column here, whereas SQL
            // Server gives each character column its collation.
            using (MySqlCommand collations = new MySqlCommand("SELECT CAST(ORDINAL_POSITION AS INT) AS colid, COLUMN_NAME AS name, CAST(NULL AS BINARY(5)) AS tds_collation_100, CAST(NULL AS CHAR) AS collation_name FROM information_schema.COLUMNS WHERE TABLE_SCHEMA = DATABASE() AND TABLE_NAME = @table ORDER BY ORDINAL_POSITION", db))
            {
                collations.Parameters.AddWithValue("@table", table);
                SendResults(collations, 0xFD);
            }
            return true;
        }

        /// <summary>
        /// Reads the bulk-load message and inserts every row into the table named by "insert bulk".
        /// </summary>
        private void AnswerBulkLoad(byte[] message)
        {
            List<string> names = new List<string>();
            List<TdsType> types = new List<TdsType>();
            List<object[]> rows = new List<object[]>();
            using (BinaryReader r = new BinaryReader(new MemoryStream(message)))
            {
                for (byte token = r.ReadByte(); token != 0xFD; token = r.ReadByte())
                {
                    if (token == 0x81)
                    {
                        int count = r.ReadUInt16();
                        for (int i = 0; i < count; i++)
                        {
                            r.ReadUInt32();
                            r.ReadUInt16();
                            types.Add(TdsType.Read(r, withTableName: true));
                            names.Add(ReadUnicode(r, r.ReadByte()));
                        }
                    }
                    else
                    {
                        rows.Add(types.Select(t => t.ReadValue(r)).ToArray());
                    }
                }
            }

            try
            {
                using (MySqlTransaction transaction = db.BeginTransaction())
                using (MySqlCommand insert = new MySqlCommand("INSERT INTO `" + bulkTable.Replace("`", "``") + "` (" + string.Join(", ", names.Select(n => "`" + n.Replace("`", "``") + "`")) + ") VALUES (" + string.Join(", ", names.Select((n, i) => "@p" + i)) + ")", db, transaction))
                {
                    foreach (object[] row in rows)
                    {
                        insert.Parameters.Clear();
                        for (int i = 0; i < row.Length; i++)
                        {
                            insert.Parameters.AddWithValue("@p" + i, row[i]);
                        }
                        insert.ExecuteNonQuery();
                    }
                    transaction.Commit();
                }
            }
            catch (MySqlException ex)
            {
                WriteError(ex.Number, ex.Message);
                WriteDone(0xFD, DoneError, 0, 0);
                return;
            }
            WriteDone(0xFD, DoneCount, 0, rows.Count);
        }
    }
}
