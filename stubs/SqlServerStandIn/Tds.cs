// A stand-in for SQL Server that lets LordeVex run where there is none: the parts of the TDS 7.4
// wire protocol that it speaks.
using System.Text;
using System.Text.Json;

namespace LordeVex.Stubs.SqlServerStandIn;

/// <summary>
/// TDS packets: an 8-byte header (type, status, big-endian length, SPID, packet id, window) and
/// its data. A message is one or more packets, the last with status bit 0x01 (end of message).
/// </summary>
public static class TdsPackets
{
    public const byte SqlBatch = 0x01;
    public const byte TabularResult = 0x04;
    public const byte Attention = 0x06;
    public const byte Login7 = 0x10;
    public const byte PreLogin = 0x12;

    public static async Task<(byte Type, byte[] Data)> ReadMessageAsync(Stream stream, CancellationToken ct)
    {
        using var data = new MemoryStream();
        var header = new byte[8];
        while (true)
        {
            await stream.ReadExactlyAsync(header, ct);
            var packet = new byte[((header[2] << 8) | header[3]) - header.Length];
            await stream.ReadExactlyAsync(packet, ct);
            data.Write(packet);
            if ((header[1] & 0x01) != 0) return (header[0], data.ToArray());
        }
    }

    public static async Task WriteMessageAsync(Stream stream, byte type, ReadOnlyMemory<byte> data, int packetSize, CancellationToken ct)
    {
        byte packetId = 1;
        var offset = 0;
        do
        {
            var length = Math.Min(packetSize - 8, data.Length - offset);
            var packet = new byte[length + 8];
            packet[0] = type;
            packet[1] = (byte)(offset + length == data.Length ? 0x01 : 0x00);
            packet[2] = (byte)((length + 8) >> 8);
            packet[3] = (byte)(length + 8);
            packet[6] = packetId++;
            data.Slice(offset, length).CopyTo(packet.AsMemory(8));
            await stream.WriteAsync(packet, ct);
            offset += length;
        } while (offset < data.Length);
        await stream.FlushAsync(ct);
    }
}

/// <summary>
/// Carries the TLS handshake inside PRELOGIN packets, as TDS 7.x does; once
/// <see cref="Framing"/> is turned off, TLS records pass straight through.
/// </summary>
public sealed class TlsInPreLoginStream(Stream inner) : Stream
{
    private byte[] _pending = [];
    private int _position;

    public bool Framing { get; set; } = true;

    public override async ValueTask<int> ReadAsync(Memory<byte> buffer, CancellationToken ct = default)
    {
        if (_position == _pending.Length)
        {
            if (!Framing) return await inner.ReadAsync(buffer, ct);
            (_, _pending) = await TdsPackets.ReadMessageAsync(inner, ct);
            _position = 0;
        }
        var count = Math.Min(buffer.Length, _pending.Length - _position);
        _pending.AsMemory(_position, count).CopyTo(buffer);
        _position += count;
        return count;
    }

    public override async ValueTask WriteAsync(ReadOnlyMemory<byte> buffer, CancellationToken ct = default)
    {
        if (Framing) await TdsPackets.WriteMessageAsync(inner, TdsPackets.PreLogin, buffer, 4096, ct);
        else await inner.WriteAsync(buffer, ct);
    }

    public override int Read(byte[] buffer, int offset, int count) => ReadAsync(buffer.AsMemory(offset, count)).AsTask().GetAwaiter().GetResult();
    public override void Write(byte[] buffer, int offset, int count) => WriteAsync(buffer.AsMemory(offset, count)).AsTask().GetAwaiter().GetResult();
    public override Task<int> ReadAsync(byte[] buffer, int offset, int count, CancellationToken ct) => ReadAsync(buffer.AsMemory(offset, count), ct).AsTask();
    public override Task WriteAsync(byte[] buffer, int offset, int count, CancellationToken ct) => WriteAsync(buffer.AsMemory(offset, count), ct).AsTask();
    public override void Flush() => inner.Flush();
    public override Task FlushAsync(CancellationToken ct) => inner.FlushAsync(ct);
    public override bool CanRead => true;
    public override bool CanWrite => true;
    public override bool CanSeek => false;
    public override long Length => throw new NotSupportedException();
    public override long Position { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }
    public override long Seek(long offset, SeekOrigin origin) => throw new NotSupportedException();
    public override void SetLength(long value) => throw new NotSupportedException();
}

/// <summary>
/// Writes the server's token stream, little-endian as TDS has it.
/// </summary>
public sealed class TdsTokenWriter
{
    /// <summary>
    /// SQL_Latin1_General_CP1_CI_AS: LCID 0x0409 with its compare flags, then sort id 52.
    /// </summary>
    private static readonly byte[] Collation = [0x09, 0x04, 0xD0, 0x00, 0x34];

    private readonly MemoryStream _buffer = new();
    private readonly BinaryWriter _out;

    public TdsTokenWriter() => _out = new BinaryWriter(_buffer, Encoding.Unicode);

    public byte[] ToArray() => _buffer.ToArray();

