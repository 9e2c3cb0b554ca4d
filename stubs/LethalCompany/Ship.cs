// Stand-in for Lethal Company's ship and round code (Assembly-CSharp, not served here): StartOfRound (players, routing, landing,
// leaving, the end of a day, the quota's end and the firing), TimeOfDay (profit quota, deadline, company buying rate), RoundManager
// (the day's scrap and enemies), StartMatchLever with its InteractTrigger, and Terminal (credits, the moons page, routing).
// The vanilla logic is kept to what the hooks' orig must do and what a player needs to play a day; no packets travel, every RPC
// body runs in the process that calls it. Stand-in only: the host-callable helpers marked so below.
using System.Collections;
using GameNetcodeStuff;
using Steamworks;
using TMPro;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public static partial class LethalCompanyGame
{
    // The ship scene ("SampleSceneRelay"): systems first, so they are awake when the rest wakes.
    private static void BuildShip() => Build("HangarShip", ship =>
    {
        var round = Add<StartOfRound>(ship, "Systems");
        round.gameObject.AddComponent<TimeOfDay>();
        round.gameObject.AddComponent<RoundManager>();
        round.elevatorTransform = New(ship, "ShipInside").transform;
        round.deadlineMonitorText = Add<TextMeshProUGUI>(ship, "DeadlineMonitor");
        round.deadlineMonitorBGImage = Add<Image>(round.deadlineMonitorText.transform, "Background");
        round.profitQuotaMonitorText = Add<TextMeshProUGUI>(ship, "ProfitQuotaMonitor");
        round.profitQuotaMonitorBGImage = Add<Image>(round.profitQuotaMonitorText.transform, "Background");
        var players = New(ship, "Players").transform;
        round.allPlayerScripts = Enumerable.Range(0, 4).Select(i =>
        {
            var player = Add<PlayerControllerB>(players, $"Player ({i})");
            player.playerClientId = player.actualClientId = (ulong)i;
            player.playerUsername = $"Player #{i}";
            return player;
        }).ToArray();

        var hud = Add<HUDManager>(ship, "HUD");
        hud.playersManager = round;
        hud.HUDAnimator = hud.gameObject.AddComponent<Animator>();
        hud.chatText = Add<TextMeshProUGUI>(hud.transform, "ChatText");
        hud.chatTextField = Add<TMP_InputField>(hud.transform, "ChatTextField");
        hud.chatTextField.characterLimit = 50;
        var tips = New(hud.transform, "ControlTips").transform;
        hud.controlTipLines = Enumerable.Range(1, 3).Select(i => Add<TextMeshProUGUI>(tips, $"ControlTip{i}")).ToArray();
        hud.playersFiredAnimator = Add<Animator>(hud.transform, "GameOverScreen");
        hud.EndOfRunStatsText = Add<TextMeshProUGUI>(hud.playersFiredAnimator.transform, "EndOfRunStats");
        var quickMenu = Add<QuickMenuManager>(ship, "QuickMenu");
        quickMenu.menuContainer = New(quickMenu.transform, "MenuContainer", false);

        var terminal = Add<Terminal>(ship, "Terminal");
        terminal.screenText = Add<TMP_InputField>(terminal.transform, "ScreenText");
        var lever = Add<StartMatchLever>(ship, "StartGameLever");
        lever.triggerScript = lever.gameObject.AddComponent<InteractTrigger>();
        lever.playersManager = round;
        Add<ShipTeleporter>(ship, "Teleporter");
        Add<ShipTeleporter>(ship, "InverseTeleporter").isInverseTeleporter = true;
        Add<DepositItemsDesk>(ship, "CompanyDesk");
    });
}

public class StartOfRound : NetworkBehaviour
{
    public static StartOfRound Instance { get; private set; }

    public SelectableLevel[] levels = LethalCompanyGame.Levels;
    public SelectableLevel currentLevel;
    public PlayerControllerB[] allPlayerScripts;
    public PlayerControllerB localPlayerController;
    public Transform elevatorTransform;
    public int currentLevelID, connectedPlayersAmount, randomMapSeed, overrideSeedNumber;
    public bool overrideRandomSeed, inShipPhase = true, shipHasLanded, travellingToNewLevel, firingPlayersCutsceneRunning, allPlayersDead;
    public float companyBuyingRate = 0.3f;
    public TextMeshProUGUI deadlineMonitorText, profitQuotaMonitorText;
    public Image deadlineMonitorBGImage, profitQuotaMonitorBGImage;
    public EndOfGameStats gameStats = new();
    public UnityEvent StartNewRoundEvent = new();

