// Stand-in for the Telegram Bot API, not the real service: serves one bot token on 127.0.0.1 so the
// app can be pointed at it with the setting Alerts:TelegramApi. Usage: dotnet run -- <bot token>
using Privilix.Stubs.TelegramApi;

using var server = new TelegramApiServer(args.Length > 0 ? args[0] : "123456789:stub-token-for-local-runs-only-000000");
Console.WriteLine("Telegram Bot API stand-in on " + server.BaseAddress + " (Alerts:TelegramApi); Enter stops it.");
Console.ReadLine();
