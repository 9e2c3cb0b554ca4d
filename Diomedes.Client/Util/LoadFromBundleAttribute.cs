/*
 * Names the bundle asset that AssetBundleLoader loads into the marked property.
 */
using System;

namespace Diomedes.Client.Util;

[AttributeUsage(AttributeTargets.Property)]
public class LoadFromBundleAttribute(string assetName) : Attribute
{
    public string AssetName { get; } = assetName;
}