    private void Awake() => HookChain.Of<On.StartOfRound.orig_Awake>()(this);
    private void orig_Awake()
    {
        Instance = this;
        currentLevel = levels[currentLevelID];
    }

    private void Start()
    {
        NetworkManager.Singleton.OnClientConnectedCallback += OnClientConnect;
        NetworkManager.Singleton.OnClientDisconnectCallback += OnClientDisconnect;
        localPlayerController = allPlayerScripts[NetworkManager.Singleton.LocalClientId];
        localPlayerController.isPlayerControlled = true;
        localPlayerController.playerUsername = GameNetworkManager.Instance.username;
        localPlayerController.playerSteamId = SteamClient.SteamId;
        GameNetworkManager.Instance.localPlayerController = HUDManager.Instance.localPlayer = localPlayerController;
        if (!IsServer)
        {
            allPlayerScripts[0].isPlayerControlled = true;
            connectedPlayersAmount = 1;
        }
        randomMapSeed = new System.Random().Next(1, 100000000);
        SetTimeAndPlanetToSavedSettings();
        SetPlanetsWeather();
        TimeOfDay.Instance.UpdateProfitQuotaCurrentTime();
        TimeOfDay.Instance.SetBuyingRateForDay();
        LethalCompanyGame.Show("HUD", $"Aboard the ship, in orbit around {currentLevel.PlanetName}");
        if (IsServer) GameNetworkManager.Instance.SetLobbyJoinable(true);
    }

    public override void OnDestroy()
    {
        if (NetworkManager.Singleton == null) return;
        NetworkManager.Singleton.OnClientConnectedCallback -= OnClientConnect;
        NetworkManager.Singleton.OnClientDisconnectCallback -= OnClientDisconnect;
    }

    // The host reads the run back from its save file; a client starts from the defaults (the host's state does not travel here).
    private void SetTimeAndPlanetToSavedSettings()
    {
        var file = GameNetworkManager.Instance.currentSaveFileName;
        T Saved<T>(string key, T fallback) => IsServer ? ES3.Load(key, file, fallback) : fallback;
        var time = TimeOfDay.Instance;
        ChangeLevel(Saved("CurrentPlanetID", 0));
        time.profitQuota = Saved("ProfitQuota", time.quotaVariables.startingQuota);
        time.quotaFulfilled = Saved("QuotaFulfilled", 0);
        time.timesFulfilledQuota = Saved("QuotaTimesFulfilled", 0);
        time.timeUntilDeadline = Saved("DeadlineTime", time.totalTime * time.quotaVariables.deadlineDaysAmount);
    }

    // Each moon may get one of its weathers for the next day.
    public void SetPlanetsWeather()
    {
        var random = new System.Random(randomMapSeed + 31);
        foreach (var level in levels)
            level.currentWeather = level.randomWeathers.Length > 0 && random.Next(3) == 0
                ? level.randomWeathers[random.Next(level.randomWeathers.Length)].weatherType : LevelWeatherType.None;
    }

    public void OnClientConnect(ulong clientId) => HookChain.Of<On.StartOfRound.orig_OnClientConnect>()(this, clientId);
    private void orig_OnClientConnect(ulong clientId)
    {
        var player = allPlayerScripts.FirstOrDefault(p => !p.isPlayerControlled);
        if (player == null) return;
        player.isPlayerControlled = true;
        player.actualClientId = clientId;
        connectedPlayersAmount++;
        LethalCompanyGame.Show("HUD", $"{player.playerUsername} joined the ship");
    }

    public void OnClientDisconnect(ulong clientId)
    {
        var player = allPlayerScripts.FirstOrDefault(p => p.isPlayerControlled && p.actualClientId == clientId && p != localPlayerController);
        if (player == null) return;
        player.isPlayerControlled = false;
        connectedPlayersAmount--;
        LethalCompanyGame.Show("HUD", $"{player.playerUsername} left the ship");
    }

    public void ChangeLevel(int levelID)
    {
        currentLevelID = levelID;
        currentLevel = levels[levelID];
    }

    // Routing (the terminal's confirm): pays and flies to the moon.
    public void ChangeLevelServerRpc(int levelID, int newGroupCreditsAmount)
    {
        if (!inShipPhase || travellingToNewLevel) return;
        FindObjectOfType<Terminal>().groupCredits = newGroupCreditsAmount;
        ChangeLevel(levelID);
        StartCoroutine(TravelToLevel());
    }

