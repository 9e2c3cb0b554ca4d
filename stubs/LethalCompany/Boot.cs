// Stand-in for Lethal Company's start-up, menus and lobby code (Assembly-CSharp, not served here): PreInitSceneScript (the launch
// mode, online or LAN), InitializeGame, GameNetworkManager (username, game version 81, save file, hosting and joining a Steam or LAN
// lobby, disconnecting), HostSettings, MenuManager (the main menu and its notifications) and Easy Save's ES3 (a JSON file per save
// under Application.persistentDataPath). Stand-in only: LethalCompanyGame.Boot() registers the scenes with the Engine and loads the
// first; the game then goes through its scenes to the main menu as frames run. What the game shows is printed as "[Tag] text".
using System.Collections;
using System.Text.Json;
using Steamworks;
using Steamworks.Data;
using TMPro;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public static partial class LethalCompanyGame
{
    internal static bool Online = true;

    // Stand-in only: registers the scenes and loads "InitSceneLaunchOptions".
    public static void Boot()
    {
        SceneManager.RegisterScene("InitSceneLaunchOptions", () => Build("PreInitScene", t => t.gameObject.AddComponent<PreInitSceneScript>()));
        SceneManager.RegisterScene("InitScene", BuildInitScene);
        SceneManager.RegisterScene("MainMenu", BuildMainMenu);
        SceneManager.RegisterScene("SampleSceneRelay", BuildShip);
        SceneManager.LoadScene("InitSceneLaunchOptions");
    }

    // What a player would see, printed as it happens.
    internal static void Show(string tag, string text) => Console.WriteLine($"[{tag}] {text}");

    // A scene's objects get their fields before they wake, as a loaded scene's do: the tree is filled inactive, then activated.
    internal static GameObject Build(string name, Action<Transform> fill)
    {
        var root = new GameObject(name);
        root.SetActive(false);
        fill(root.transform);
        root.SetActive(true);
        return root;
    }

    internal static GameObject New(Transform parent, string name, bool active = true)
    {
        var go = new GameObject(name);
        go.transform.SetParent(parent, false);
        go.SetActive(active);
        return go;
    }

    internal static T Add<T>(Transform parent, string name) where T : Component => New(parent, name).AddComponent<T>();

    private static void BuildInitScene()
    {
        var manager = Build("GameNetworkManager", t =>
        {
            t.gameObject.AddComponent<NetworkManager>();
            t.gameObject.AddComponent<GameNetworkManager>().disableSteam = !Online;
        });
        UnityEngine.Object.DontDestroyOnLoad(manager);
        Build("InitializeGame", t => t.gameObject.AddComponent<InitializeGame>());
    }

    private static void BuildMainMenu() => Build("Canvas", t =>
    {
        var menu = t.gameObject.AddComponent<MenuManager>();
        var container = New(t, "MenuContainer").transform;
        menu.menuButtons = New(container, "MainButtons");
        MenuButton(menu.menuButtons.transform, "HostButton", "> Host", menu.ConfirmHostButton);
        MenuButton(menu.menuButtons.transform, "JoinLANButton", "> Join a LAN lobby", menu.StartAClient);
        MenuButton(menu.menuButtons.transform, "QuitButton", "> Quit", () => Application.Quit());
        menu.versionNumberText = Add<TextMeshProUGUI>(container, "VersionNumber");
        menu.menuNotification = New(container, "MenuNotification", false);
        menu.menuNotificationText = Add<TextMeshProUGUI>(menu.menuNotification.transform, "NotificationText");
        menu.menuNotificationButtonText = MenuButton(menu.menuNotification.transform, "ResponseButton", "[ Back ]", menu.CloseMenuNotification);
    });

    private static TextMeshProUGUI MenuButton(Transform parent, string name, string label, UnityEngine.Events.UnityAction onClick)
    {
        var button = Add<Button>(parent, name);
        button.onClick.AddListener(onClick);
        var text = Add<TextMeshProUGUI>(button.transform, "Text");
        text.text = label;
        return text;
    }
}