    public void PreLoginResponse()
    {
        // Options VERSION, ENCRYPTION (on), INSTOPT (instance matches), MARS (off); each entry
        // is token, big-endian offset and length, then 0xFF and the option data.
        (byte Token, byte[] Data)[] options =
        [
            (0x00, [16, 0, 0x07, 0xD0, 0, 0]),
            (0x01, [0x01]),
            (0x02, [0x00]),
            (0x04, [0x00])
        ];
        var offset = options.Length * 5 + 1;
        foreach (var (token, data) in options)
        {
            _out.Write([token, (byte)(offset >> 8), (byte)offset, 0, (byte)data.Length]);
            offset += data.Length;
        }
        _out.Write((byte)0xFF);
        foreach (var (_, data) in options) _out.Write(data);
    }

    public void LoginAck()
    {
        const string program = "Microsoft SQL Server";
        _out.Write((byte)0xAD);
        _out.Write((ushort)(1 + 4 + 1 + program.Length * 2 + 4));
        _out.Write((byte)1);                        // SQL_TSQL
        _out.Write([0x74, 0x00, 0x00, 0x04]);       // TDS 7.4, high byte first
        BVarchar(program);
        _out.Write([16, 0, 0x07, 0xD0]);            // 16.0.2000
    }

    /// <summary>
    /// ENVCHANGE with B_VARCHAR values: 1 is the database, 4 the packet size.
    /// </summary>
    public void EnvChange(byte type, string newValue, string oldValue)
    {
        _out.Write((byte)0xE3);
        _out.Write((ushort)(1 + 1 + newValue.Length * 2 + 1 + oldValue.Length * 2));
        _out.Write(type);
        BVarchar(newValue);
        BVarchar(oldValue);
    }

    public void Done(ushort status, ushort command, long rowCount)
    {
        _out.Write((byte)0xFD);
        _out.Write(status);
        _out.Write(command);
        _out.Write(rowCount);
    }

    public void Error(int number, string message, string serverName)
    {
        var length = 4 + 1 + 1 + 2 + message.Length * 2 + 1 + serverName.Length * 2 + 1 + 4;
        _out.Write((byte)0xAA);
        _out.Write((ushort)length);
        _out.Write(number);
        _out.Write((byte)1);                        // state
        _out.Write((byte)16);                       // class: a user error, which the client throws
        _out.Write((ushort)message.Length);
        _out.Write(Encoding.Unicode.GetBytes(message));
        BVarchar(serverName);
        BVarchar(string.Empty);                     // procedure
        _out.Write(1);                              // line
    }

    /// <summary>
    /// COLMETADATA: int and bigint as INTN, bit as BITN, nvarchar as nvarchar(max).
    /// </summary>
    public void ColumnMetadata(IReadOnlyList<StandInColumn> columns)
    {
        _out.Write((byte)0x81);
        _out.Write((ushort)columns.Count);
        foreach (var column in columns)
        {
            _out.Write(0);                          // user type
            _out.Write((ushort)0x0001);             // nullable
            switch (column.Type.ToLowerInvariant())
            {
                case "int": _out.Write([0x26, 4]); break;
                case "bigint": _out.Write([0x26, 8]); break;
                case "bit": _out.Write([0x68, 1]); break;
                case "nvarchar": _out.Write((byte)0xE7); _out.Write((ushort)0xFFFF); _out.Write(Collation); break;
                default: throw new InvalidDataException($"Column '{column.Name}' has unsupported type '{column.Type}'.");
            }
            BVarchar(column.Name);
        }
    }

    public void Row(IReadOnlyList<StandInColumn> columns, IReadOnlyList<JsonElement> values)
    {
        _out.Write((byte)0xD1);
        for (var i = 0; i < columns.Count; i++)
        {
            var value = values[i];
            var isNull = value.ValueKind == JsonValueKind.Null;
            switch (columns[i].Type.ToLowerInvariant())
            {
                case "int":
                    if (isNull) _out.Write((byte)0);
                    else { _out.Write((byte)4); _out.Write(value.GetInt32()); }
                    break;
                case "bigint":
                    if (isNull) _out.Write((byte)0);
                    else { _out.Write((byte)8); _out.Write(value.GetInt64()); }
                    break;
                case "bit":
                    if (isNull) _out.Write((byte)0);
                    else { _out.Write((byte)1); _out.Write((byte)(value.ValueKind == JsonValueKind.True || (value.ValueKind == JsonValueKind.Number && value.GetInt32() != 0) ? 1 : 0)); }
                    break;
                default:
                    // Partially length-prefixed: total length, one chunk, then a zero terminator.
                    if (isNull) { _out.Write(ulong.MaxValue); break; }
                    var text = Encoding.Unicode.GetBytes(value.GetString()!);
                    _out.Write((ulong)text.Length);
                    if (text.Length > 0) { _out.Write(text.Length); _out.Write(text); }
                    _out.Write(0);
                    break;
            }
        }
    }

    private void BVarchar(string value)
    {
        _out.Write((byte)value.Length);
        _out.Write(Encoding.Unicode.GetBytes(value));
    }
}
