/*
 * Extension helpers for picking, despawning and summing grabbable items. Grab walks a collection
 * once, keeps the items the filter flags allow and totals their scrap value. SafelyDespawn removes
 * each item by the route its holder and network role permit and drops it from the round's synced
 * object list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dawn;

internal static class GrabbableObjectExtensions {
	/// <summary>
	/// Non-scrap items count only when their item id is 14 and Special is set. Scrap is split by
	/// ExcludeTag: tagged items need Excluded, others need NonExcluded, and with no tag all scrap
	/// counts as non-excluded. E.g. with only NonExcluded and a tag, a tagged item worth 30 is
	/// skipped and an untagged one worth 20 gives a total of 20.
	/// </summary>
	public static List<GrabbableObject> Grab(this IEnumerable<GrabbableObject> grabbableObjects, GrabbableObjectFilter grabbableObjectType, out int totalScrapValue, NamespacedKey? ExcludeTag = null, Serilog.ILogger? logger = null) {
		var items = new List<GrabbableObject>();
		totalScrapValue = 0;
		foreach (var grabbableObject in grabbableObjects) {
			logger?.Debug("Scrap to sell: {scrap}", grabbableObject.itemProperties.itemName);
			if (!grabbableObject.itemProperties.isScrap) {
				if (grabbableObject.itemProperties.itemId == 14 && grabbableObjectType.HasFlag(GrabbableObjectFilter.Special)) {
					totalScrapValue += grabbableObject.scrapValue;
					items.Add(grabbableObject);
					logger?.Debug("Found special scrap {scrap}", grabbableObject.itemProperties.itemName);
				}
				continue;
			}
			var info = grabbableObject.itemProperties.GetDawnInfo();
			if (ExcludeTag != null) {
				if (info.HasTag(ExcludeTag)) {
					if (grabbableObjectType.HasFlag(GrabbableObjectFilter.Excluded)) {
						totalScrapValue += grabbableObject.scrapValue;
						items.Add(grabbableObject);
						logger?.Debug("Found excluded scrap {scrap}", grabbableObject.itemProperties.itemName);
					}
				} else if (grabbableObjectType.HasFlag(GrabbableObjectFilter.NonExcluded)) {
					totalScrapValue += grabbableObject.scrapValue;
					items.Add(grabbableObject);
					logger?.Debug("Found non-excluded scrap {scrap}", grabbableObject.itemProperties.itemName);
				}
				continue;
			}
			if (grabbableObjectType.HasFlag(GrabbableObjectFilter.NonExcluded)) {
				totalScrapValue += grabbableObject.scrapValue;
				items.Add(grabbableObject);
				logger?.Debug("Found non-excluded scrap {scrap}", grabbableObject.itemProperties.itemName);
			}
		}
		return items;
	}
	
	public static void SafelyDespawn(this GrabbableObject grabbable) {
		if ((grabbable.isHeld || grabbable.isPocketed) && grabbable.IsOwner) {
			var grabber = grabbable.playerHeldBy;
			// Carry weight drops by the item's weight minus 1 and is clamped to 1–10; e.g. carry
			// 1.5 with an item of weight 1.2 gives 1.3.
			grabber.carryWeight = UnityEngine.Mathf.Clamp(grabber.carryWeight - (grabbable.itemProperties.weight - 1f), 1f, 10f);
			grabber.DestroyItemInSlotAndSync(Array.IndexOf(grabber.ItemSlots, grabbable));
		} else if (grabbable.IsServer) {
			grabbable.NetworkObject.Despawn();
		}
		// Runs in every case, so the item leaves the synced list even when neither branch above
		// despawned it.
		if (RoundManager.Instance.spawnedSyncedObjects.Contains(grabbable.gameObject)) {
			RoundManager.Instance.spawnedSyncedObjects.Remove(grabbable.gameObject);
		}
	}

	public static void SafelyDespawn(this IEnumerable<GrabbableObject> grabbableObjects) {
		foreach (var grabbable in grabbableObjects) {
			SafelyDespawn(grabbable);
		}
	}

	public static int GetScrapValues(this IEnumerable<GrabbableObject> grabbableObjects) {
		return grabbableObjects.Sum((grabbable) => grabbable.scrapValue);
	}
}