    private IEnumerator TravelToLevel()
    {
        travellingToNewLevel = true;
        LethalCompanyGame.Show("HUD", $"Routing to {currentLevel.PlanetName}...");
        yield return new WaitForSeconds(5f);
        travellingToNewLevel = false;
        LethalCompanyGame.Show("HUD", $"In orbit around {currentLevel.PlanetName}");
    }

    // The lever pulled in orbit: the ship lands on the current moon.
    public void StartGame()
    {
        if (!inShipPhase || travellingToNewLevel) return;
        inShipPhase = false;
        if (!GameNetworkManager.Instance.gameHasStarted)
        {
            GameNetworkManager.Instance.gameHasStarted = true;
            if (IsServer) GameNetworkManager.Instance.SetLobbyJoinable(false);
        }
        randomMapSeed = overrideRandomSeed ? overrideSeedNumber : new System.Random().Next(1, 100000000);
        LethalCompanyGame.Show("HUD", $"Landing on {currentLevel.PlanetName}...");
        RoundManager.Instance.LoadNewLevel(randomMapSeed, currentLevel);
        StartCoroutine(LandShip());
    }

    private IEnumerator LandShip()
    {
        yield return new WaitForSeconds(3f);
        shipHasLanded = true;
        foreach (var player in allPlayerScripts) (player.isInHangarShipRoom, player.isInsideFactory) = (true, false);
        StartNewRoundEvent.Invoke();
        OnShipLandedMiscEvents();
    }

    public void OnShipLandedMiscEvents() => HookChain.Of<On.StartOfRound.orig_OnShipLandedMiscEvents>()(this);
    private void orig_OnShipLandedMiscEvents()
    {
        LethalCompanyGame.Show("HUD", $"Landed on {currentLevel.PlanetName}" + (currentLevel.currentWeather == LevelWeatherType.None ? "" : $" ({currentLevel.currentWeather})"));
        if (currentLevel.currentWeather == LevelWeatherType.Eclipsed)
            HUDManager.Instance.DisplayTip("Weather alert!", "You have routed to an eclipsed moon. Exercise caution!", true);
    }

    // The lever pulled on a moon: the ship takes off; whoever is not aboard is left behind.
    public void EndGameServerRpc(int playerClientId)
    {
        if (inShipPhase || !shipHasLanded) return;
        shipHasLanded = false;
        StartCoroutine(ShipLeave());
    }

    private IEnumerator ShipLeave()
    {
        LethalCompanyGame.Show("HUD", "The ship is leaving");
        yield return new WaitForSeconds(3f);
        foreach (var player in allPlayerScripts.Where(p => p.isPlayerControlled && !p.isPlayerDead && !p.isInHangarShipRoom))
            player.KillPlayer(Vector3.zero, false, CauseOfDeath.Abandoned);
        var bodies = FindObjectsOfType<DeadBodyInfo>().Count(b => b.GetComponent<GrabbableObject>() is { isInShipRoom: true });
        yield return EndOfGame(bodies, connectedPlayersAmount, RoundManager.Instance.scrapCollectedInLevel);
    }

    public IEnumerator EndOfGame(int bodiesInsured = 0, int connectedPlayersOnServer = 0, int scrapCollected = 0) =>
        HookChain.Of<On.StartOfRound.orig_EndOfGame>()(this, bodiesInsured, connectedPlayersOnServer, scrapCollected);
    private IEnumerator orig_EndOfGame(int bodiesInsured, int connectedPlayersOnServer, int scrapCollected)
    {
        gameStats.daysSpent++;
        HUDManager.Instance.FillEndGameStats(gameStats, scrapCollected);
        yield return new WaitForSeconds(2f);
        RoundManager.Instance.DespawnPropsAtEndOfRound();
        AllPlayersHaveRevivedClientRpc();
        inShipPhase = true;
        var time = TimeOfDay.Instance;
        if (time.daysUntilDeadline <= 0)
        {
            if (time.quotaFulfilled >= time.profitQuota) time.SetNewProfitQuota();
            else FirePlayersAfterDeadlineClientRpc(EndGameStats());
            yield return new WaitUntil(() => !firingPlayersCutsceneRunning);
        }
        else
        {
            time.timeUntilDeadline -= time.totalTime;
            time.UpdateProfitQuotaCurrentTime();
            time.SetBuyingRateForDay();
        }
        SetPlanetsWeather();
        GameNetworkManager.Instance.SaveGame();
        SetShipReadyToLand();
    }

