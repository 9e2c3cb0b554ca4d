// Stand-in for Lethal Company's players, items, enemies and ship/moon props (Assembly-CSharp, not served here):
// GameNetcodeStuff.PlayerControllerB (dying, held items, where the player is), GrabbableObject, DeadBodyInfo, JetpackItem,
// EnemyAI, ShipTeleporter, EntranceTeleport and DepositItemsDesk (selling to the company). Stand-in only: the host-callable
// helpers marked so.
using GameNetcodeStuff;
using Unity.Netcode;
using UnityEngine;

namespace GameNetcodeStuff
{
    public class PlayerControllerB : NetworkBehaviour
    {
        public string playerUsername = "Player";
        public ulong playerClientId, actualClientId, playerSteamId;
        public bool isPlayerControlled, isPlayerDead, isInsideFactory, isInHangarShipRoom = true;
        public int shipTeleporterId;
        public float carryWeight = 1f;
        public CauseOfDeath causeOfDeath;
        public GrabbableObject[] ItemSlots = new GrabbableObject[4];
        public GrabbableObject currentlyHeldObjectServer;
        public DeadBodyInfo deadBody;

        public void KillPlayer(Vector3 bodyVelocity, bool spawnBody = true, CauseOfDeath causeOfDeath = CauseOfDeath.Unknown, int deathAnimation = 0,
            Vector3 positionOffset = default, bool setOverrideDropItems = false) =>
            HookChain.Of<On.GameNetcodeStuff.PlayerControllerB.orig_KillPlayer>()(this, bodyVelocity, spawnBody, causeOfDeath, deathAnimation, positionOffset, setOverrideDropItems);
        private void orig_KillPlayer(Vector3 bodyVelocity, bool spawnBody, CauseOfDeath causeOfDeath, int deathAnimation, Vector3 positionOffset, bool setOverrideDropItems)
        {
            // Any controlled, living player dies here, in the calling process; the game's
            // KillPlayer returns unless the caller owns that player, and it sends the death over
            // the network.
            if (isPlayerDead || !isPlayerControlled) return;
            isPlayerDead = true;
            this.causeOfDeath = causeOfDeath;
            for (var slot = 0; slot < ItemSlots.Length; slot++) DropItem(slot);
            var round = StartOfRound.Instance;
            round.gameStats.deaths++;
            if (spawnBody) SpawnDeadBody();
            LethalCompanyGame.Show("HUD", $"{playerUsername} died ({causeOfDeath})");
            if (this == round.localPlayerController) HUDManager.Instance.HideHUD(true);
            round.allPlayersDead = round.allPlayerScripts.All(p => !p.isPlayerControlled || p.isPlayerDead);
            if (round.allPlayersDead && round.shipHasLanded)
            {
                LethalCompanyGame.Show("HUD", "All crew members are dead. The autopilot ship is leaving.");
                round.EndGameServerRpc((int)playerClientId);
            }
        }

        // The body lies where the player died; it is scrap that can be carried to the ship.
        public void SpawnDeadBody()
        {
            var round = RoundManager.Instance;
            var body = round.SpawnItem(LethalCompanyGame.ItemNamed("Body"), 5, isInHangarShipRoom ? StartOfRound.Instance.elevatorTransform : round.mapPropsContainer);
            body.isInFactory = isInsideFactory;
            deadBody = body.gameObject.AddComponent<DeadBodyInfo>();
        }

        public void DestroyItemInSlotAndSync(int itemSlot)
        {
            var item = ItemSlots[itemSlot];
            DropItem(itemSlot);
            if (item != null) Destroy(item.gameObject);
        }

        internal void DropItem(int slot)
        {
            var item = ItemSlots[slot];
            if (item == null) return;
            ItemSlots[slot] = null;
            (item.isHeld, item.isPocketed, item.playerHeldBy) = (false, false, null);
            if (currentlyHeldObjectServer == item) currentlyHeldObjectServer = null;
            carryWeight = Mathf.Clamp(carryWeight - (item.itemProperties.weight - 1f), 1f, 10f);
        }

        // Stand-in only: the player picks up an item of that name that no one holds, in the ship or on the moon; false when there is none.
        public bool GrabItem(string itemName)
        {
            var slot = Array.IndexOf(ItemSlots, null);
            var item = FindObjectsOfType<GrabbableObject>().FirstOrDefault(g => !g.isHeld && g.itemProperties.itemName.Equals(itemName, StringComparison.OrdinalIgnoreCase));
            if (isPlayerDead || slot < 0 || item == null) return false;
            ItemSlots[slot] = currentlyHeldObjectServer = item;
            (item.isHeld, item.playerHeldBy) = (true, this);
            carryWeight = Mathf.Clamp(carryWeight + (item.itemProperties.weight - 1f), 1f, 10f);
            return true;
        }

