// Stand-in for SQL Server, the hotel's POS/FO database server, which can't be had here. It speaks just enough of
// SQL Server's wire protocol (TDS 7.4: PRELOGIN, LOGIN7, SQL batches) for System.Data.SqlClient, and runs each batch
// verbatim on PostgreSQL on this machine, in the database and as the user that the login names (schema.sql).
// Usage: SqlServer [port]   (listens on 127.0.0.1, port 1433 by default)
using System.Net;
using System.Net.Sockets;
using System.Numerics;
using System.Text;
using Npgsql;

int port = args.Length > 0 ? int.Parse(args[0]) : 1433;
// Binds to loopback only, so unlike SQL Server no other machine can connect.
var listener = new TcpListener(IPAddress.Loopback, port);
listener.Start();
Console.WriteLine($"SQL Server stand-in listening on 127.0.0.1:{port}");
while (true)
{
    var client = await listener.AcceptTcpClientAsync();
    _ = Task.Run(() => new Session(client.GetStream()).Run().ContinueWith(_ => client.Dispose()));
}

class Session(Stream stream)
{
    const byte Prelogin = 0x12, Login7 = 0x10, SqlBatch = 0x01, Reply = 0x04;
    int packetSize = 4096;
    NpgsqlConnection db;

    public async Task Run()
    {
        try
        {
            while (await ReadMessage() is var (type, data) && data != null)
            {
                // Any other message type, such as an RPC request or an attention, is read and
                // dropped with no reply, whereas SQL Server answers both; a parameterized
                // SqlCommand, which SqlClient sends as RPC, would wait for a reply that never
                // comes.
                if (type == Prelogin) await Send(PreloginReply());
                else if (type == Login7) await Send(Login(data));
                else if (type == SqlBatch) await Send(Batch(data));
            }
        }
        catch (Exception e) when (e is IOException || e is SocketException) { }
        finally { db?.Dispose(); }
    }

    // A message is one or more packets; the last one has the end-of-message bit. The reset bit (0x08) is ignored.
    async Task<(byte, byte[])> ReadMessage()
    {
        var body = new MemoryStream();
        var header = new byte[8];
        byte type = 0;
        while (true)
        {
            if (!await ReadFull(header)) return (0, null);
            type = header[0];
            var part = new byte[(header[2] << 8 | header[3]) - 8];
            if (!await ReadFull(part)) return (0, null);
            body.Write(part);
            if ((header[1] & 0x01) != 0) return (type, body.ToArray());
        }
    }

    async Task<bool> ReadFull(byte[] buffer)
    {
        for (int read = 0, n; read < buffer.Length; read += n)
            if ((n = await stream.ReadAsync(buffer.AsMemory(read))) == 0) return false;
        return true;
    }

    async Task Send(byte[] message)
    {
        int max = packetSize - 8;
        for (int offset = 0, id = 1; ; offset += max, id++)
        {
            int length = Math.Min(max, message.Length - offset);
            bool last = offset + length >= message.Length;
            var packet = new byte[length + 8];
            packet[0] = Reply;
            packet[1] = (byte)(last ? 0x01 : 0x00);
            packet[2] = (byte)(packet.Length >> 8);
            packet[3] = (byte)packet.Length;
            packet[6] = (byte)id;
            Array.Copy(message, offset, packet, 8, length);
            await stream.WriteAsync(packet);
            if (last) break;
        }
        await stream.FlushAsync();
    }

    // VERSION 15.0, ENCRYPTION 2 (not supported: no TLS at all), MARS off.
    static byte[] PreloginReply() =>
    [
        0x00, 0, 16, 0, 6,  0x01, 0, 22, 0, 1,  0x04, 0, 23, 0, 1,  0xFF,
        15, 0, 0x07, 0xD0, 0, 0,  0x02,  0x00,
    ];

