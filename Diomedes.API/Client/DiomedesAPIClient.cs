namespace Diomedes.API.Client;

/// <summary>A client of the Diomedes stats API.</summary>
public interface IDiomedesAPIClient;

/// <summary>
/// Neither type declares members; the class only implements the interface.
/// </summary>
public class DiomedesAPIClient : IDiomedesAPIClient;
