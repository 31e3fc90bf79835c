// A stand-in for SQL Server that lets LordeVex run where there is none. It is not SQL Server: it
// listens on 127.0.0.1, speaks enough TDS 7.4 for Microsoft.Data.SqlClient with Encrypt=Mandatory
// (PRELOGIN, TLS, LOGIN7, SQL batches) and answers each batch from its database file. It accepts
// any login and reads no password.
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Authentication;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;

namespace LordeVex.Stubs.SqlServerStandIn;

/// <summary>
/// Serves several connections at once, each answered from the same database file.
/// </summary>
public sealed class StandInServer : IDisposable
{
    private const string ServerName = "SQLSTANDIN";

    private readonly StandInDatabase _database;
    private readonly X509Certificate2 _certificate = CreateCertificate();
    private readonly TcpListener _listener;
    private readonly CancellationTokenSource _stop = new();

    private StandInServer(StandInDatabase database, int port)
    {
        _database = database;
        _listener = new TcpListener(IPAddress.Loopback, port);
    }

    /// <summary>
    /// The port listened on; port 0 at start takes a free one.
    /// </summary>
    public int Port => ((IPEndPoint)_listener.LocalEndpoint).Port;

    public static StandInServer Start(string databasePath, int port)
    {
        var server = new StandInServer(StandInDatabase.Load(databasePath), port);
        server._listener.Start();
        _ = server.AcceptAsync();
        return server;
    }

    public void Dispose()
    {
        _stop.Cancel();
        _listener.Stop();
    }

    private async Task AcceptAsync()
    {
        while (!_stop.IsCancellationRequested)
        {
            TcpClient client;
            try
            {
                client = await _listener.AcceptTcpClientAsync(_stop.Token);
            }
            catch (Exception e) when (e is OperationCanceledException or ObjectDisposedException or SocketException)
            {
                return;
            }
            _ = ServeAsync(client);
        }
    }

    private async Task ServeAsync(TcpClient client)
    {
        using var _ = client;
        var ct = _stop.Token;
        try
        {
            var network = client.GetStream();
            await TdsPackets.ReadMessageAsync(network, ct);
            var preLogin = new TdsTokenWriter();
            preLogin.PreLoginResponse();
            await TdsPackets.WriteMessageAsync(network, TdsPackets.TabularResult, preLogin.ToArray(), 4096, ct);

            var framing = new TlsInPreLoginStream(network);
            await using var tls = new SslStream(framing);
            await tls.AuthenticateAsServerAsync(new SslServerAuthenticationOptions
            {
                ServerCertificate = _certificate,
                EnabledSslProtocols = SslProtocols.Tls12
            }, ct);
            framing.Framing = false;

            var (_, login) = await TdsPackets.ReadMessageAsync(tls, ct);
            var packetSize = BitConverter.ToInt32(login, 8);
            var database = Login7String(login, 68);
            var tokens = new TdsTokenWriter();
            tokens.LoginAck();
            tokens.EnvChange(1, database.Length > 0 ? database : "master", "master");
            tokens.EnvChange(4, packetSize.ToString(), "4096");
            tokens.Done(0, 0, 0);
            await TdsPackets.WriteMessageAsync(tls, TdsPackets.TabularResult, tokens.ToArray(), packetSize, ct);

            while (!ct.IsCancellationRequested)
            {
                var (type, data) = await TdsPackets.ReadMessageAsync(tls, ct);
                var reply = type switch
                {
                    TdsPackets.SqlBatch => Answer(SqlText(data)),
                    TdsPackets.Attention => Done(0x0020),
                    _ => Error($"The SQL Server stand-in does not serve TDS messages of type 0x{type:X2}.")
                };
                await TdsPackets.WriteMessageAsync(tls, TdsPackets.TabularResult, reply, packetSize, ct);
            }
        }
        catch (Exception e) when (e is IOException or EndOfStreamException or OperationCanceledException or AuthenticationException)
        {
            // The client closed the connection, or the server is stopping.
        }
    }

    private byte[] Answer(string batch)
    {
        var resultSet = _database.Find(batch);
        if (resultSet == null)
        {
            return Error("The SQL Server stand-in's database file has no result set for this batch: " + batch.Trim());
        }

        var tokens = new TdsTokenWriter();
        tokens.ColumnMetadata(resultSet.Columns);
        foreach (var row in resultSet.Rows) tokens.Row(resultSet.Columns, row);
        tokens.Done(0x0010, 0xC1, resultSet.Rows.Count);    // DONE_COUNT, SELECT
        return tokens.ToArray();
    }

    private static byte[] Done(ushort status)
    {
        var tokens = new TdsTokenWriter();
        tokens.Done(status, 0, 0);
        return tokens.ToArray();
    }

    private static byte[] Error(string message)
    {
        var tokens = new TdsTokenWriter();
        tokens.Error(50000, message.Length > 4000 ? message[..4000] : message, ServerName);
        tokens.Done(0x0002, 0, 0);                           // DONE_ERROR
        return tokens.ToArray();
    }

    /// <summary>
    /// A batch starts with ALL_HEADERS, whose first four bytes give its whole length; the SQL
    /// text in UTF-16 follows.
    /// </summary>
    private static string SqlText(byte[] data)
    {
        var headers = BitConverter.ToInt32(data, 0);
        return Encoding.Unicode.GetString(data, headers, data.Length - headers);
    }

    /// <summary>
    /// A LOGIN7 string: its offset and length in characters stand at <paramref name="at"/>.
    /// </summary>
    private static string Login7String(byte[] login, int at)
    {
        var offset = BitConverter.ToUInt16(login, at);
        var length = BitConverter.ToUInt16(login, at + 2);
        return Encoding.Unicode.GetString(login, offset, length * 2);
    }

    private static X509Certificate2 CreateCertificate()
    {
        using var key = RSA.Create(2048);
        var request = new CertificateRequest("CN=localhost", key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
        using var certificate = request.CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddYears(1));
        return X509CertificateLoader.LoadPkcs12(certificate.Export(X509ContentType.Pfx), null);
    }
}
