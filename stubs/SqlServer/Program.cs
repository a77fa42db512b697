// SQL Server 替身 (stand-in): a small TDS listener for the page's SqlClient calls. It runs each SQL batch
// or sp_executesql on PostgreSQL through Npgsql and sends back its rows (as text), row counts or error.
// Arguments: the Npgsql connection string, and the port (1433 unless told otherwise).
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using Npgsql;

Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
using (NpgsqlConnection pgConn = new NpgsqlConnection(args[0]))
{
    // T-SQL 的 IsNull、LEN 與字串相加
    pgConn.Open();
    new NpgsqlCommand(@"CREATE OR REPLACE FUNCTION isnull(anycompatible, anycompatible) RETURNS anycompatible AS 'select coalesce($1, $2)' LANGUAGE sql;
CREATE OR REPLACE FUNCTION len(text) RETURNS int AS 'select length(rtrim($1))' LANGUAGE sql;
DO 'BEGIN CREATE OPERATOR + (leftarg = text, rightarg = text, function = textcat); EXCEPTION WHEN duplicate_function THEN END'", pgConn).ExecuteNonQuery();
}
TcpListener listener = new TcpListener(IPAddress.Loopback, args.Length > 1 ? int.Parse(args[1]) : 1433);
listener.Start();
while (true)
{
    TcpClient client = listener.AcceptTcpClient();
    new Thread(() => Serve(client)).Start();
}

void Serve(TcpClient client)
{
    using NpgsqlConnection pgConn = new NpgsqlConnection(args[0]);
    using Stream s = client.GetStream();
    try
    {
        pgConn.Open();
        while (true)
        {
            byte[] b = Read(s, out int intType);
            MemoryStream ms = new MemoryStream();
            BinaryWriter w = new BinaryWriter(ms);
            if (intType == 0x12)
            {
                // PRELOGIN: 版本，不加密
                w.Write(new byte[] { 0, 0, 11, 0, 6, 1, 0, 17, 0, 1, 0xFF, 16, 0, 0, 0, 0, 0, 2 });
            }
            else if (intType == 0x10)
            {
                // LOGIN7: 定序 0x0404 (Big5)、LOGINACK
                w.Write(new byte[] { 0xE3, 8, 0, 7, 5, 4, 4, 16, 0, 0, 0, 0xAD, 28, 0, 1, 0x74, 0, 0, 4 });
                // The LOGINACK is sent whatever user name and password the LOGIN7 carried, while
                // SQL Server checks them and answers a failed login with an error.
                BVarChar(w, "SqlServer");
                w.Write(new byte[] { 16, 0, 0, 0 });
                Done(w, 0, 0);
            }
            else
            {
                // Every message other than PRELOGIN, LOGIN7 or a SQL batch is read as an
                // sp_executesql call, while SQL Server also accepts other request types.
                Run(w, intType == 1 ? BatchCommand(b) : RpcCommand(b), pgConn);
            }
            Send(s, ms.ToArray());
        }
    }
    catch (Exception)
    {
        // 連線結束
    }
}

// 讀一則訊息 (可能跨多個封包)
byte[] Read(Stream s, out int intType)
{
    MemoryStream ms = new MemoryStream();
    byte[] head = new byte[8];
    do
    {
        s.ReadExactly(head);
        byte[] body = new byte[(head[2] << 8 | head[3]) - 8];
        s.ReadExactly(body);
        ms.Write(body);
    }
    while ((head[1] & 1) == 0);
    intType = head[0];
    return ms.ToArray();
}

// 以 4096 位元組的封包送出回覆
void Send(Stream s, byte[] msg)
{
    for (int i = 0, n; i < msg.Length; i += n)
    {
        n = Math.Min(4088, msg.Length - i);
        int intLen = n + 8;
        s.Write(new byte[] { 4, (byte)(i + n == msg.Length ? 1 : 0), (byte)(intLen >> 8), (byte)intLen, 0, 0, 1, 0 });
        s.Write(msg, i, n);
    }
}

// SQL batch: ALL_HEADERS 之後為 UTF-16 的 SQL
NpgsqlCommand BatchCommand(byte[] b)
{
    int p = BitConverter.ToInt32(b);
    return new NpgsqlCommand(Encoding.Unicode.GetString(b, p, b.Length - p));
}

// RPC sp_executesql: 第一個參數為 SQL，第二個為宣告，其餘為參數值
NpgsqlCommand RpcCommand(byte[] b)
{
    NpgsqlCommand cmd = new NpgsqlCommand();
    int p = BitConverter.ToInt32(b) + 6;
    for (int intNo = 0; p < b.Length; intNo++)
    {
        string strName = Encoding.Unicode.GetString(b, p + 1, b[p] * 2);
        p += b[p] * 2 + 2;
        byte bytType = b[p];
        object objVal = DBNull.Value;
        if (bytType == 0x26)
        {
            int intLen = b[p + 2];
            if (intLen > 0)
            {
                objVal = intLen == 1 ? b[p + 3] : intLen == 2 ? BitConverter.ToInt16(b, p + 3) : intLen == 4 ? BitConverter.ToInt32(b, p + 3) : BitConverter.ToInt64(b, p + 3);
            }
            p += 3 + intLen;
        }
        else
        {
            Encoding enc = bytType == 0xE7 ? Encoding.Unicode : Encoding.GetEncoding(950);
            bool blnPlp = BitConverter.ToUInt16(b, p + 1) == 0xFFFF;
            p += 8;
            long lngLen = blnPlp ? BitConverter.ToInt64(b, p) : BitConverter.ToUInt16(b, p);
            p += blnPlp ? 8 : 2;
            if (lngLen == -1 || !blnPlp && lngLen == 0xFFFF)
            {
                // NULL
            }
            else if (!blnPlp)
            {
                objVal = enc.GetString(b, p, (int)lngLen);
                p += (int)lngLen;
            }
            else
            {
                // PLP: 各段為 4 位元組長度 + 內容，長度 0 結束
                MemoryStream ms = new MemoryStream();
                for (int n; (n = BitConverter.ToInt32(b, p)) > 0; p += 4 + n)
                {
                    ms.Write(b, p + 4, n);
                }
                p += 4;
                objVal = enc.GetString(ms.ToArray());
            }
        }
        if (intNo == 0)
        {
            cmd.CommandText = (string)objVal;
        }
        else if (intNo > 1)
        {
            cmd.Parameters.AddWithValue(strName, objVal);
        }
    }
    return cmd;
}

// 在 PostgreSQL 執行，寫回結果集、筆數或錯誤
void Run(BinaryWriter w, NpgsqlCommand cmd, NpgsqlConnection pgConn)
{
    cmd.Connection = pgConn;
    cmd.CommandText = Regex.Replace(cmd.CommandText, @"\bnvarchar\b", "varchar", RegexOptions.IgnoreCase);
    try
    {
        using NpgsqlDataReader reader = cmd.ExecuteReader();
        do
        {
            if (reader.FieldCount == 0)
            {
                continue;
            }
            w.Write((byte)0x81);
            w.Write((short)reader.FieldCount);
            for (int i = 0; i < reader.FieldCount; i++)
            {
                w.Write(new byte[] { 0, 0, 0, 0, 1, 0, 0xE7, 0x40, 0x1F, 4, 4, 16, 0, 0 });
                BVarChar(w, reader.GetName(i));
            }
            int intRows = 0;
            for (; reader.Read(); intRows++)
            {
                w.Write((byte)0xD1);
                for (int i = 0; i < reader.FieldCount; i++)
                {
                    byte[] bytVal = reader.IsDBNull(i) ? [] : Encoding.Unicode.GetBytes(Convert.ToString(reader.GetValue(i)));
                    w.Write((ushort)(reader.IsDBNull(i) ? 0xFFFF : bytVal.Length));
                    w.Write(bytVal);
                }
            }
            Done(w, 0x11, intRows);
        }
        while (reader.NextResult());
        Done(w, 0x10, Math.Max(reader.RecordsAffected, 0));
    }
    catch (Exception ex)
    {
        string strMsg = ex is PostgresException pgEx ? pgEx.MessageText : ex.Message;
        w.Write((byte)0xAA);
        w.Write((short)(2 * strMsg.Length + 14));
        w.Write(new byte[] { 0x50, 0xC3, 0, 0, 1, 16 });
        w.Write((short)strMsg.Length);
        w.Write(Encoding.Unicode.GetBytes(strMsg));
        w.Write(new byte[] { 0, 0, 1, 0, 0, 0 });
        Done(w, 2, 0);
    }
}

void BVarChar(BinaryWriter w, string str)
{
    w.Write((byte)str.Length);
    w.Write(Encoding.Unicode.GetBytes(str));
}

void Done(BinaryWriter w, short intStatus, long lngCount)
{
    w.Write((byte)0xFD);
    w.Write(intStatus);
    w.Write((short)0);
    w.Write(lngCount);
}
