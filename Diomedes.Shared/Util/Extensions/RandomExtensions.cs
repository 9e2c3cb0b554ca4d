/*
 * NextItem picks a uniformly random element and throws on an empty list. NextWeighted rolls from 1
 * to the weight total, then walks the list subtracting weights until the roll reaches zero or
 * below. With weights 1 and 3, a roll of 1 picks the first item and rolls 2–4 pick the second.
 */
using Diomedes.Shared.Data;

namespace Diomedes.Shared.Util.Extensions;

public static class RandomExtensions
{
    public static T NextItem<T>(this Random random, List<T> list) => list[random.Next(0, list.Count)];

    public static T NextWeighted<T>(this Random random, List<T> list) where T : IWeighted
    {
        var total = list.Sum(it => it.Weight);

        var roll = random.Next(1, total + 1);

        var item = default(T)!;
        foreach (var weighted in list)
        {
            item = weighted;
            roll -= weighted.Weight;
            if (roll <= 0)
            {
                break;
            }
        }

        return item;
    }
}