    private int[] EndGameStats() => [gameStats.daysSpent, gameStats.scrapValueCollected, gameStats.deaths];

    public void SetShipReadyToLand() => HookChain.Of<On.StartOfRound.orig_SetShipReadyToLand>()(this);
    private void orig_SetShipReadyToLand()
    {
        inShipPhase = true;
        shipHasLanded = false;
        FindObjectOfType<StartMatchLever>().leverHasBeenPulled = false;
        LethalCompanyGame.Show("HUD", $"In orbit around {currentLevel.PlanetName}, ready to land");
    }

    public void AllPlayersHaveRevivedClientRpc()
    {
        allPlayersDead = false;
        foreach (var player in allPlayerScripts.Where(p => p.isPlayerControlled))
            (player.isPlayerDead, player.isInsideFactory, player.isInHangarShipRoom) = (false, false, true);
        HUDManager.Instance.HideHUD(false);
    }

    // The quota was missed at the deadline (or the crew was ejected): the run ends and the ship starts over.
    public void FirePlayersAfterDeadlineClientRpc(int[] endGameStats, bool abridgedVersion = false) =>
        HookChain.Of<On.StartOfRound.orig_FirePlayersAfterDeadlineClientRpc>()(this, endGameStats, abridgedVersion);
    private void orig_FirePlayersAfterDeadlineClientRpc(int[] endGameStats, bool abridgedVersion)
    {
        firingPlayersCutsceneRunning = true;
        HUDManager.Instance.EndOfRunStatsText.text = $"YOU ARE FIRED.\nDays on the job: {endGameStats[0]}\nScrap value collected: {endGameStats[1]}\nDeaths: {endGameStats[2]}";
        HUDManager.Instance.playersFiredAnimator.SetBool("gameOver", true);
        StartCoroutine(PlayersFired());
    }

    private IEnumerator PlayersFired()
    {
        yield return new WaitForSeconds(5f);
        HUDManager.Instance.playersFiredAnimator.SetBool("gameOver", false);
        ResetShip();
        firingPlayersCutsceneRunning = false;
    }

    /// <summary>
    /// The game's ResetShip also takes back bought furniture and ship upgrades; here only the
    /// quota, credits, stats and items go back.
    /// </summary>
    public void ResetShip()
    {
        var time = TimeOfDay.Instance;
        time.timesFulfilledQuota = time.quotaFulfilled = 0;
        time.profitQuota = time.quotaVariables.startingQuota;
        time.timeUntilDeadline = time.totalTime * time.quotaVariables.deadlineDaysAmount;
        time.UpdateProfitQuotaCurrentTime();
        time.SetBuyingRateForDay();
        FindObjectOfType<Terminal>().groupCredits = time.quotaVariables.startingCredits;
        gameStats = new EndOfGameStats();
        foreach (var item in FindObjectsOfType<GrabbableObject>()) Destroy(item.gameObject);
        LethalCompanyGame.Show("HUD", "A new crew starts over");
    }

    public void ManuallyEjectPlayersServerRpc() => HookChain.Of<On.StartOfRound.orig_ManuallyEjectPlayersServerRpc>()(this);
    private void orig_ManuallyEjectPlayersServerRpc()
    {
        if (inShipPhase && !travellingToNewLevel && !firingPlayersCutsceneRunning) FirePlayersAfterDeadlineClientRpc(EndGameStats(), true);
    }

    // Stand-in only: presses the button of the regular (inverse = false) or the inverse teleporter.
    public void Teleport(bool inverse) => FindObjectsOfType<ShipTeleporter>().First(t => t.isInverseTeleporter == inverse).PressTeleportButton();
}

public class TimeOfDay : NetworkBehaviour
{
    public static TimeOfDay Instance { get; private set; }

    public QuotaSettings quotaVariables = new();
    public int profitQuota = 130, quotaFulfilled, timesFulfilledQuota, daysUntilDeadline = 3;
    public float totalTime = 1080f, timeUntilDeadline = 3240f;

    private void Awake() => HookChain.Of<On.TimeOfDay.orig_Awake>()(this);
    private void orig_Awake() => Instance = this;

    public void UpdateProfitQuotaCurrentTime() => HookChain.Of<On.TimeOfDay.orig_UpdateProfitQuotaCurrentTime>()(this);
    private void orig_UpdateProfitQuotaCurrentTime()
    {
        daysUntilDeadline = Mathf.Max(0, Mathf.FloorToInt(timeUntilDeadline / totalTime));
        StartOfRound.Instance.deadlineMonitorText.text = daysUntilDeadline == 0 ? "DEADLINE:\nNOW" : $"DEADLINE:\n{daysUntilDeadline} DAYS";
        StartOfRound.Instance.profitQuotaMonitorText.text = $"PROFIT QUOTA:\n${quotaFulfilled} / ${profitQuota}";
    }