    byte[] Login(byte[] data)
    {
        packetSize = Math.Clamp(BitConverter.ToInt32(data, 8), 512, 32767);
        string Field(int at, bool password = false)
        {
            int offset = BitConverter.ToUInt16(data, at), chars = BitConverter.ToUInt16(data, at + 2);
            var bytes = data.AsSpan(offset, chars * 2).ToArray();
            if (password)
                for (int i = 0; i < bytes.Length; i++) { int b = bytes[i] ^ 0xA5; bytes[i] = (byte)((b & 0x0F) << 4 | b >> 4); }
            return Encoding.Unicode.GetString(bytes);
        }
        string user = Field(40), password = Field(44, true), database = Field(68);
        var reply = new Tokens();
        try
        {
            db = new NpgsqlConnection(new NpgsqlConnectionStringBuilder
                { Host = "127.0.0.1", Username = user, Password = password, Database = database }.ConnectionString);
            db.Open();
        }
        catch (Exception)
        {
            db = null;
            reply.Error(18456, 1, 14, $"Login failed for user '{user}'.");
            reply.Done(0x0002, 0, 0);
            return reply.ToArray();
        }
        const string prog = "Microsoft SQL Server";
        // Only this login ack and a DONE follow a good login; SQL Server also sends
        // environment-change tokens, such as the database and the packet size, and this stub never
        // does.
        reply.Byte(0xAD).UShort(1 + 4 + 1 + prog.Length * 2 + 4).Byte(1).Raw(0x74, 0x00, 0x00, 0x04).BVarChar(prog)
             .Raw(15, 0, 0x07, 0xD0);
        reply.Done(0, 0, 0);
        return reply.ToArray();
    }

    byte[] Batch(byte[] data)
    {
        int headers = BitConverter.ToInt32(data, 0);
        string sql = Encoding.Unicode.GetString(data, headers, data.Length - headers);
        var reply = new Tokens();
        try
        {
            // The batch text goes to PostgreSQL as it is, so T-SQL that PostgreSQL does not accept
            // fails here even where SQL Server would run it.
            using var cmd = new NpgsqlCommand(sql, db);
            using var reader = cmd.ExecuteReader();
            do
            {
                if (reader.FieldCount == 0) { reply.Done(0x0010, 0xC1, Math.Max(0, reader.RecordsAffected)); continue; }
                var rows = new List<object[]>();
                while (reader.Read())
                {
                    var row = new object[reader.FieldCount];
                    reader.GetValues(row);
                    rows.Add(row);
                }
                var schema = reader.GetColumnSchema();
                var columns = Enumerable.Range(0, reader.FieldCount).Select(i => Column.Of(reader.GetName(i),
                    reader.GetFieldType(i), schema[i].NumericScale, rows.Select(r => r[i]))).ToArray();
                reply.Byte(0x81).UShort(columns.Length);
                foreach (var c in columns) c.WriteMeta(reply);
                foreach (var row in rows)
                {
                    reply.Byte(0xD1);
                    for (int i = 0; i < columns.Length; i++) columns[i].WriteValue(reply, row[i]);
                }
                reply.Done(0x0010, 0xC1, rows.Count);
            } while (reader.NextResult());
        }
        catch (Exception e) when (e is NpgsqlException || e is InvalidOperationException)
        {
            reply = new Tokens();
            // Every failure becomes error 50000 with severity 16, while SQL Server reports each
            // error's own number and severity.
            reply.Error(50000, 1, 16, (e as PostgresException)?.MessageText ?? e.Message);
            reply.Done(0x0002, 0xC1, 0);
        }
        return reply.ToArray();
    }
}

// One result column: PostgreSQL's type mapped to the TDS type that SqlClient reads back as the same .NET type.
class Column
{
    string name;
    byte type, size, scale;

    // numeric keeps its declared scale; a computed one, which has none, gets the least scale that holds its values.
    public static Column Of(string name, Type t, int? numericScale, IEnumerable<object> values)
    {
        var c = new Column { name = name };
        if (t == typeof(short) || t == typeof(int) || t == typeof(long)) { c.type = 0x26; c.size = (byte)(t == typeof(short) ? 2 : t == typeof(int) ? 4 : 8); }
        else if (t == typeof(decimal)) { c.type = 0x6A; c.size = 17; c.scale = (byte)(numericScale ?? values.OfType<decimal>()
            .Select(d => Enumerable.Range(0, 29).First(s => decimal.Round(d, s) == d)).DefaultIfEmpty(0).Max()); }
        else if (t == typeof(float) || t == typeof(double)) { c.type = 0x6D; c.size = 8; }
        else if (t == typeof(bool)) { c.type = 0x68; c.size = 1; }
        else if (t == typeof(DateTime) || t == typeof(DateOnly)) { c.type = 0x6F; c.size = 8; }
        else c.type = 0xE7;
        return c;
    }

