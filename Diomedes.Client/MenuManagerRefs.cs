/*
 * Lazily finds and caches the scene's MenuManager, searching again whenever the cached reference
 * is null or destroyed.
 */
using System;

namespace Diomedes.Shared.Internal.References;

public static class MenuManagerRefs
{
	private static global::MenuManager? _instance;

	public static global::MenuManager? Instance
	{
		get {
			if (_instance == null) {
				_instance = UnityEngine.Object.FindFirstObjectByType<global::MenuManager>();
			}
			return _instance;
		}
	}
}
