// Replacement for DawnLib (not served here), written from Diomedes' calls: DawnLib's network object of a game session (created
// with the ship's StartOfRound), broadcasting HUD tips, and the data containers of a save (<save folder>/DawnLib/Saves/).
using Dawn.Utils;
using Unity.Netcode;

namespace Dawn;

public class DawnNetworker : NetworkSingleton<DawnNetworker>
{
    [ClientRpc]
    public void BroadcastDisplayTipClientRpc(HUDDisplayTip tip)
    {
        if (HUDManager.Instance != null) HUDManager.Instance.DisplayTip(tip);
    }

    public static PersistentDataContainer CreateContractContainer(string saveName) => new(SavePath(saveName, "contract"));
    public static PersistentDataContainer CreateSaveContainer(string saveName) => new(SavePath(saveName, "save"));

    private static string SavePath(string saveName, string kind) => Path.Combine(DawnLib.SaveFolder, "DawnLib", "Saves", $"{saveName}.{kind}.json");
}
