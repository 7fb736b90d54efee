using System;
using System.IO;
using SolviviaHost;

/// <summary>Runs the host's session on fresh temp folders; tests drive it with the host's own commands.</summary>
public class Host : IDisposable
{
    public readonly string Dir;
    public HostSession Session;

    public Host(string dir = null, string data = "data", bool settle = true)
    {
        Dir = dir ?? Path.Combine(Path.GetTempPath(), "solvivia-test-" + Guid.NewGuid().ToString("N"));
        Session = new HostSession(Path.Combine(Dir, data), Path.Combine(Dir, "db.json"), settle: settle);
    }

    /// <summary>Runs the commands in order and returns the screen after them.</summary>
    public string Do(params string[] commands)
    {
        foreach (string c in commands) Session.Run(c);
        return Session.Screen();
    }

    /// <summary>Creates an account from the start screen.</summary>
    public string SignUp(string email, string password = "password1")
    {
        return Do("tap Start View/Create account button",
            "type Create Account View/Panel image/Email inputField " + email,
            "type Create Account View/Panel image/Password inputField " + password,
            "type Create Account View/Panel image/Password confirm inputField " + password,
            "tap Create Account View/Panel image/Row null/Ok button");
    }

    /// <summary>Quits this run and starts the app again on the same folders.</summary>
    public Host Restart(string data = "data")
    {
        Session.Dispose();
        return new Host(Dir, data);
    }

    public void Dispose()
    {
        Session.Dispose();
    }
}
