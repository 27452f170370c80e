using UnityEngine;

namespace ObvoLin;

/// <summary>
/// Settings known only once the game runs. Dev mode unlocks debug options such as forced pad
/// prompt styles, and is on only in a development build.
/// </summary>
public static class RuntimeSettings
{
    public static bool isDevMode => Debug.isDebugBuild;
}
