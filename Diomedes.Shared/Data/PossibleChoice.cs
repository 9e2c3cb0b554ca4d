/*
 * Pairs a value with an integer weight, exposing both read-only through IWeighted.
 */
namespace Diomedes.Shared.Data;

public class PossibleChoice<T>(T value, int weight) : IWeighted
{
    private int _weight = weight;
    public int Weight => _weight;

    private T _value = value;
    public T Value => _value;
}
