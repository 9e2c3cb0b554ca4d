/*
 * Declares the bingo board prefab as an asset to be loaded from the bundle named in the
 * constructor.
 */
using Diomedes.Client.Util;
using UnityEngine;

namespace Diomedes.Client.GameMode.Bingo;

internal class DiomedesBingoAssets : AssetBundleLoader<DiomedesBingoAssets>
{
    public DiomedesBingoAssets(string name) : base(name) {}

	[LoadFromBundle("BingoBoard.prefab")]
	public GameObject BingoBoardUI { get; private set; }
}
