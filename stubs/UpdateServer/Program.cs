// Starts the update server stand-in; see UpdateServer.cs.
using planet_tweaks.Stubs;

string version = args.Length > 0 ? args[0] : "9.9.9";
string prefix = args.Length > 1 ? args[1] : "http://localhost:5381/";
using var server = new UpdateServer(prefix, version);
server.Start();
Console.WriteLine($"Update server stand-in on {server.Prefix}, offering v{version} (set UpdateServerUrl to it). Enter stops it.");
Console.ReadLine();
