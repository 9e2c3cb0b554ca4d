/*
 * Completes on a landing that matches the optional MoonKey and WeatherKey, where a null key
 * accepts any moon or any weather.
 */
using Dawn;
using Dawn.Utils;
using Diomedes.Client.Util;

namespace Diomedes.Client.GameMode.Bingo.Challenges;

public class BC_LandOnMoon : BingoChallenge
{
    public NamespacedKey<DawnMoonInfo> MoonKey = null;
    public NamespacedKey<DawnWeatherEffectInfo> WeatherKey = null;

    public BC_LandOnMoon()
    {
        BingoPatches.OnLand += OnLand;
    }

    void OnLand(DawnMoonInfo moon)
    {
        if (MoonKey != null && MoonKey != moon.TypedKey)
            return;
        // When WeatherKey is set and the moon reports no current weather, the ?. gives null and
        // the landing is rejected.
        if (WeatherKey != null && WeatherKey != moon.GetCurrentWeather()?.TypedKey)
            return;

        Complete();
    }

	protected internal override void Cleanup()
    {
        base.Cleanup();
        BingoPatches.OnLand -= OnLand;
    }

    public override BingoUIState CreateUI()
    {
        System.Text.StringBuilder sb = new("Land ");

        // For example, with WeatherKey set and MoonKey null the text is "Land <weather> on any
        // moon", where each name is the key's Key text passed through ToCapitalized.
        if (WeatherKey != null) {
            sb.Append(WeatherKey.Key.ToCapitalized());
        }
        sb.Append(" on ");
        if (MoonKey == null) {
            sb.Append("any moon");
        } else {
            sb.Append(MoonKey.Key.ToCapitalized());
        }

        return new BingoUIState()
        {
            Name = sb.ToString()
        };
    }
}
