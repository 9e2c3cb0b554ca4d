/*
 * Base for classes that fill their properties from a Unity asset bundle. The constructor loads the
 * bundle from the mod folder, then loads the named asset for each property of T marked
 * LoadFromBundle, using the property's type, and assigns it. If the bundle fails to load, the
 * error is logged and no property is set. A missing asset is logged and its property is set to
 * null.
 */
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;

namespace Diomedes.Client.Util;

public abstract class AssetBundleLoader<T> where T : AssetBundleLoader<T>
{
    protected AssetBundleLoader(string filePath)
    {
        var bundle = AssetBundle.LoadFromFile(Path.Combine(DiomedesPlugin.ModInstallFolder, filePath));
        if (bundle == null)
        {
            DiomedesPlugin.Logger.Error("Failed to load the asset bundle {Bundle}", filePath);
            return;
        }
        // Finds the generic LoadAsset by reflection, so it can be called with each property's
        // runtime type.
        var loadAsset = typeof(AssetBundle).GetMethods().First(it => it.Name == nameof(AssetBundle.LoadAsset) && it.IsGenericMethodDefinition);
        foreach (var property in typeof(T).GetProperties())
        {
            var attribute = property.GetCustomAttribute<LoadFromBundleAttribute>();
            if (attribute == null) continue;
            var asset = loadAsset.MakeGenericMethod(property.PropertyType).Invoke(bundle, [attribute.AssetName]);
            if (asset == null)
                DiomedesPlugin.Logger.Error("{AssetName} is missing from the asset bundle {Bundle}", attribute.AssetName, filePath);
            property.SetValue(this, asset);
        }
    }
}
