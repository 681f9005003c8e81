/*
 * Keeps the loader's log source given to Init and forwards messages to it at info, warning and
 * error level. Until Init runs, or when it was given null, every call does nothing.
 */
using BepInEx.Logging;

namespace NarutoSageMod
{
    /// <summary>The mod's log, written through the loader's log source.</summary>
    internal static class Log
    {
        static ManualLogSource logSource;

        internal static void Init(ManualLogSource source) => logSource = source;

        internal static void Info(string message) => logSource?.LogInfo(message);
        internal static void Warning(string message) => logSource?.LogWarning(message);
        internal static void Error(string message) => logSource?.LogError(message);
        internal static void ErrorAssetBundle(string assetName, string bundleName) =>
            Error($"failed to load asset {assetName} from bundle {bundleName}");
    }
}
