/*
 * Bit flags for company options that combine in one byte.
 */
namespace Diomedes.Shared.GameMode.GameSettings;

[Flags]
public enum CompanyFlags : byte
{
    CanAttack = 1 << 0,
    AlwaysMaxBuyRate = 1 << 1
}
