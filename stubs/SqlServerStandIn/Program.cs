// A stand-in for SQL Server that lets LordeVex run where there is none. It is not SQL Server:
// it answers each batch with the result set that its database file holds for it.
namespace LordeVex.Stubs.SqlServerStandIn;

/// <summary>
/// Start: <c>dotnet run --project stubs/SqlServerStandIn -- &lt;database.json&gt; &lt;port&gt;</c>.
/// </summary>
public static class Program
{
    public static async Task<int> Main(string[] args)
    {
        if (args.Length != 2 || !int.TryParse(args[1], out var port))
        {
            Console.Error.WriteLine("usage: SqlServerStandIn <database.json> <port>");
            return 2;
        }

        using var server = StandInServer.Start(args[0], port);
        Console.WriteLine($"SQL Server stand-in listening on 127.0.0.1:{server.Port} (Ctrl+C stops it)");

        var stopped = new TaskCompletionSource();
        Console.CancelKeyPress += (_, e) => { e.Cancel = true; stopped.TrySetResult(); };
        await stopped.Task;
        return 0;
    }
}