    // The company buys at 30% three days before the deadline, rising to 100% on the deadline day.
    public void SetBuyingRateForDay() => HookChain.Of<On.TimeOfDay.orig_SetBuyingRateForDay>()(this);
    private void orig_SetBuyingRateForDay() =>
        StartOfRound.Instance.companyBuyingRate = daysUntilDeadline == 0 ? 1f : 1f - daysUntilDeadline * 0.7f / quotaVariables.deadlineDaysAmount;

    // The quota was met at the deadline: the next quota rises with the number of quotas met (the random share is uniform here).
    public void SetNewProfitQuota() => HookChain.Of<On.TimeOfDay.orig_SetNewProfitQuota>()(this);
    private void orig_SetNewProfitQuota()
    {
        timesFulfilledQuota++;
        var overtime = quotaFulfilled - profitQuota;
        var randomizer = ((float)new System.Random().NextDouble() - 0.5f) * quotaVariables.randomizerMultiplier;
        profitQuota = Mathf.Clamp(profitQuota + (int)(quotaVariables.baseIncrease * (1f + timesFulfilledQuota * timesFulfilledQuota / quotaVariables.increaseSteepness) * (1f + randomizer)), 0, 1000000000);
        quotaFulfilled = 0;
        timeUntilDeadline = totalTime * quotaVariables.deadlineDaysAmount;
        SyncNewProfitQuotaClientRpc(profitQuota, Mathf.Max(0, overtime / 5 + 15 * daysUntilDeadline), timesFulfilledQuota);
    }

    public void SyncNewProfitQuotaClientRpc(int newProfitQuota, int overtimeBonus, int fulfilledQuota) =>
        HookChain.Of<On.TimeOfDay.orig_SyncNewProfitQuotaClientRpc>()(this, newProfitQuota, overtimeBonus, fulfilledQuota);
    private void orig_SyncNewProfitQuotaClientRpc(int newProfitQuota, int overtimeBonus, int fulfilledQuota)
    {
        profitQuota = newProfitQuota;
        timesFulfilledQuota = fulfilledQuota;
        quotaFulfilled = 0;
        timeUntilDeadline = totalTime * quotaVariables.deadlineDaysAmount;
        var terminal = FindObjectOfType<Terminal>();
        terminal.groupCredits = Mathf.Clamp(terminal.groupCredits + overtimeBonus, 0, 100000000);
        UpdateProfitQuotaCurrentTime();
        HUDManager.Instance.DisplayNewDeadline(overtimeBonus);
    }
}

public class RoundManager : NetworkBehaviour
{
    public static RoundManager Instance { get; private set; }

    public SelectableLevel currentLevel;
    public System.Random LevelRandom, ScrapValuesRandom;
    public Transform mapPropsContainer;
    public List<GameObject> spawnedSyncedObjects = new();
    public List<GrabbableObject> scrapDroppedInShip = new();
    public int scrapCollectedInLevel, totalScrapValueInLevel;

    private void Awake() => Instance = this;

    public void InitializeRandomNumberGenerators() => HookChain.Of<On.RoundManager.orig_InitializeRandomNumberGenerators>()(this);
    private void orig_InitializeRandomNumberGenerators()
    {
        LevelRandom = new System.Random(StartOfRound.Instance.randomMapSeed);
        ScrapValuesRandom = new System.Random(StartOfRound.Instance.randomMapSeed + 210);
    }

    // The moon's objects for the day: its scrap (with one apparatus) and the facility's two doors, under mapPropsContainer.
    public void LoadNewLevel(int randomSeed, SelectableLevel newLevel)
    {
        currentLevel = newLevel;
        InitializeRandomNumberGenerators();
        scrapCollectedInLevel = totalScrapValueInLevel = 0;
        mapPropsContainer = new GameObject("MapPropsContainer").transform;
        if (!newLevel.spawnEnemiesAndScrap) return;
        var pool = newLevel.spawnableScrap;
        for (var n = LevelRandom.Next(newLevel.minScrap, newLevel.maxScrap + 1); n > 0; n--)
        {
            var roll = LevelRandom.Next(pool.Sum(s => s.rarity));
            var item = pool.First(s => (roll -= s.rarity) < 0).spawnableItem;
            SpawnItem(item, ScrapValuesRandom.Next(item.minValue, item.maxValue + 1), mapPropsContainer);
        }
        var apparatus = LethalCompanyGame.ItemNamed("Apparatus");
        SpawnItem(apparatus, apparatus.minValue, mapPropsContainer);
        foreach (var toBuilding in new[] { true, false })
            LethalCompanyGame.Add<EntranceTeleport>(mapPropsContainer, toBuilding ? "EntranceTeleportA" : "EntranceTeleportB").isEntranceToBuilding = toBuilding;
    }

