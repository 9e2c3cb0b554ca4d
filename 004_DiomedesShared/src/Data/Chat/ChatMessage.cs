namespace Diomedes.Shared.Data.Chat;

[Athena.PacketSerializable]
public partial class ChatMessage
{
    public string Sender { get; init; } = string.Empty;
    public ChatTarget Target { get; init; }
    public string Message { get; set; } = string.Empty;

    public bool IsServerMessage() => string.IsNullOrEmpty(Sender);
}
