// Replacement for DawnLib (not served here), written from Diomedes' calls: what the terminal asks before a purchase or a route
// (a predicate's TerminalPurchaseResult: success, failure, hidden from the catalogue) and value providers (the price).
namespace Dawn;

public interface ITerminalPurchasePredicate
{
    TerminalPurchaseResult CanPurchase();
}

public class TerminalPurchaseResult
{
    public bool IsHidden { get; private set; }
    public bool IsFailure { get; private set; }

    public static TerminalPurchaseResult Success() => new();
    public static TerminalPurchaseResult Hidden() => new() { IsHidden = true };

    public TerminalPurchaseResult SetFailure(bool failure)
    {
        IsFailure = failure;
        return this;
    }

    public static ITerminalPurchasePredicate AlwaysSuccess { get; } = new Always();

    private sealed class Always : ITerminalPurchasePredicate
    {
        public TerminalPurchaseResult CanPurchase() => Success();
    }
}

public interface IProvider<T>
{
    T Provide();
}

public sealed class SimpleProvider<T>(T value) : IProvider<T>
{
    public T Provide() => value;
}

public interface IContextualProvider<TResult, TInfo, TContext>
{
    TResult Provide(TInfo info, TContext context);
}

// Providers asked in order; the first non-null answer wins.
public class ProviderTable<TResult, TInfo, TContext>
{
    private readonly List<IContextualProvider<TResult, TInfo, TContext>> _providers = new();

    public void Add(IContextualProvider<TResult, TInfo, TContext> provider) => _providers.Add(provider);

    public TResult GetFor(TInfo info, ref TContext context)
    {
        foreach (var provider in _providers)
        {
            var result = provider.Provide(info, context);
            if (result != null) return result;
        }
        return default!;
    }
}

public struct SpawnWeightContext
{
}

public class DawnPurchaseInfo(IProvider<int> cost, ITerminalPurchasePredicate purchasePredicate)
{
    public IProvider<int> Cost { get; set; } = cost;
    public ITerminalPurchasePredicate PurchasePredicate { get; set; } = purchasePredicate;
}
