using System.Collections;
using UnityEngine;

namespace ZALDELIA
{
    /// <summary>
    /// Base of the app's manager on the main scene: holds the layout this scene was built for and
    /// starts the view stack, the pools and the UI sizes before the app's own start runs.
    /// </summary>
    public class BaseAppManager : MonoBehaviour
    {
        public static BaseAppManager I { get; private set; }

        public string canvasRootPath = "/Main Canvas";
        public DisplayType displayType;
        public bool startupComplete;

        public void Awake()
        {
            I = this;
        }

        public virtual IEnumerator Start()
        {
            ViewStackManager.I.Initialize();
            PoolManager.I.Init();
            UIManager.I.Init();
            startupComplete = true;
            yield break;
        }
    }
}