    internal GrabbableObject SpawnItem(Item item, int scrapValue, Transform parent)
    {
        var go = LethalCompanyGame.New(parent, item.itemName, false);
        go.AddComponent<NetworkObject>().Spawn();
        var grabbable = item.itemName == "Jetpack" ? go.AddComponent<JetpackItem>() : go.AddComponent<GrabbableObject>();
        grabbable.itemProperties = item;
        grabbable.SetScrapValue(scrapValue);
        grabbable.isInFactory = parent == mapPropsContainer;
        grabbable.isInShipRoom = parent == StartOfRound.Instance.elevatorTransform;
        go.SetActive(true);
        spawnedSyncedObjects.Add(go);
        if (item.isScrap && grabbable.isInFactory) totalScrapValueInLevel += scrapValue;
        return grabbable;
    }

    // Scrap brought into the ship counts for the day (once).
    public void CollectNewScrapForThisRound(GrabbableObject scrapObject) => HookChain.Of<On.RoundManager.orig_CollectNewScrapForThisRound>()(this, scrapObject);
    private void orig_CollectNewScrapForThisRound(GrabbableObject scrapObject)
    {
        if (!scrapObject.itemProperties.isScrap || scrapDroppedInShip.Contains(scrapObject) || scrapObject.scrapPersistedThroughRounds) return;
        scrapDroppedInShip.Add(scrapObject);
        scrapCollectedInLevel += scrapObject.scrapValue;
        HUDManager.Instance.AddNewScrapFoundToDisplay(scrapObject);
    }

    // The day ends: what is in the ship stays (and no longer counts as new), the rest of the moon goes.
    public void DespawnPropsAtEndOfRound()
    {
        foreach (var item in FindObjectsOfType<GrabbableObject>().Where(g => g.isInShipRoom)) item.scrapPersistedThroughRounds = true;
        scrapDroppedInShip.Clear();
        if (mapPropsContainer == null) return;
        spawnedSyncedObjects.RemoveAll(go => go == null || go.transform.IsChildOf(mapPropsContainer));
        Destroy(mapPropsContainer.gameObject);
    }

    // Stand-in only: a player carries scrap of that name ("" = any) from the moon into the ship; false when there is none.
    public bool CollectScrap(string itemName = "")
    {
        var scrap = mapPropsContainer == null || !StartOfRound.Instance.shipHasLanded ? null : mapPropsContainer.GetComponentsInChildren<GrabbableObject>()
            .FirstOrDefault(g => g.itemProperties.isScrap && !g.isHeld && (itemName == "" || g.itemProperties.itemName.Equals(itemName, StringComparison.OrdinalIgnoreCase)));
        if (scrap == null) return false;
        scrap.transform.SetParent(StartOfRound.Instance.elevatorTransform, false);
        (scrap.isInFactory, scrap.isInShipRoom) = (false, true);
        CollectNewScrapForThisRound(scrap);
        return true;
    }

    // Stand-in only: all the moon's scrap is carried into the ship; returns how many items.
    public int CollectAllScrap()
    {
        var count = 0;
        while (CollectScrap()) count++;
        return count;
    }

    // Stand-in only: an item of that name (e.g. bought at the terminal: "Jetpack") lies in the ship.
    public GrabbableObject SpawnItemInShip(string itemName)
    {
        var item = LethalCompanyGame.ItemNamed(itemName);
        return SpawnItem(item, item.isScrap ? ScrapValuesRandom?.Next(item.minValue, item.maxValue + 1) ?? item.minValue : 0, StartOfRound.Instance.elevatorTransform);
    }

    // Stand-in only: an enemy of that type (its enemyName, e.g. "Crawler") roams the moon.
    public EnemyAI SpawnEnemy(string enemyName)
    {
        var type = LethalCompanyGame.Enemies.First(e => e.enemyName.Equals(enemyName, StringComparison.OrdinalIgnoreCase));
        var go = LethalCompanyGame.New(mapPropsContainer, type.enemyName, false);
        go.AddComponent<NetworkObject>().Spawn();
        var enemy = go.AddComponent<EnemyAI>();
        (enemy.enemyType, enemy.isOutside) = (type, type.isOutsideEnemy);
        go.SetActive(true);
        return enemy;
    }

