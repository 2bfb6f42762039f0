/*
 * Stand-in for the Unity engine's storage, platform and service members that the game's scripts
 * call. PlayerPrefs keeps its ints in a plain text file; Resources reads text assets beside the
 * program. The social platform, ads and privacy services are plain stand-ins: there is no network.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine.SocialPlatforms;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        static Dictionary<string, int> ints;

        // playerprefs.txt in the working directory, unless PLAYERPREFS names another file.
        static string FilePath { get { return Environment.GetEnvironmentVariable("PLAYERPREFS") ?? "playerprefs.txt"; } }

        static Dictionary<string, int> Ints
        {
            get
            {
                if (ints == null) {
                    ints = new Dictionary<string, int>();
                    if (File.Exists(FilePath))
                        foreach (string line in File.ReadAllLines(FilePath)) {
                            string[] kv = line.Split('=');
                            ints[kv[0]] = int.Parse(kv[1]);
                        }
                }
                return ints;
            }
        }

        public static int GetInt(string key, int defaultValue = 0)
        {
            return Ints.TryGetValue(key, out int v) ? v : defaultValue;
        }

        public static void SetInt(string key, int value)
        {
            Ints[key] = value;
            File.WriteAllLines(FilePath, Ints.Select(kv => kv.Key + "=" + kv.Value));
        }
    }

    public class TextAsset : Object
    {
        public TextAsset(string text) { this.text = text; }
        public string text { get; }
    }

    public static class Resources
    {
        /// <summary>A TextAsset from Resources/&lt;path&gt;.txt beside the program; null for anything absent.</summary>
        public static T Load<T>(string path) where T : Object
        {
            string file = Path.Combine(AppContext.BaseDirectory, "Resources", path + ".txt");
            if (typeof(T) == typeof(TextAsset) && File.Exists(file)) return new TextAsset(File.ReadAllText(file)) as T;
            return null;
        }
    }

    public static class Application
    {
        public static string identifier = "";
        public static void OpenURL(string url) { Console.WriteLine("OpenURL " + url); }
    }

    public static class Debug
    {
        public static void Log(object message) { Console.WriteLine(message); }
    }

    /// <summary>A sound device is not rebuilt: Play only marks the source playing.</summary>
    public class AudioSource : Behaviour
    {
        public float volume = 1;
        public bool isPlaying { get; private set; }
        public void Play() { isPlaying = true; }
    }

    public static class Social
    {
        public static ISocialPlatform Active { get; set; }
        public static ILocalUser localUser { get { return Active.localUser; } }
        public static void ReportScore(long score, string board, Action<bool> callback) { Active.ReportScore(score, board, callback); }
    }
}

namespace UnityEngine.SocialPlatforms
{
    public interface ILocalUser
    {
        bool authenticated { get; }
        void Authenticate(Action<bool> callback);
    }

    public interface ISocialPlatform
    {
        ILocalUser localUser { get; }
        void ReportScore(long score, string board, Action<bool> callback);
    }
}

namespace UnityEngine.Advertisements
{
    public enum ShowResult { Failed, Skipped, Finished }

    public class ShowOptions
    {
        public Action<ShowResult> resultCallback;
    }

    /// <summary>
    /// The ad service is not rebuilt: once initialized, in either mode, an ad is ready and showing it
    /// answers Finished (no ad is played here); before Initialize none is ready and showing answers Failed.
    /// </summary>
    public static class Advertisement
    {
        static bool initialized;
        public static void Initialize(string gameId, bool testMode) { initialized = true; }
        public static bool IsReady(string placementId) { return initialized; }
        public static void Show(string placementId, ShowOptions options)
        {
            options.resultCallback?.Invoke(initialized ? ShowResult.Finished : ShowResult.Failed);
        }
    }
}

namespace UnityEngine.Analytics
{
    public static class DataPrivacy
    {
        /// <summary>The privacy page's address is the setting PRIVACY_URL.</summary>
        public static void FetchPrivacyUrl(Action<string> onSuccess, Action<string> onFailure = null)
        {
            string url = Environment.GetEnvironmentVariable("PRIVACY_URL");
            if (string.IsNullOrEmpty(url)) onFailure?.Invoke("PRIVACY_URL is not set");
            else onSuccess(url);
        }
    }
}
