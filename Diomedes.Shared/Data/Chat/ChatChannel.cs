using System;
using System.Collections;
using System.Collections.Generic;

namespace Diomedes.Shared.Data.Chat;

public class ChatChannel : IEnumerable<ChatMessage>
{
    public string ChannelName = "Default Name";
    public ChatTarget Target;
    
    /// <summary>
    /// Words matched by this filter will be censored (replaced with '*')
    /// as they are sent through chat messages.
    /// </summary>
    public static ChatFilter? Filter { get; set; }
    
    /// <summary>
    /// When a new messages arrives, the event will be invoked, passing along the message
    /// </summary>
    public event Action<ChatMessage> OnNewMessage = o => {};

    private List<ChatMessage> _messages = new List<ChatMessage>();
    
    public void Add(ChatMessage message)
    {
        // Filtering happens before storing and raising the event, so enumerators and subscribers
        // see censored text. It rewrites the caller's message object.
        if (Filter is not null)
            message.Message = Filter.Filter(message.Message);
        _messages.Add(message);
        OnNewMessage.Invoke(message);
    }
    
    public IEnumerator<ChatMessage> GetEnumerator() => _messages.GetEnumerator();
    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
}
