// Stand-in for the Telegram Bot API, not the real service: serves one bot token on 127.0.0.1 so the
// app can be pointed at it with the setting Alerts:TelegramApi. Usage: dotnet run -- <bot token>
using Privilix.Stubs.TelegramApi;

using var server = new TelegramApiServer(args.Length > 0 ? args[0] : "123456789:stub-token-for-local-runs-only-000000");
server.Sent += m => Console.WriteLine($"sent to {m.ChatId}: {m.Text}");
Console.WriteLine("Telegram Bot API stand-in on " + server.BaseAddress + " (Alerts:TelegramApi).");
Console.WriteLine("A chat writes to the bot: type \"<chat id> <name> <text>\" (a negative id is a group). An empty line stops it.");
while (Console.ReadLine() is { Length: > 0 } line)
{
    var parts = line.Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
    if (parts.Length == 3 && long.TryParse(parts[0], out var chatId))
        server.ChatWrites(chatId, chatId < 0 ? "group" : "private", parts[1], parts[2]);
    else
        Console.WriteLine("Type: <chat id> <name> <text>");
}
