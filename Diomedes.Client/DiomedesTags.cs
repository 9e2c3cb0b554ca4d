using Dawn;

namespace Diomedes.Client;

/// <summary>
/// Each key joins DiomedesKeys.NAMESPACE with its name. They are built once, when the class is
/// first used.
/// </summary>
public static class DiomedesTags
{
	// Moon pools of the generators, by how far into a match a quota is.
	public static readonly NamespacedKey Earlygame = NamespacedKey.From(DiomedesKeys.NAMESPACE, "earlygame");
	public static readonly NamespacedKey Midgame = NamespacedKey.From(DiomedesKeys.NAMESPACE, "midgame");
	public static readonly NamespacedKey Lategame = NamespacedKey.From(DiomedesKeys.NAMESPACE, "lategame");

	// Moons the generators never pick.
	public static readonly NamespacedKey MoonGenExclude = NamespacedKey.From(DiomedesKeys.NAMESPACE, "moon_gen_exclude");

	// Scrap the scrap clear may keep (weapons).
	public static readonly NamespacedKey ScrapRemoveExcludeable = NamespacedKey.From(DiomedesKeys.NAMESPACE, "scrap_remove_excludeable");
}