    public void WriteMeta(Tokens t)
    {
        t.Raw(0, 0, 0, 0).UShort(0x0001).Byte(type);
        if (type == 0xE7) t.UShort(8000).Raw(0x09, 0x04, 0xD0, 0x00, 0x34);
        else if (type == 0x6A) t.Byte(size).Byte(38).Byte(scale);
        else t.Byte(size);
        t.BVarChar(name);
    }

    public void WriteValue(Tokens t, object v)
    {
        if (v is DBNull) { if (type == 0xE7) t.UShort(0xFFFF); else t.Byte(0); return; }
        switch (type)
        {
            case 0x26: t.Byte(size).Raw(BitConverter.GetBytes(Convert.ToInt64(v)).AsSpan(0, size).ToArray()); break;
            case 0x6D: t.Byte(8).Raw(BitConverter.GetBytes(Convert.ToDouble(v))); break;
            case 0x68: t.Byte(1).Byte((byte)((bool)v ? 1 : 0)); break;
            case 0x6A:
                var d = (decimal)v;
                var bits = decimal.GetBits(d);
                var mantissa = new BigInteger((uint)bits[0]) | new BigInteger((uint)bits[1]) << 32 | new BigInteger((uint)bits[2]) << 64;
                mantissa = scale >= d.Scale ? mantissa * BigInteger.Pow(10, scale - d.Scale) : mantissa / BigInteger.Pow(10, d.Scale - scale);
                var bytes = new byte[16];
                mantissa.TryWriteBytes(bytes, out _, isUnsigned: true);
                t.Byte(17).Byte((byte)(d < 0 ? 0 : 1)).Raw(bytes);
                break;
            case 0x6F:
                var dt = v is DateOnly o ? o.ToDateTime(TimeOnly.MinValue) : (DateTime)v;
                t.Byte(8).Raw(BitConverter.GetBytes((dt.Date - new DateTime(1900, 1, 1)).Days))
                 .Raw(BitConverter.GetBytes((uint)Math.Round(dt.TimeOfDay.Ticks / (TimeSpan.TicksPerSecond / 300.0))));
                break;
            default:
                var s = Convert.ToString(v, System.Globalization.CultureInfo.InvariantCulture);
                // Text is cut to 4000 characters and typed as nvarchar(4000), while SQL Server
                // returns longer text from a max-typed column in full.
                if (s.Length > 4000) s = s[..4000];
                t.UShort(s.Length * 2).Raw(Encoding.Unicode.GetBytes(s));
                break;
        }
    }
}

// The token stream of one reply, little-endian as TDS has it.
class Tokens
{
    readonly MemoryStream buffer = new();
    public Tokens Byte(byte b) { buffer.WriteByte(b); return this; }
    public Tokens UShort(int v) => Raw((byte)v, (byte)(v >> 8));
    public Tokens Raw(params byte[] bytes) { buffer.Write(bytes); return this; }
    public Tokens BVarChar(string s) => Byte((byte)s.Length).Raw(Encoding.Unicode.GetBytes(s));
    public Tokens USVarChar(string s) => UShort(s.Length).Raw(Encoding.Unicode.GetBytes(s));
    public byte[] ToArray() => buffer.ToArray();

    public Tokens Done(int status, int command, long rows) =>
        Byte(0xFD).UShort(status).UShort(command).Raw(BitConverter.GetBytes(rows));

    public void Error(int number, byte state, byte severity, string message)
    {
        var body = new Tokens().Raw(BitConverter.GetBytes(number)).Byte(state).Byte(severity).USVarChar(message)
            .BVarChar("SmartService-SQL").BVarChar("").Raw(BitConverter.GetBytes(1)).ToArray();
        Byte(0xAA).UShort(body.Length).Raw(body);
    }
}
