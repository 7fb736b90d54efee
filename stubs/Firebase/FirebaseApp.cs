// Stand-in for the Firebase SDK core (Firebase, Firebase.Unity.Editor) and Firebase Authentication (Firebase.Auth):
// the members the app calls. Nothing is contacted; the database itself is stubs/Firebase/FirebaseDatabase.cs.
namespace Firebase
{
    public enum LogLevel
    {
        Verbose,
        Debug,
        Info,
        Warning,
        Error,
        Assert
    }

    public sealed class FirebaseApp
    {
        private static readonly FirebaseApp _default = new FirebaseApp();

        public static FirebaseApp DefaultInstance { get { return _default; } }

        public static LogLevel LogLevel { get; set; } = LogLevel.Info;

        // Set by SetEditorDatabaseUrl; kept only, the stand-in database is in-process.
        internal string DatabaseUrl;

        private FirebaseApp()
        {
        }
    }
}

namespace Firebase.Unity.Editor
{
    public static class FirebaseEditorExtensions
    {
        public static void SetEditorDatabaseUrl(this FirebaseApp app, string databaseUrl)
        {
            app.DatabaseUrl = databaseUrl;
        }
    }
}

namespace Firebase.Auth
{
    public sealed class FirebaseAuth
    {
        private static readonly FirebaseAuth _default = new FirebaseAuth();

        public static FirebaseAuth DefaultInstance { get { return _default; } }

        private FirebaseAuth()
        {
        }

        // The app signs in through the REST sign-in service, never through this SDK, so there is no
        // SDK session to end here.
        public void SignOut()
        {
        }
    }
}