        // Stand-in only: on a landed moon the player goes "ship", "outside" or "inside" the facility (through its main entrance).
        public void MoveTo(string place)
        {
            if (isPlayerDead || !StartOfRound.Instance.shipHasLanded) return;
            var inside = place.Equals("inside", StringComparison.OrdinalIgnoreCase);
            if (inside != isInsideFactory)
                FindObjectsOfType<EntranceTeleport>().FirstOrDefault(e => e.isEntranceToBuilding == inside)?.TeleportPlayer();
            if (!inside) isInHangarShipRoom = place.Equals("ship", StringComparison.OrdinalIgnoreCase);
        }

        // Stand-in only: the player dies of that cause (a CauseOfDeath name: "Drowning", "Mauling", ...).
        public void Die(string causeOfDeath = "Unknown") => KillPlayer(Vector3.zero, true, Enum.Parse<CauseOfDeath>(causeOfDeath, true));
    }
}

public class GrabbableObject : NetworkBehaviour
{
    public Item itemProperties;
    public int scrapValue;
    public bool isHeld, isPocketed, isInFactory, isInShipRoom, scrapPersistedThroughRounds;
    public PlayerControllerB playerHeldBy;

    /// <summary>
    /// This only stores the value; the game's SetScrapValue also writes it into the item's scan
    /// node, so the scanner shows it.
    /// </summary>
    public void SetScrapValue(int setValueTo) => scrapValue = setValueTo;
}

/// <summary>
/// This is an empty marker here; the game's DeadBodyInfo carries the ragdoll's state and the player
/// the body belongs to.
/// </summary>
public class DeadBodyInfo : MonoBehaviour { }

public class JetpackItem : GrabbableObject
{
    public bool jetpackBroken;

    // The jetpack blows up (flown too long); whoever holds it dies.
    public void ExplodeJetpackServerRpc() => HookChain.Of<On.JetpackItem.orig_ExplodeJetpackServerRpc>()(this);
    private void orig_ExplodeJetpackServerRpc()
    {
        if (jetpackBroken) return;
        jetpackBroken = true;
        LethalCompanyGame.Show("HUD", "A jetpack exploded");
        // Only the holder dies here; the game sets off an explosion at the jetpack, which can also
        // kill other players near it.
        playerHeldBy?.KillPlayer(Vector3.zero, true, CauseOfDeath.Blast);
    }
}

public class EnemyAI : NetworkBehaviour
{
    public EnemyType enemyType;
    public bool isOutside, isInsidePlayerShip, isEnemyDead;

    public void KillEnemy(bool destroy = false) => HookChain.Of<On.EnemyAI.orig_KillEnemy>()(this, destroy);
    private void orig_KillEnemy(bool destroy)
    {
        if (isEnemyDead || !enemyType.canDie) return;
        isEnemyDead = true;
        LethalCompanyGame.Show("HUD", $"{enemyType.enemyName} was killed");
        if (destroy) Destroy(gameObject);
    }
}

public class ShipTeleporter : NetworkBehaviour
{
    public bool isInverseTeleporter;

    // The regular teleporter beams the local player back into the ship; the inverse one beams everyone aboard into the facility.
    public void PressTeleportButton()
    {
        // The game's regular teleporter beams whichever player the ship's monitor is following,
        // and the inverse one beams only those standing on its pad. Here they beam the local
        // player and everyone aboard.
        var round = StartOfRound.Instance;
        if (!round.shipHasLanded) return;
        var players = isInverseTeleporter
            ? round.allPlayerScripts.Where(p => p.isPlayerControlled && !p.isPlayerDead && p.isInHangarShipRoom).ToList()
            : [round.localPlayerController];
        foreach (var player in players.Where(p => !p.isPlayerDead))
        {
            SetPlayerTeleporterId(player, isInverseTeleporter ? 2 : 1);
            (player.isInsideFactory, player.isInHangarShipRoom) = (isInverseTeleporter, !isInverseTeleporter);
            LethalCompanyGame.Show("HUD", $"{player.playerUsername} was teleported {(isInverseTeleporter ? "into the facility" : "to the ship")}");
        }
    }

    public void SetPlayerTeleporterId(PlayerControllerB playerScript, int teleporterId) =>
        HookChain.Of<On.ShipTeleporter.orig_SetPlayerTeleporterId>()(this, playerScript, teleporterId);
    private void orig_SetPlayerTeleporterId(PlayerControllerB playerScript, int teleporterId) => playerScript.shipTeleporterId = teleporterId;
}