    // Stand-in only: the crew kills a living enemy of that type; false when there is none.
    public bool KillEnemy(string enemyName)
    {
        var enemy = FindObjectsOfType<EnemyAI>().FirstOrDefault(e => !e.isEnemyDead && e.enemyType.enemyName.Equals(enemyName, StringComparison.OrdinalIgnoreCase));
        enemy?.KillEnemy();
        return enemy != null;
    }
}

/// <summary>
/// Only the two fields the lever reads are here; the game's InteractTrigger also carries the hover
/// and interact events that call the lever, which here must be called directly through
/// LeverAnimation.
/// </summary>
public class InteractTrigger : MonoBehaviour
{
    public bool interactable = true;
    public string disabledHoverTip = "";
}

public class StartMatchLever : NetworkBehaviour
{
    public bool leverHasBeenPulled;
    public float updateInterval;
    public InteractTrigger triggerScript;
    public StartOfRound playersManager;

    // Whether the lever can be pulled now (checked once a second).
    private void Update() => HookChain.Of<On.StartMatchLever.orig_Update>()(this);
    private void orig_Update()
    {
        if (updateInterval > 0f)
        {
            updateInterval -= Time.deltaTime;
            return;
        }
        updateInterval = 1f;
        var round = playersManager;
        triggerScript.interactable = !round.travellingToNewLevel && !round.firingPlayersCutsceneRunning && (round.inShipPhase || round.shipHasLanded);
        triggerScript.disabledHoverTip = round.travellingToNewLevel ? "[Routing to moon]" : "[Wait for ship to land]";
    }

    // The player pulls the lever (what its trigger does) in orbit or on a moon; a lever that can't be pulled shows why.
    public void LeverAnimation()
    {
        if (!triggerScript.interactable || playersManager.travellingToNewLevel || !playersManager.inShipPhase && !playersManager.shipHasLanded)
        {
            LethalCompanyGame.Show("HUD", string.IsNullOrEmpty(triggerScript.disabledHoverTip) || triggerScript.interactable ? "[Wait for ship to land]" : triggerScript.disabledHoverTip);
            return;
        }
        leverHasBeenPulled = !leverHasBeenPulled;
        PullLever();
    }

    public void PullLever() => HookChain.Of<On.StartMatchLever.orig_PullLever>()(this);
    private void orig_PullLever()
    {
        if (leverHasBeenPulled) StartGame();
        else EndGame();
    }

    public void PullLeverAnim(bool leverPulled) => leverHasBeenPulled = leverPulled;
    public void StartGame() => StartOfRound.Instance.StartGame();
    public void EndGame() => StartOfRound.Instance.EndGameServerRpc((int)GameNetworkManager.Instance.localPlayerController.playerClientId);
}

public class Terminal : NetworkBehaviour
{
    // Seams for a content library (the DawnLib replacement sets them); left null, the vanilla facts of LethalCompanyGame apply.
    public static Func<SelectableLevel, bool> IsMoonHidden;         // the moons page leaves the moon out
    public static Func<SelectableLevel, string> MoonRouteRefusal;   // the text shown instead of routing there, or null to allow it
    public static Func<SelectableLevel, int> MoonRouteCost;         // what routing there costs, in credits

    public static readonly TerminalNode MoonsCatalogue = new()
    {
        name = "MoonsCatalogue",
        displayText = "Welcome to the exomoons catalogue.\nTo route the autopilot to a moon, use the word ROUTE.\n____________________________\n\n"
            + "* The Company building   //   Buying at [companyBuyingPercent].\n\n[moonsCatalogue]\n",
    };

    public int groupCredits, numberOfItemsInDropship;
    public SelectableLevel[] moonsCatalogueList = LethalCompanyGame.Levels;
    public TerminalNodesList terminalNodes = new() { allKeywords = [new TerminalKeyword { name = "Moons", word = "moons", specialKeywordResult = MoonsCatalogue }] };
    public TMP_InputField screenText;
    public string currentText = "";
    private SelectableLevel _routeToConfirm;

    private void Awake() => screenText.onSubmit.AddListener(_ => OnSubmit());

