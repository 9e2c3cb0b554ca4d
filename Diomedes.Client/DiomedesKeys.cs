/*
 * Declares the keys the client uses to reach its save database, its bingo challenge groups and its
 * default knockout and race generators. All keys sit in the diomedes namespace. Most are typed by
 * the kind of entry they name, so a challenge-group key and a generator key are different types.
 */
using Dawn;
using Diomedes.Client.API;
using Diomedes.Client.GameMode.Bingo;

namespace Diomedes.Client;

public static class DiomedesKeys {
	/// <summary>
	/// The challenge-group keys and the save-database key repeat this text as a literal rather than
	/// referring to the constant, so changing it here leaves them in the old namespace.
	/// </summary>
	public const string NAMESPACE = "diomedes";

	/// <summary>
	/// Untyped, unlike the other keys, so it isn't tied to any registry entry type.
	/// </summary>
	public static NamespacedKey SaveDatabase = NamespacedKey.From("diomedes", "save_database");

	// Bingo Challenges
	public static NamespacedKey<ChallengeGroup> VisitMoonGroup = NamespacedKey<ChallengeGroup>.From("diomedes", "visit_moons");
	public static NamespacedKey<ChallengeGroup> LandEclipsedGroup = NamespacedKey<ChallengeGroup>.From("diomedes", "land_eclipsed");
	public static NamespacedKey<ChallengeGroup> PlayerDeathsGroup = NamespacedKey<ChallengeGroup>.From("diomedes", "player_deaths");
	public static NamespacedKey<ChallengeGroup> SpecificEnemyKillsGroup = NamespacedKey<ChallengeGroup>.From("diomedes", "specific_enemy_kills");
	public static NamespacedKey<ChallengeGroup> SpecificScrapCollectedGroup = NamespacedKey<ChallengeGroup>.From("diomedes", "specific_scrap_collected");
	/// <summary>
	/// The identifier part of a key need not match its field name, as this one shows; lookups go by
	/// the identifier.
	/// </summary>
	public static NamespacedKey<ChallengeGroup> TotalDayScrapGroup = NamespacedKey<ChallengeGroup>.From("diomedes", "scrap_collected_in_a_day");
	public static NamespacedKey<ChallengeGroup> TimesFulfilledQuotaGroup = NamespacedKey<ChallengeGroup>.From("diomedes", "times_fulfilled_quota");
	public static NamespacedKey<ChallengeGroup> ApparatusGroup = NamespacedKey<ChallengeGroup>.From("diomedes", "apparatus");
	public static NamespacedKey<ChallengeGroup> ShipTeleporterGroup = NamespacedKey<ChallengeGroup>.From("diomedes", "ship_teleporter");
	public static NamespacedKey<ChallengeGroup> CombatGroup = NamespacedKey<ChallengeGroup>.From("diomedes", "combat");
	public static NamespacedKey<ChallengeGroup> MoonTechGroup = NamespacedKey<ChallengeGroup>.From("diomedes", "moon_tech");

	// Knockout Generators
	public static NamespacedKey<IClientKnockoutGenerator> DefaultKOClientGenerator = NamespacedKey<IClientKnockoutGenerator>.From(NAMESPACE, "default");

	// Race Generators
	public static NamespacedKey<IClientRaceGenerator> DefaultRaceClientGenerator = NamespacedKey<IClientRaceGenerator>.From(NAMESPACE, "default");
}
