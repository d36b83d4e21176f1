// Stand-in for the licence and update server, not the product's server (see PlatformServer.cs): serves
// Platform:BaseUrl on 127.0.0.1. Usage: dotnet run -- <update folder> [port]
using System.Globalization;
using Privilix.Stubs;

var folder = Path.GetFullPath(args.Length > 0 ? args[0] : ".");
await using var server = new PlatformServer(folder, args.Length > 1 ? int.Parse(args[1], CultureInfo.InvariantCulture) : 0);
Console.WriteLine($"Licence and update server stand-in at {server.BaseUrl}: it refuses every licence and serves the newest <version>.msi in {folder}.");
// The manifest key is made at each start, so the app's settings take its public half anew.
Console.WriteLine("Platform settings for appsettings.json:");
Console.WriteLine($"\"BaseUrl\": \"{server.BaseUrl}\",");
Console.WriteLine($"\"PublicKeys\": [ \"{server.ManifestKey.PublicKeyPem.ReplaceLineEndings("\\n")}\" ]");
Console.WriteLine("Enter stops it.");
Console.ReadLine();
