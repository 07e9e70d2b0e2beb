// Starts the account backend stand-in; see AccountBackendServer.cs.
using planet_tweaks.Stubs;

string prefix = args.Length > 0 ? args[0] : "http://localhost:5380/";
using var server = new AccountBackendServer(prefix);
server.Start();
Console.WriteLine($"Account backend stand-in on {server.Prefix} (set AccountBackendUrl to it). Enter stops it.");
Console.ReadLine();
