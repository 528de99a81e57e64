// Stand-in for SQL Server, for local runs and tests only: a small TDS server on 127.0.0.1 that
// hands every statement to SQLite, one SQLite file a database.
// Usage: dotnet run --project stubs/SqlServerStandIn -- PORT DATA_FOLDER   (port 0 picks a free one)
using SqlServerStandIn;

var port = args.Length > 0 ? int.Parse(args[0]) : 1433;
var dataFolder = args.Length > 1 ? args[1] : Path.Combine(Directory.GetCurrentDirectory(), "sql-data");

var server = new TdsServer(port, dataFolder);
server.Start();
Console.WriteLine($"SQL Server stand-in listening on 127.0.0.1:{server.Port}, data in {Path.GetFullPath(dataFolder)}");
await Task.Delay(Timeout.Infinite);
