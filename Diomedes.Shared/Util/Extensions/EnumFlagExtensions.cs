/*
 * Generic flag helpers for any enum, both working on the values converted to ulong. SetFlag ORs a
 * flag in or masks it out, so 0b101 with 0b100 switched off gives 0b001. HasFlagFast checks that
 * every bit of flag is set, so a zero flag always returns true.
 */
namespace Diomedes.Shared.Util.Extensions;

public static class EnumFlagExtensions
{
    public static TEnum SetFlag<TEnum>(this TEnum flags, TEnum flag, bool enabled) where TEnum : struct, Enum
    {
        var left = Convert.ToUInt64(flags);
        var right = Convert.ToUInt64(flag);

        var result = enabled ? left | right : left & ~right;

        return (TEnum)Enum.ToObject(typeof(TEnum), result);
    }
    public static bool HasFlagFast<TEnum>(this TEnum flags, TEnum flag) where TEnum : struct, Enum
    {
        var left = Convert.ToUInt64(flags);
        var right = Convert.ToUInt64(flag);

        return (left & right) == right;
    }
}
