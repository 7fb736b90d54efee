using UnityEngine;

namespace ZALDELIA {
    /// <summary>
    /// Lowers Application.targetFrameRate while no input arrives and restores it on input; any
    /// caller can change the rate through the static SetFramerate.
    /// </summary>
    public class FrameRateManager : MonoBehaviour {

        #region instance

        static FrameRateManager _instance = null;

        public static FrameRateManager I {
            get {
                return _instance;
            }
        }

        private static GameObject instObj;

        #endregion

        // Frame rates are at: 60, 15 and 4
        public const int fpsHigh = 60;
        public const int fps1 = 15;
        public const int fps2 = 4;

        // After how many seconds of no input do we go to fps1 and then fps2
        public const float threshold1 = 5f;
        public const float threshold2 = 30f;


        #region private variables

        private int _highFpsRequired = 0;
        private float _lastInputTime = 0;
        private Vector3 _mouseDelta = Vector3.zero;
        private Vector3 _mousePos = Vector3.zero;

        #endregion

        #region public stuff

        /// <summary>
        /// Counter of callers that need full speed; a negative assignment is stored as 0, so an
        /// extra decrement cannot push it below zero.
        /// </summary>
        public int HighFpsRequired {
            get {
                return _highFpsRequired;
            }
            set {
                if (value < 0) _highFpsRequired = 0;
                else _highFpsRequired = value;
            }
        }

        public bool OverrideMaxFPS { get; set; }
        #endregion

        /// <summary>
        /// A duplicate is destroyed and leaves _instance and instObj as they were.
        /// </summary>
        private void Awake() {
            //singleton
            if (FindObjectsOfType(GetType()).Length > 1) {
                Debug.LogError("Multiple instances of " + GetType() + " found. Deleting this one.");
                Destroy(gameObject);
                return;
            }

            _instance = this;
            instObj = _instance.gameObject;
        }

        static bool quit = false;

        void OnApplicationQuit() {
            quit = true;
        }

        private void OnApplicationFocus(bool state) {
            // Regaining focus counts as input, so the rate is not lowered at once after the app
            // resumes.
            if (state) _lastInputTime = Time.time;
        }

        public void OnDisable() {
            if (instObj != null && _instance == this)
                instObj.SetActive(false);
        }

        public void OnEnable() {
            if (instObj != null && _instance == this)
                instObj.SetActive(true);
        }

        void Update() {

            //logic for OverrideMaxFps - the model will reset the fps - but until then we should keep the _lastInputTime as recent
            //so that the fps wont lower
            if (OverrideMaxFPS) _lastInputTime = Time.time;

            //detect any input
            //mouse or keyboard or touch
            if (Input.touches.Length > 0) _lastInputTime = Time.time;
            // The mouse counts as input only when its position changed since the last frame, not
            // just because a pointer exists.
            _mouseDelta = Input.mousePosition - _mousePos;
            _mousePos = Input.mousePosition;
            if (_mouseDelta != Vector3.zero) _lastInputTime = Time.time;
            if (Input.anyKey) _lastInputTime = Time.time;

            //set framerate to fpsHigh
            if (HighFpsRequired > 0 || OverrideMaxFPS) {
                if (Application.targetFrameRate < fpsHigh) {
                    SetFramerate(fpsHigh);
                }
            }
            //set framerate to fps1 = 15 FPS
            else if (Time.time - _lastInputTime >= threshold1 && Application.targetFrameRate > fps1) {
                SetFramerate(fps1);
            }
            //set framerate to fps2 = 4 FPS 
            else if (Time.time - _lastInputTime >= threshold2 && Application.targetFrameRate > fps2) {
                SetFramerate(fps2);
            }

            //set framerate back to max when there is some input
            else if ((Time.time - _lastInputTime < threshold1 && Application.targetFrameRate < PlayerPrefs.GetInt("WarRoomNext_MaxFPS", 30)) ||
                (_highFpsRequired == 0 && Application.targetFrameRate > PlayerPrefs.GetInt("WarRoomNext_MaxFPS", 30))) {
                SetFramerate(PlayerPrefs.GetInt("WarRoomNext_MaxFPS", 30));
            }
        }

        /// <summary>
        /// Creates a manager under the root "Managers" object if none exists yet, except during
        /// quit; GameObject.Find returns null when that root is absent, so the .transform access
        /// fails.
        /// </summary>
        public static void SetFramerate(int newFrameRate) {
            //create a new gameobject in the scene for the fpsmanager
            if (!instObj && !quit) {
                instObj = new GameObject("Frame Rate Manager");
                instObj.transform.parent = GameObject.Find("/Managers").transform;
                instObj.AddComponent<FrameRateManager>();
            }

            // The rate is always kept in 1..60, so a 0 or negative request never reaches
            // targetFrameRate.
            newFrameRate = Mathf.Clamp(newFrameRate, 1, fpsHigh);
            Application.targetFrameRate = newFrameRate;
        }
    }
}
