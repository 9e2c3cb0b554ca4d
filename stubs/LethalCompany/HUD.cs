// Stand-in for Lethal Company's HUD and quick menu (Assembly-CSharp, not served here): HUDManager (tips, chat, scrap found, credits
// earned, the new deadline, end-of-day stats, the game-over screen's text), QuickMenuManager (the pause menu) and PlayerActions
// (the game's input actions: Enter submits the chat, Escape opens the quick menu). What the HUD shows is printed as it happens:
// "[HUD tip] Title: body", "[Chat] line", "[HUD] ...", "[Game over] ...".
using GameNetcodeStuff;
using TMPro;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.InputSystem;

public class PlayerActions
{
    public InputActionMap Movement { get; } = new("Movement");
}

public class HUDManager : NetworkBehaviour
{
    public static HUDManager Instance { get; private set; }

    public StartOfRound playersManager;
    public PlayerControllerB localPlayer;
    public PlayerActions playerActions;
    public TMP_InputField chatTextField;
    public TextMeshProUGUI chatText, EndOfRunStatsText;
    public TextMeshProUGUI[] controlTipLines;
    public Animator HUDAnimator, playersFiredAnimator;
    public List<string> ChatMessageHistory = new();
    public string lastChatMessage = "";
    public bool hudHidden;
    private bool _gameOverShown;

    private void Awake() => HookChain.Of<On.HUDManager.orig_Awake>()(this);
    private void orig_Awake()
    {
        Instance = this;
        playerActions = new PlayerActions();
        playerActions.Movement.AddAction("SubmitChat", InputActionType.Button, Keyboard.current.enterKey.path).performed += SubmitChat_performed;
        playerActions.Movement.AddAction("OpenMenu", InputActionType.Button, Keyboard.current.escapeKey.path).performed += _ => FindObjectOfType<QuickMenuManager>()?.OpenQuickMenu();
        playerActions.Movement.Enable();
    }

    public override void OnDestroy() => playerActions?.Movement.Disable();

    // The game-over screen shows its stats text while its animator's "gameOver" is on.
    private void Update()
    {
        var gameOver = playersFiredAnimator.GetBool("gameOver");
        if (gameOver && !_gameOverShown) LethalCompanyGame.Show("Game over", EndOfRunStatsText.text);
        _gameOverShown = gameOver;
    }

    /// <summary>
    /// isWarning, useSave and prefsKey are ignored, so every call prints; the game can show a tip
    /// saved under prefsKey only once and shows warnings differently.
    /// </summary>
    public void DisplayTip(string headerText, string bodyText, bool isWarning = false, bool useSave = false, string prefsKey = "LC_Tip1") =>
        LethalCompanyGame.Show("HUD tip", $"{headerText}: {bodyText}");

    public void HideHUD(bool hide) => HookChain.Of<On.HUDManager.orig_HideHUD>()(this, hide);
    private void orig_HideHUD(bool hide) => hudHidden = hide;

    private void SubmitChat_performed(InputAction.CallbackContext context) => HookChain.Of<On.HUDManager.orig_SubmitChat_performed>()(this, context);
    private void orig_SubmitChat_performed(InputAction.CallbackContext context)
    {
        var text = chatTextField.text;
        chatTextField.text = "";
        if (localPlayer == null || localPlayer.isPlayerDead || string.IsNullOrWhiteSpace(text) || text.Length > 50) return;
        AddPlayerChatMessageServerRpc(text, (int)localPlayer.playerClientId);
    }

    /// <summary>
    /// Called as a plain method here, so the client RPC runs at once in the caller's process; in
    /// the game this is a server RPC, and the server then relays the message to every client.
    /// </summary>
    public void AddPlayerChatMessageServerRpc(string chatMessage, int playerId)
    {
        if (chatMessage.Length > 50) return;
        AddPlayerChatMessageClientRpc(chatMessage, playerId);
    }

    public void AddPlayerChatMessageClientRpc(string chatMessage, int playerId) =>
        AddChatMessage(chatMessage, playersManager.allPlayerScripts[playerId].playerUsername, playerId);

