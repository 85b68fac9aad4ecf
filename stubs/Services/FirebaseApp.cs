// Stand-in for the Firebase app SDK: always available; holds the database URL setting.
using System.Threading.Tasks;

namespace Firebase
{
    public enum DependencyStatus
    {
        Available
    }

    public class AppOptions
    {
        // A file path, a file:// URL, or an https URL (kept in persistentDataPath/<host>.json).
        public string DatabaseUrl { get; set; }
    }

    public class FirebaseApp
    {
        static FirebaseApp defaultInstance;

        // Stand-in setting: unscaled seconds before a database or sign-in task completes (above
        // FirebaseHelper.timeOut the caller's time-out path runs).
        public static float ResponseDelay { get; set; }

        public static FirebaseApp DefaultInstance
        {
            get { return defaultInstance ?? (defaultInstance = new FirebaseApp()); }
        }

        public AppOptions Options { get; } = new AppOptions();

        public static DependencyStatus CheckDependencies()
        {
            return DependencyStatus.Available;
        }

        public static Task<DependencyStatus> FixDependenciesAsync()
        {
            return Task.FromResult(DependencyStatus.Available);
        }
    }
}

namespace Firebase.Unity.Editor
{
    public static class FirebaseEditorExtensions
    {
        public static void SetEditorDatabaseUrl(this FirebaseApp app, string url)
        {
            app.Options.DatabaseUrl = url;
        }
    }
}