public class EntranceTeleport : NetworkBehaviour
{
    public bool isEntranceToBuilding;

    // The local player goes through this door.
    public void TeleportPlayer() => TeleportPlayerServerRpc((int)GameNetworkManager.Instance.localPlayerController.playerClientId);

    public void TeleportPlayerServerRpc(int playerObj) => HookChain.Of<On.EntranceTeleport.orig_TeleportPlayerServerRpc>()(this, playerObj);
    private void orig_TeleportPlayerServerRpc(int playerObj)
    {
        // Only the player's flags change here; the game also moves the player to the paired door's
        // exit point.
        var player = StartOfRound.Instance.allPlayerScripts[playerObj];
        (player.isInsideFactory, player.isInHangarShipRoom) = (isEntranceToBuilding, false);
        LethalCompanyGame.Show("HUD", $"{player.playerUsername} {(isEntranceToBuilding ? "entered" : "left")} the facility");
    }
}

// The company's counter: items placed on it are sold at the day's buying rate.
public class DepositItemsDesk : NetworkBehaviour
{
    public List<GrabbableObject> itemsOnCounter = new();
    public bool attacking;

    private static bool AtTheCompany => StartOfRound.Instance.shipHasLanded && StartOfRound.Instance.currentLevel.levelID == 3;

    // Stand-in only: the crew puts an item from the ship (by name; "" = any scrap) on the counter; false when there is none.
    public bool PlaceItemOnCounter(string itemName = "")
    {
        var item = !AtTheCompany ? null : FindObjectsOfType<GrabbableObject>().FirstOrDefault(g => g.isInShipRoom && !itemsOnCounter.Contains(g)
            && (itemName == "" ? g.itemProperties.isScrap : g.itemProperties.itemName.Equals(itemName, StringComparison.OrdinalIgnoreCase)));
        if (item == null) return false;
        item.playerHeldBy?.DropItem(Array.IndexOf(item.playerHeldBy.ItemSlots, item));
        item.transform.SetParent(transform, false);
        item.isInShipRoom = false;
        itemsOnCounter.Add(item);
        LethalCompanyGame.Show("HUD", $"{item.itemProperties.itemName} placed on the counter");
        return true;
    }

    // Stand-in only: all the scrap in the ship goes on the counter; returns how many items.
    public int PlaceAllScrapOnCounter()
    {
        var count = 0;
        while (PlaceItemOnCounter()) count++;
        return count;
    }

    public void SellItemsOnServer() => HookChain.Of<On.DepositItemsDesk.orig_SellItemsOnServer>()(this);
    private void orig_SellItemsOnServer()
    {
        var profit = (int)(itemsOnCounter.Where(i => i != null).Sum(i => i.scrapValue) * StartOfRound.Instance.companyBuyingRate);
        var terminal = FindObjectOfType<Terminal>();
        terminal.groupCredits += profit;
        SellAndDisplayItemProfits(profit, terminal.groupCredits);
    }

    public void SellAndDisplayItemProfits(int profit, int newGroupCredits) =>
        HookChain.Of<On.DepositItemsDesk.orig_SellAndDisplayItemProfits>()(this, profit, newGroupCredits);
    private void orig_SellAndDisplayItemProfits(int profit, int newGroupCredits)
    {
        FindObjectOfType<Terminal>().groupCredits = newGroupCredits;
        StartOfRound.Instance.gameStats.scrapValueCollected += profit;
        TimeOfDay.Instance.quotaFulfilled += profit;
        TimeOfDay.Instance.UpdateProfitQuotaCurrentTime();
        HUDManager.Instance.DisplayCreditsEarning(profit, itemsOnCounter.ToArray(), newGroupCredits);
        foreach (var item in itemsOnCounter.Where(i => i != null))
        {
            RoundManager.Instance.spawnedSyncedObjects.Remove(item.gameObject);
            Destroy(item.gameObject);
        }
        itemsOnCounter.Clear();
    }

    // The company loses its patience: what stands outside the ship is taken.
    public void Attack() => HookChain.Of<On.DepositItemsDesk.orig_Attack>()(this);
    private void orig_Attack()
    {
        if (!AtTheCompany) return;
        attacking = true;
        LethalCompanyGame.Show("HUD", "Something reaches out from behind the counter!");
        foreach (var player in StartOfRound.Instance.allPlayerScripts.Where(p => p.isPlayerControlled && !p.isPlayerDead && !p.isInHangarShipRoom))
            player.KillPlayer(Vector3.zero, false, CauseOfDeath.Mauling);
        StartCoroutine(EndAttack());
    }

    private System.Collections.IEnumerator EndAttack()
    {
        yield return new WaitForSeconds(3f);
        attacking = false;
    }
}