public class PreInitSceneScript : MonoBehaviour
{
    private bool _choseLaunchOption;

    // The settings of an earlier launch are kept, so the launch goes straight to its last question: online or LAN.
    private void Start() => SkipToFinalSetting();

    public void SkipToFinalSetting() => HookChain.Of<On.PreInitSceneScript.orig_SkipToFinalSetting>()(this);
    private void orig_SkipToFinalSetting() => LethalCompanyGame.Show("Menu", "Launch mode: ONLINE or LAN (PreInitSceneScript.ChooseLaunchOption)");

    public void ChooseLaunchOption(bool online)
    {
        if (_choseLaunchOption) return;
        _choseLaunchOption = true;
        LethalCompanyGame.Online = online;
        LethalCompanyGame.Show("Menu", online ? "Launching online" : "Launching in LAN mode");
        SceneManager.LoadScene("InitScene");
    }
}

public class InitializeGame : MonoBehaviour
{
    private void Start() => StartCoroutine(SendToNextScene());

    public IEnumerator SendToNextScene() => HookChain.Of<On.InitializeGame.orig_SendToNextScene>()(this);
    private IEnumerator orig_SendToNextScene()
    {
        yield return new WaitForSeconds(0.2f);
        SceneManager.LoadScene("MainMenu");
    }
}

public class HostSettings(string name, bool isPublic, string setTag = "")
{
    public string lobbyName = name, lobbyTag = setTag;
    public bool isLobbyPublic = isPublic;
}

public class GameNetworkManager : MonoBehaviour
{
    public static GameNetworkManager Instance { get; private set; }

    public int gameVersionNum = 81, saveFileNum;
    public bool disableSteam, gameHasStarted, isHostingGame, lobbyJoinable;
    public string username = "", currentSaveFileName = "LCSaveFile1";
    public Lobby? currentLobby;
    public HostSettings lobbyHostSettings;
    public GameNetcodeStuff.PlayerControllerB localPlayerController;

    private void Awake()
    {
        Instance = this;
        saveFileNum = ES3.Load("SelectedFile", "LCGeneralSaveData", 0);
    }

    private void Start() => HookChain.Of<On.GameNetworkManager.orig_Start>()(this);
    private void orig_Start()
    {
        username = disableSteam ? "Player" : SteamClient.Name;
        currentSaveFileName = saveFileNum == -1 ? "LCChallengeFile" : $"LCSaveFile{saveFileNum + 1}";
    }

    // Hosts a lobby (a Steam lobby when online) and loads the ship.
    public void StartHost()
    {
        lobbyHostSettings ??= new HostSettings($"{username}'s crew", true);
        if (!disableSteam) currentLobby = new Lobby(109775240000000000UL + (ulong)new System.Random().NextInt64(1, 1_000_000_000));
        isHostingGame = true;
        gameHasStarted = false;
        LethalCompanyGame.Show("Menu", $"Hosting \"{lobbyHostSettings.lobbyName}\"" + (currentLobby is { } l ? $" (lobby {l.Id})" : " on LAN"));
        NetworkManager.Singleton.StartHost();
        SceneManager.LoadScene("SampleSceneRelay");
    }

    public void JoinLobby(Lobby lobby, SteamId id)
    {
        LethalCompanyGame.Show("Menu", $"Joining lobby {id.Value}...");
        currentLobby = lobby;
        StartClient();
    }

    // Joins the host (of the current lobby, or on LAN when there is none) as the second player (client 1) and loads the ship.
    public void StartClient()
    {
        isHostingGame = false;
        gameHasStarted = false;
        NetworkManager.Singleton.StartClient();
        SceneManager.LoadScene("SampleSceneRelay");
    }

    public void Disconnect()
    {
        currentLobby = null;
        isHostingGame = gameHasStarted = lobbyJoinable = false;
        NetworkManager.Singleton.Shutdown();
        LethalCompanyGame.Show("Menu", "Disconnected");
        SceneManager.LoadScene("MainMenu");
    }

