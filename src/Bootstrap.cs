/*
 * Picks which main scene to load at startup from a saved display preference, the editor window
 * shape, or the device's physical screen size, limited by the three flags that say which scenes
 * exist. Awake chooses between LoadLandscape and LoadPortrait. LoadPortrait then chooses between
 * the large and normal portrait scenes. Both hand a scene name to CRLoadScene, which locks the
 * screen to the chosen axis, loads the scene additively and then unloads the bootstrap scene.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

namespace ZALDELIA
{

    public class Bootstrap : MonoBehaviour
    {

        /// <summary>
        /// A false flag keeps its scene from being picked on most paths, but the editor branch of
        /// Awake loads landscape without checking hasLandscape.
        /// </summary>
        public bool hasLandscape = false;
        public bool hasPortrait = false;
        public bool hasLargePortrait = false;

        public void Awake()
        {
            Screen.sleepTimeout = SleepTimeout.SystemSetting;
            // A missing key yields 0, which is cast to DisplayType. A saved Landscape is ignored
            // when hasLandscape is false and falls through to the editor or screen-size checks.
            DisplayType dispType = (DisplayType)PlayerPrefs.GetInt("ZALDELIA_DisplayType", 0);
            if(dispType == DisplayType.Landscape && hasLandscape)
            {
                LoadLandscape();
            }
            else if(dispType == DisplayType.Portrait)
            {
                LoadPortrait();
            }
            else if(Application.isEditor)
            {
                if(Screen.width > Screen.height)
                {
                    LoadLandscape();
                }
                else
                {
                    LoadPortrait();
                }
            }
            else
            {
                Vector2 vec = new Vector2(Screen.width, Screen.height);

                // The diagonal in inches is the pixel diagonal divided by dots per inch. For
                // example, 1080x1920 at 440 dpi gives about 2203 / 440 = 5.0, so portrait, while
                // 1536x2048 at 264 dpi gives 2560 / 264 = 9.7, so landscape when it is enabled. If
                // Screen.dpi reports 0, the float division gives infinity and the landscape test
                // passes.
                float screenDiagonal = vec.magnitude / Screen.dpi;
                Debug.LogFormat("screenDiagonal: {0}        screenVec.magnitude: {1}        Screen.dpi: {2}", screenDiagonal, vec.magnitude, Screen.dpi);
                if(screenDiagonal >= 6.5f && hasLandscape)
                {
                    LoadLandscape();
                }
                else
                {
                    LoadPortrait();
                }
            } 
        }
        
        void LoadLandscape()
        {
            StartCoroutine(CRLoadScene("main_landscape"));
        }
        
        void LoadPortrait()
        {
            Vector2 vec = new Vector2(Screen.width, Screen.height);

            float screenDiagonal = vec.magnitude / Screen.dpi;

            // Desktop players qualify for the large portrait scene whenever it is enabled;
            // elsewhere the diagonal must exceed 6.0 inches. With neither portrait scene enabled,
            // nothing loads and only an error is logged.
            if(hasLargePortrait && (Application.platform == RuntimePlatform.OSXPlayer || Application.platform == RuntimePlatform.WindowsPlayer || screenDiagonal > 6.0f))
            {
                StartCoroutine(CRLoadScene("main_portrait_large"));
            }
            else if(hasPortrait)
            {
                StartCoroutine(CRLoadScene("main_portrait"));
            }
            else 
            {
                Debug.LogError("No valid main scene found to load. Check Bootstrap settings.");
            }
        }

        IEnumerator CRLoadScene(string sceneName)
        {
            // Waits one frame so the scene work starts after Awake has returned.
            yield return null;
            // Screen stuff
            if(sceneName == "main_landscape")
            {
                // Locks the screen to the landscape side the device is held in, defaulting to
                // LandscapeLeft. After one frame it allows autorotation only between the two
                // landscape sides.
                ScreenOrientation so = ScreenOrientation.LandscapeLeft;
                if(Input.deviceOrientation == DeviceOrientation.LandscapeRight)
                {
                    so = ScreenOrientation.LandscapeRight;
                }
                Screen.orientation = so;
                yield return null;
                Screen.autorotateToPortrait = false;
                Screen.autorotateToPortraitUpsideDown = false;
                Screen.autorotateToLandscapeLeft = true;
                Screen.autorotateToLandscapeRight = true;
                Screen.orientation = ScreenOrientation.AutoRotation;
            }
            else 
            {
                // Both portrait scene names take this branch: it locks to the current portrait
                // side, waits a frame, then autorotates only within portrait.
                ScreenOrientation so = ScreenOrientation.Portrait;
                if(Input.deviceOrientation == DeviceOrientation.PortraitUpsideDown)
                {
                    so = ScreenOrientation.PortraitUpsideDown;
                }
                Screen.orientation = so;
                yield return null;
                Screen.autorotateToPortrait = true;
                Screen.autorotateToPortraitUpsideDown = true;
                Screen.autorotateToLandscapeLeft = false;
                Screen.autorotateToLandscapeRight = false;
                Screen.orientation = ScreenOrientation.AutoRotation;  
            }
            
            // isDone is polled once per frame, so the unload below runs only after loading
            // completes.
            AsyncOperation ao = SceneManager.LoadSceneAsync(sceneName, LoadSceneMode.Additive);
            while (!ao.isDone)
            {
                yield return null;
            }

            // Assumes the bootstrap scene is named "start"; the main scene is loaded beside it, so
            // this component lives to unload it once the main scene is fully loaded.
            SceneManager.UnloadScene("start");
        }
    }
}
