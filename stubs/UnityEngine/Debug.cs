// Stand-in for the Unity engine: Debug (lines printed with the simulated time and kept in Host.Log) and Application. Not Unity's code; written from the game's calls.
namespace UnityEngine
{
    public static class Debug
    {
        public static void Log(object message) => Host.WriteLine(Text(message));

        public static void Log(object message, Object context) => Host.WriteLine(Text(message));

        public static void LogWarning(object message) => Host.WriteLine(Text(message));

        public static void LogWarning(object message, Object context) => Host.WriteLine(Text(message));

        public static void LogError(object message) => Host.WriteLine(Text(message));

        public static void LogError(object message, Object context) => Host.WriteLine(Text(message));

        static string Text(object message) => message == null ? "Null" : message.ToString();
    }

    public static class Application
    {
        public static bool isPlaying => true;

        // Ends the run: the host's start stops when Host.QuitRequested is set.
        public static void Quit() => Host.QuitRequested = true;
    }
}