    public void SetLobbyJoinable(bool joinable) => HookChain.Of<On.GameNetworkManager.orig_SetLobbyJoinable>()(this, joinable);
    private void orig_SetLobbyJoinable(bool joinable) => lobbyJoinable = joinable && isHostingGame;

    private void OnApplicationQuit() => HookChain.Of<On.GameNetworkManager.orig_OnApplicationQuit>()(this);
    private void orig_OnApplicationQuit() => ES3.Save("SelectedFile", saveFileNum, "LCGeneralSaveData");

    // The host saves the run at the end of each day; StartOfRound reads it back when the ship loads.
    public void SaveGame()
    {
        if (!isHostingGame) return;
        var file = currentSaveFileName;
        var time = TimeOfDay.Instance;
        ES3.Save("GroupCredits", FindObjectOfType<Terminal>().groupCredits, file);
        ES3.Save("CurrentPlanetID", StartOfRound.Instance.currentLevelID, file);
        ES3.Save("ProfitQuota", time.profitQuota, file);
        ES3.Save("QuotaFulfilled", time.quotaFulfilled, file);
        ES3.Save("QuotaTimesFulfilled", time.timesFulfilledQuota, file);
        ES3.Save("DeadlineTime", time.timeUntilDeadline, file);
    }
}

public class MenuManager : MonoBehaviour
{
    public GameObject menuButtons, menuNotification;
    public TextMeshProUGUI versionNumberText, menuNotificationText, menuNotificationButtonText;

    private void Awake() => HookChain.Of<On.MenuManager.orig_Awake>()(this);
    private void orig_Awake() => versionNumberText.text = $"v{GameNetworkManager.Instance.gameVersionNum}";

    private void Start() => HookChain.Of<On.MenuManager.orig_Start>()(this);
    private void orig_Start() => LethalCompanyGame.Show("Menu", "Main menu");

    // The third argument some callers pass changes nothing here: the notification shows the same way.
    public void DisplayMenuNotification(string notificationText, string buttonText, bool overrideCurrent = false)
    {
        menuNotificationText.text = notificationText;
        menuNotificationButtonText.text = buttonText;
        menuNotification.SetActive(true);
        LethalCompanyGame.Show("Menu notification", notificationText);
    }

    public void CloseMenuNotification() => menuNotification.SetActive(false);
    public void EnableUIPanel(GameObject panel) => panel.SetActive(true);
    public void DisableUIPanel(GameObject panel) => panel.SetActive(false);
    public void PlayConfirmSFX() { }
    public void PlayCancelSFX() { }

    public void ConfirmHostButton()
    {
        GameNetworkManager.Instance.lobbyHostSettings = new HostSettings($"{GameNetworkManager.Instance.username}'s crew", true);
        GameNetworkManager.Instance.StartHost();
    }

    // Joins a LAN host.
    public void StartAClient()
    {
        LethalCompanyGame.Show("Menu", "Joining a LAN lobby...");
        GameNetworkManager.Instance.currentLobby = null;
        GameNetworkManager.Instance.StartClient();
    }
}

// Easy Save 3: keys saved in a JSON file per save name.
public static class ES3
{
    private static readonly object Gate = new();
    private static string PathOf(string file) => Path.Combine(Application.persistentDataPath, file);

    private static Dictionary<string, JsonElement> Read(string file) =>
        File.Exists(PathOf(file)) ? JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(File.ReadAllText(PathOf(file))) : new();

    public static void Save<T>(string key, T value, string filePath)
    {
        lock (Gate)
        {
            var data = Read(filePath);
            data[key] = JsonSerializer.SerializeToElement(value);
            Directory.CreateDirectory(Path.GetDirectoryName(PathOf(filePath))!);
            File.WriteAllText(PathOf(filePath), JsonSerializer.Serialize(data));
        }
    }

    public static T Load<T>(string key, string filePath, T defaultValue)
    {
        lock (Gate) return Read(filePath).TryGetValue(key, out var value) ? value.Deserialize<T>() : defaultValue;
    }

    public static void DeleteFile(string filePath) { lock (Gate) File.Delete(PathOf(filePath)); }
}
