using Athena;


namespace Diomedes.Shared.Data;

[Athena.PacketSerializable]
public partial class QuotaResults
{
    public int ScrapSold { get; init; }
    public bool Passed { get; init; }
}