    private void Start() => HookChain.Of<On.Terminal.orig_Start>()(this);
    private void orig_Start()
    {
        groupCredits = TimeOfDay.Instance.quotaVariables.startingCredits;
        if (IsServer) groupCredits = ES3.Load("GroupCredits", GameNetworkManager.Instance.currentSaveFileName, groupCredits);
    }

    // Stand-in only: the player types a sentence into the terminal and presses Enter ("moons", "route rend", "confirm", ...).
    public void Submit(string sentence)
    {
        screenText.text = sentence;
        OnSubmit();
    }

    public void OnSubmit()
    {
        var words = screenText.text.Trim().ToLowerInvariant().Split(' ', StringSplitOptions.RemoveEmptyEntries);
        screenText.text = "";
        if (words.Length > 0) LoadNewNode(ParsePlayerSentence(words));
    }

    private TerminalNode ParsePlayerSentence(string[] words)
    {
        var word = words[0] == "route" && words.Length > 1 ? words[1] : words[0];
        var confirming = _routeToConfirm;
        _routeToConfirm = null;
        if (confirming != null && word == "confirm") return Route(confirming);
        if (confirming != null && word == "deny") return Text("Cancelled the route.");
        var keyword = terminalNodes.allKeywords.FirstOrDefault(k => k.word == word);
        if (keyword != null) return keyword.specialKeywordResult;
        var level = word == "company" ? moonsCatalogueList[3] : word.Length < 3 ? null : moonsCatalogueList.FirstOrDefault(l => MoonName(l).ToLowerInvariant().StartsWith(word));
        if (level == null) return Text("[There was no action supplied with the word.]");
        var refusal = MoonRouteRefusal != null ? MoonRouteRefusal(level) : LethalCompanyGame.RoutePrices.ContainsKey(level.levelID) ? null : "[There was no action supplied with the word.]";
        if (refusal != null) return Text(refusal);
        _routeToConfirm = level;
        return new TerminalNode
        {
            itemCost = RouteCost(level),
            displayText = $"The cost to route to {level.PlanetName} is [totalCost]. It is currently {(level.currentWeather == LevelWeatherType.None ? "mild weather" : level.currentWeather)} on this moon.\n\nPlease CONFIRM or DENY.\n",
        };
    }

    private TerminalNode Route(SelectableLevel level)
    {
        var round = StartOfRound.Instance;
        var cost = RouteCost(level);
        if (!round.inShipPhase || round.travellingToNewLevel) return Text("The ship must be in orbit, not travelling, to route the autopilot.");
        if (round.currentLevelID == level.levelID) return Text("The autopilot ship is already orbiting this moon!");
        if (groupCredits < cost) return Text("You do not have enough credits to go to that moon.");
        round.ChangeLevelServerRpc(level.levelID, groupCredits - cost);
        return Text($"Routing autopilot to {level.PlanetName}.\nYour new balance is ${groupCredits}.");
    }

    private static int RouteCost(SelectableLevel level) => MoonRouteCost?.Invoke(level) ?? LethalCompanyGame.RoutePrices.GetValueOrDefault(level.levelID);
    private static bool Hidden(SelectableLevel level) => IsMoonHidden?.Invoke(level) ?? LethalCompanyGame.HiddenMoons.Contains(level.levelID);
    private static string MoonName(SelectableLevel level) => level.PlanetName[(level.PlanetName.IndexOf(' ') + 1)..];
    private static TerminalNode Text(string text) => new() { displayText = text + "\n" };

    public void LoadNewNode(TerminalNode node)
    {
        currentText = TextPostProcess(node.displayText, node);
        LethalCompanyGame.Show("Terminal", "\n" + currentText);
    }

    public string TextPostProcess(string modifiedDisplayText, TerminalNode node) => HookChain.Of<On.Terminal.orig_TextPostProcess>()(this, modifiedDisplayText, node);
    private string orig_TextPostProcess(string modifiedDisplayText, TerminalNode node)
    {
        var moons = moonsCatalogueList.Where(l => l.levelID != 3 && !Hidden(l))
            .Select(l => $"* {MoonName(l)}" + (l.currentWeather == LevelWeatherType.None ? "" : $" ({l.currentWeather})"));
        return modifiedDisplayText
            .Replace("[companyBuyingPercent]", $"{Mathf.RoundToInt(StartOfRound.Instance.companyBuyingRate * 100f)}%")
            .Replace("[moonsCatalogue]", string.Join("\n", moons))
            .Replace("[totalCost]", $"${node.itemCost}");
    }

    public void ClearBoughtItems() => numberOfItemsInDropship = 0;
}