    public void AddTextToChatOnServer(string chatMessage, int playerId = -1) =>
        AddChatMessage(chatMessage, playerId < 0 ? "" : playersManager.allPlayerScripts[playerId].playerUsername, playerId);

    public void AddChatMessage(string chatMessage, string nameOfUserWhoTyped = "", int playerWhoSent = -1, bool dontRepeat = false) =>
        HookChain.Of<On.HUDManager.orig_AddChatMessage>()(this, chatMessage, nameOfUserWhoTyped, playerWhoSent, dontRepeat);
    private void orig_AddChatMessage(string chatMessage, string nameOfUserWhoTyped, int playerWhoSent, bool dontRepeat)
    {
        if (dontRepeat && lastChatMessage == chatMessage) return;
        lastChatMessage = chatMessage;
        var line = string.IsNullOrEmpty(nameOfUserWhoTyped) ? chatMessage : $"{nameOfUserWhoTyped}: '{chatMessage}'";
        ChatMessageHistory.Add(line);
        // History keeps the four newest lines: a fifth message drops the oldest, so chatText
        // always shows at most four lines.
        if (ChatMessageHistory.Count > 4) ChatMessageHistory.RemoveAt(0);
        chatText.text = string.Join("\n", ChatMessageHistory);
        LethalCompanyGame.Show("Chat", line);
    }

    public void AddNewScrapFoundToDisplay(GrabbableObject scrap) =>
        LethalCompanyGame.Show("HUD", $"Collected {scrap.itemProperties.itemName} (${scrap.scrapValue})");

    public void DisplayCreditsEarning(int creditsEarned, GrabbableObject[] objectsSold, int newGroupCredits) =>
        HookChain.Of<On.HUDManager.orig_DisplayCreditsEarning>()(this, creditsEarned, objectsSold, newGroupCredits);
    private void orig_DisplayCreditsEarning(int creditsEarned, GrabbableObject[] objectsSold, int newGroupCredits)
    {
        var sold = string.Join(", ", objectsSold.Where(o => o != null).Select(o => $"{o.itemProperties.itemName} (${o.scrapValue})"));
        LethalCompanyGame.Show("HUD", $"Sold {sold}: ${creditsEarned} earned. Your balance: ${newGroupCredits}");
    }

    public void DisplayNewDeadline(int overtimeBonus) => HookChain.Of<On.HUDManager.orig_DisplayNewDeadline>()(this, overtimeBonus);
    private void orig_DisplayNewDeadline(int overtimeBonus) =>
        LethalCompanyGame.Show("HUD", $"NEW PROFIT QUOTA: ${TimeOfDay.Instance.profitQuota}. Deadline in {TimeOfDay.Instance.daysUntilDeadline} days."
            + (overtimeBonus > 0 ? $" Overtime bonus: ${overtimeBonus}" : ""));

    public void FillEndGameStats(EndOfGameStats stats, int scrapCollected = 0)
    {
        var dead = playersManager.allPlayerScripts.Where(p => p.isPlayerControlled && p.isPlayerDead).Select(p => $"{p.playerUsername} ({p.causeOfDeath})");
        LethalCompanyGame.Show("HUD", $"Day {stats.daysSpent} on {playersManager.currentLevel.PlanetName}: collected ${scrapCollected} / ${RoundManager.Instance.totalScrapValueInLevel}."
            + $" Deceased: {(dead.Any() ? string.Join(", ", dead) : "none")}");
    }
}

public class QuickMenuManager : MonoBehaviour
{
    public GameObject menuContainer;
    public bool isMenuOpen;

    private void Start() => HookChain.Of<On.QuickMenuManager.orig_Start>()(this);
    private void orig_Start() => menuContainer.SetActive(false);

    public void OpenQuickMenu()
    {
        isMenuOpen = true;
        menuContainer.SetActive(true);
        LethalCompanyGame.Show("HUD", "Quick menu opened");
    }

    public void CloseQuickMenu()
    {
        isMenuOpen = false;
        menuContainer.SetActive(false);
    }
}
