/*
 * Holds the two UI prefabs read from the asset bundle at the given path, each bound to a property
 * by its file name inside the bundle.
 */
using Diomedes.Client.Util;
using UnityEngine;

namespace Diomedes.Client;

public class DiomedesAssets(string filePath) : AssetBundleLoader<DiomedesAssets>(filePath)
{
    [LoadFromBundle("DiomedesMenu.prefab")]
    public GameObject MenuManagerPrefab { get; private set; } = null!;
    [LoadFromBundle("InGameDiomedesMatchInfoUI.prefab")]
    public GameObject InGameDiomedesMatchInfoUI { get; private set; } = null!;
}
