// Stand-in for Unity's engine (UnityEngine): Time, Screen, Application, Debug, LayerMask, CanvasGroup,
// Camera, Material, the inspector attributes, and the Analytics service (it only records the user id).
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    public static class Time
    {
        /// <summary>Game time in seconds at the start of this frame.</summary>
        public static float time { get { return (float)Engine.time; } }
        public static float deltaTime { get { return Engine.deltaTime; } }
    }

    public static class SleepTimeout
    {
        public const int SystemSetting = -2;
    }

    public enum ScreenOrientation
    {
        Portrait = 1,
        PortraitUpsideDown = 2,
        LandscapeLeft = 3,
        LandscapeRight = 4,
        AutoRotation = 5
    }

    public static class Screen
    {
        internal static int _width = 1080;
        internal static int _height = 1920;
        internal static float _dpi = 420f;

        public static int width { get { return _width; } }
        public static int height { get { return _height; } }
        public static float dpi { get { return _dpi; } }

        public static ScreenOrientation orientation { get; set; } = ScreenOrientation.Portrait;
        public static bool autorotateToPortrait { get; set; } = true;
        public static bool autorotateToPortraitUpsideDown { get; set; } = true;
        public static bool autorotateToLandscapeLeft { get; set; } = true;
        public static bool autorotateToLandscapeRight { get; set; } = true;
        public static int sleepTimeout { get; set; } = SleepTimeout.SystemSetting;

        /// <summary>
        /// The fullscreen argument is ignored and dpi is left unchanged. Unity also applies the
        /// requested full-screen mode.
        /// </summary>
        public static void SetResolution(int width, int height, bool fullscreen)
        {
            _width = width;
            _height = height;
        }

        internal static void Reset()
        {
            orientation = ScreenOrientation.Portrait;
            autorotateToPortrait = autorotateToPortraitUpsideDown = autorotateToLandscapeLeft = autorotateToLandscapeRight = true;
            sleepTimeout = SleepTimeout.SystemSetting;
        }
    }

    public enum RuntimePlatform
    {
        OSXEditor = 0,
        OSXPlayer = 1,
        WindowsPlayer = 2,
        WindowsEditor = 7,
        IPhonePlayer = 8,
        Android = 11,
        LinuxPlayer = 13,
        LinuxEditor = 16
    }

    public static class Application
    {
        public static string persistentDataPath
        {
            get
            {
                Directory.CreateDirectory(EngineHost.PersistentDataPath);
                return EngineHost.PersistentDataPath;
            }
        }

        public static RuntimePlatform platform { get { return EngineHost.Platform; } }

        /// <summary>
        /// Always false, even when EngineHost.Platform is set to an editor platform such as
        /// OSXEditor. Unity returns true when running inside the Editor.
        /// </summary>
        public static bool isEditor { get { return false; } }

        public static int targetFrameRate { get; set; } = -1;

        /// <summary>The phone's browser or mail app is not rebuilt: the URL is printed and recorded.</summary>
        public static void OpenURL(string url)
        {
            Console.WriteLine("OpenURL: " + url);
            EngineHost.OpenedUrls.Add(url);
        }
    }

    public static class Debug
    {
        static void Write(string kind, object message)
        {
            Console.Error.WriteLine("[" + kind + "] " + message);
        }

        public static void Log(object message)
        {
            // Unity always logs these messages, but here they are dropped unless
            // EngineHost.Verbose is set.
            if (EngineHost.Verbose) Write("Log", message);
        }

        public static void LogFormat(string format, params object[] args)
        {
            if (EngineHost.Verbose) Write("Log", string.Format(format, args));
        }

        public static void LogWarning(object message)
        {
            Write("Warning", message);
        }

        public static void LogWarningFormat(string format, params object[] args)
        {
            Write("Warning", string.Format(format, args));
        }

        public static void LogError(object message)
        {
            Write("Error", message);
        }

        public static void LogErrorFormat(string format, params object[] args)
        {
            Write("Error", string.Format(format, args));
        }

        public static void LogException(Exception exception)
        {
            Write("Exception", exception);
        }
    }

    public struct LayerMask
    {
        /// <summary>No named layers are defined here, so every name gives -1.</summary>
        public static int NameToLayer(string layerName)
        {
            // Unity's built-in names map to layers, such as "Default" to 0 and "UI" to 5, but they
            // give -1 here too.
            return -1;
        }
    }

    public sealed class CanvasGroup : Behaviour
    {
        public float alpha = 1f;
        public bool interactable = true;
        public bool blocksRaycasts = true;
    }

    public class Camera : Behaviour
    {
    }

    public class Material : Object
    {
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class RequireComponent : Attribute
    {
        public Type m_Type0;

        public RequireComponent(Type requiredComponent)
        {
            m_Type0 = requiredComponent;
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class HideInInspector : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public class HeaderAttribute : Attribute
    {
        public readonly string header;

        public HeaderAttribute(string header)
        {
            this.header = header;
        }
    }
}

namespace UnityEngine.Analytics
{
    public static class Analytics
    {
        internal static string userId;

        /// <summary>The analytics service is not contacted: the id is only recorded.</summary>
        public static void SetUserId(string id)
        {
            userId = id;
        }
    }
}

namespace UnityEngine.Android
{
    /// <summary>Android runtime permissions; referenced only by `using` in the code.</summary>
    public struct Permission
    {
    }
}
