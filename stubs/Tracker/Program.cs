// Stand-in for a BitTorrent HTTP tracker, not a real one: serves /announce on 127.0.0.1 so torrents made
// with its URL find each other's peers on this machine. Usage: dotnet run -- [port]
using Privilix.Stubs.Tracker;

using var server = new TrackerServer(args.Length > 0 ? int.Parse(args[0], System.Globalization.CultureInfo.InvariantCulture) : 0);
Console.WriteLine("Tracker stand-in at " + server.AnnounceUrl + "; Enter stops it.");
Console.ReadLine();
