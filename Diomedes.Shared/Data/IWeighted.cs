/*
 * Exposes an integer weight for an item.
 */
namespace Diomedes.Shared.Data;

public interface IWeighted
{
    int Weight { get; }
}
