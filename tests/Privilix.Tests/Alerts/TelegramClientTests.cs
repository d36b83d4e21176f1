/*
 * Drives TelegramClient against an in-process stub of the Telegram Bot API reached through its
 * BaseAddress. The stub holds the bot's token and username, and ChatWrites queues incoming chat
 * updates for the client to read. The tests cover GetMeAsync with a right and a wrong token,
 * listing recent chats, token shape checks, and sending a message whose HTML the stub refuses.
 */
using Privilix.Alerts;
using Privilix.Stubs.TelegramApi;

namespace Privilix.Tests.Alerts;

/// <summary>Connecting a bot and finding its chats, as the alerts panel does through AlertService.</summary>
public sealed class TelegramClientTests : IDisposable
{
    private const string Token = "987654321:AAEzyxwvutsrqponmlkjihgfedcba543210";
    /// <summary>
    /// The stub accepts only this token, so any other token is answered as unauthorized.
    /// </summary>
    private readonly TelegramApiServer _api = new(Token, "host_alerts_bot");
    private readonly HttpClient _http = new();

    [Fact]
    public async Task ConnectsWithTheRightTokenAndFindsTheChatsThatWrote()
    {
        _api.ChatWrites(42, "private", "Ana", "/start");
        _api.ChatWrites(-300, "group", "Ops team", "hi");
        // A repeat message from chat 42 must not give a second entry in the recent-chats list.
        _api.ChatWrites(42, "private", "Ana", "again");

        var bot = await new TelegramClient(_http, Token, _api.BaseAddress).GetMeAsync();
        var wrong = await new TelegramClient(_http, "987654321:AAEwrongwrongwrongwrongwrongwrong00", _api.BaseAddress).GetMeAsync();
        var chats = await new TelegramClient(_http, Token, _api.BaseAddress).GetRecentChatsAsync();

        Assert.Equal((987654321L, "https://t.me/host_alerts_bot"), (bot.Value.Id, bot.Value.Link));
        // A rejected token is reported as a Permanent outcome rather than as a value.
        Assert.Equal((TelegramOutcome.Permanent, "Unauthorized"), (wrong.Outcome, wrong.Error));
        // Chats are expected de-duplicated by id, in the order they first wrote, with ids turned
        // into strings.
        Assert.Equal([new TelegramChat("42", "private", "Ana"), new TelegramChat("-300", "group", "Ops team")], chats.Value);
    }

    [Fact]
    public void OnlyBotFatherShapedTokensArePlausible()
    {
        Assert.True(TelegramClient.IsPlausibleToken(Token));
        Assert.False(TelegramClient.IsPlausibleToken("AAEzyxwvutsrqponmlkjihgfedcba543210"));
        Assert.False(TelegramClient.IsPlausibleToken("987654321:short"));
        // Surrounding whitespace is not trimmed, so a padded token fails the shape check.
        Assert.False(TelegramClient.IsPlausibleToken(" " + Token));
    }

    [Fact]
    public async Task RefusedHtmlFallsBackToPlainText()
    {
        _api.ChatWrites(42, "private", "Ana", "/start");

        // The second argument is the plain-text form. The stub refuses the broken markup, and the
        // client is expected to resend that text with no parse mode.
        var result = await new TelegramClient(_http, Token, _api.BaseAddress)
            .SendMessageAsync(new TelegramMessage("42", "<b>cut off mid-ta"), "cut off mid-tag");

        Assert.True(result.Ok);
        Assert.Equal(("cut off mid-tag", null), (_api.Messages[0].Text, _api.Messages[0].ParseMode));
    }

    public void Dispose()
    {
        _api.Dispose();
        _http.Dispose();
    }
}
