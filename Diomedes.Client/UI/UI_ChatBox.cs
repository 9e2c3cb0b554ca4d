using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using Diomedes.Shared.Data.Chat;
using static Dawn.Utils.TransformExtensions;
using System;
using System.Collections.Generic;
using System.Linq;
using Dawn.Extensions;

namespace Diomedes.Client.UI;

/// <summary>
/// Shows one tracked channel at a time, with a tab button per channel. Tab cycles through the
/// channels and '/' focuses the input.
/// </summary>
public class UI_ChatBox : MonoBehaviour {
  [SerializeField, Header("Header")]
  private Button _headerButtonPrefab;
  [SerializeField]
  private Transform _headerParent;
  [SerializeField]
  private string _headerButtonFormat = "[ {0} ]";
  
  [SerializeField, Header("Chat Message History")]
  private Transform _historyParent;
  [SerializeField]
  private TextMeshProUGUI _messagePrefab;
  [SerializeField]
  private string _chatMessageFormat = "{0}: {1}";

  [SerializeField, Header("Text Input")]
  private TMP_InputField _inputField;

  private Dictionary<ChatChannel, Button> _channelButtons = new();
  private ChatChannel _currentChannel;

  private IEnumerable<ChatChannel> AllTrackedChannels => _channelButtons.Keys;


  /// <summary>
  /// Empty default handlers let Invoke run with no subscribers.
  /// </summary>
  public event Action<string> OnCommand =
    delegate(string _) {
      //do nothing
    };

  public event Action<ChatRequest> OnSendChat =
    delegate(ChatRequest _) {
      //do nothing
    };

  /// <summary>
  /// Sender colour used until the lobby screen replaces it.
  /// </summary>
  public Func<string, string> MsgSenderToHexColor =
    delegate(string _) {
      return "#ff0000";
    };

  private static readonly Serilog.ILogger _logger = DiomedesPlugin.SetupLogging<UI_ChatBox>();


  private void Awake() {
    _inputField.onSubmit.AddListener(_ => {
      SendMessage();
    });

    // ushort.MaxValue chars of UTF-16 is up to 131070 bytes, while ChatMessage reads at most 65535
    // bytes for a message.
    _inputField.characterLimit = ushort.MaxValue;
    // The input shows typed tags as plain text. Messages are escaped again when displayed.
    _inputField.richText = false;
  }

  // The channels outlive the lobby screen: a destroyed chat box would throw on their messages before a new box got them.
  private void OnDestroy() {
    if(_currentChannel != null) {
      _currentChannel.OnNewMessage -= OnNewMessage;
    }
  }

  private void Update() {
    //Focus the text box when the '/' key was pressed
    if(Keyboard.current.slashKey.wasPressedThisFrame) {
      _inputField.Select();
    }

    if(Keyboard.current.tabKey.wasPressedThisFrame) {
      int index = 0;
      List<ChatChannel> channels = AllTrackedChannels.ToList();
      if(_currentChannel != null) {
        // If the current channel is not tracked, IndexOf returns -1 and cycling starts at index 0.
        var currentIndex = channels.IndexOf(_currentChannel);
        index = (currentIndex + 1) % channels.Count;
      }

      if(channels.Count == 0) {
        return;
      }
      ChangeChannel(channels[index]);
    }
  }

  /// <summary>
  /// The first channel tracked becomes the current one. Tracking the same channel twice adds a
  /// second button, and the dictionary keeps the last one.
  /// </summary>
  public void StartTracking(ChatChannel channel) {
    Button newButton = Instantiate(_headerButtonPrefab, _headerParent);
    newButton.onClick.AddListener(() => ChangeChannel(channel));

    TextMeshProUGUI name = newButton.GetComponentInChildren<TextMeshProUGUI>();
    name.text = string.Format(_headerButtonFormat, channel.ChannelName);

    _channelButtons[channel] = newButton;

    if(_currentChannel == null) {
      newButton.Press();
      ChangeChannel(channel);
    }
  }

  public void StopTrackingAll() {
    if(_currentChannel != null) {
      _currentChannel.OnNewMessage -= OnNewMessage;
    }
    _currentChannel = null;
    _headerParent.KillAllChildren();
    _channelButtons.Clear();
    Clear();
  }

  /// <summary>
  /// The old subscription is removed first so only one channel feeds the history. Then the history
  /// is rebuilt from the messages the channel already holds.
  /// </summary>
  private void ChangeChannel(ChatChannel channel) {
    if(_currentChannel != null) {
      _currentChannel.OnNewMessage -= OnNewMessage;
    }

    _logger.Debug("Changing channels: {PreviousChannel} -> {NewChannel}", _currentChannel?.ChannelName ?? "None", channel.ChannelName);
    _currentChannel = channel;
    _currentChannel.OnNewMessage += OnNewMessage;

    Clear();
    foreach(var msg in _currentChannel) {
      OnNewMessage(msg);
    }

    //Update every channel tab button.
    //Disable the selected channel so it's un-interactable
    foreach((ChatChannel tabChannel, Button associatedButton) in _channelButtons) {
      associatedButton.interactable = tabChannel != channel;
    }
  }

  private string FormatMessageIntoText(ChatMessage msg) {
    // An empty sender marks a server message, shown in a fixed colour as "Server".
    string senderHexColor = msg.IsServerMessage() ? "#fff457" : MsgSenderToHexColor(msg.Sender);
    string sender = msg.IsServerMessage() ? "Server" : msg.Sender;
    // noparse shows any tags in the message as text. The zero-width space breaks a closing noparse
    // tag inside the message so it cannot end the escape early.
    return string.Format(_chatMessageFormat,
      $"<color={senderHexColor}>{sender}</color>",
      $"<noparse>{msg.Message.Replace("</noparse>", "</\u200Bnoparse>")}</noparse>"
    );
  }

  private void OnNewMessage(ChatMessage msg) {
    //format message
    string text = FormatMessageIntoText(msg);

    //Instantiate it into prefab
    TextMeshProUGUI newMsg = Instantiate(_messagePrefab, _historyParent);

    //Store the text
    newMsg.text = text;

    //Remove the image, conflicts with the masking for the chat.
    Image image = newMsg.GetComponentInChildren<Image>();
    // The message prefab must contain an Image, or this line throws.
    image.enabled = false;
  }

  public void Clear() {
    _historyParent.KillAllChildren();
  }

  public void SendMessage() {
    string text = _inputField.text;
    // The box is cleared and deselected even when nothing is sent.
    _inputField.text = string.Empty;

    //Deselect the text box once the message is sent
    EventSystem.current.SetSelectedGameObject(null);

    //Don't clear out the message text box if there's an empty msg
    if(string.IsNullOrEmpty(text)) {
      return;
    }

    // Commands need a current channel too, because this check comes before the '/' test.
    if(_currentChannel == null) {
      _logger.Warning("Tried to send a message but the chat box doesn't have a channel!");
      return;
    }

    if(text.StartsWith("/")) {
      _logger.Debug("Running command: '{text}'", text);
      // Only the leading slash is removed: "/kick bob" becomes "kick bob".
      string clearedText = text.Substring(1);
      _logger.Debug("trimmed: '{command}'", clearedText);
      OnCommand.Invoke(clearedText);
      return;
    }

    ChatRequest request = new ChatRequest {
      Target = _currentChannel.Target,
      Message = text,
    };

    OnSendChat.Invoke(request);
  }
}
