/*
 * Holds the font size and UI scale, loaded from PlayerPrefs in Awake with defaults 18 and 40 and
 * saved back whenever they change. SetUISize pushes the new size to each registered IUIHelper, and
 * Init reapplies the stored size. Awake recreates the helper list, so helpers must register after
 * it runs.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ZALDELIA
{
    public class UIManager : MonoBehaviour
    {
        #region variables

        public static UIManager I
        {
            get
            {
                return _instance;
            }
        }

        static UIManager _instance = null;

        //all variables are exposed to the inspector so many objects can reference them, without the overhead of having multiple UIManagers in the game
        public List<IUIHelper> uiHelpers;
        public int fontSize;
        public int uiSize;

        #endregion

        private void Awake()
        {
            //singleton
            if( _instance == null )
            {
                // Only the first manager becomes I; later ones still load the settings.
                _instance = this;
            }
            uiHelpers = new List<IUIHelper>();
            fontSize = PlayerPrefs.GetInt("ZALDELIA_FontSize", 18);
            uiSize = PlayerPrefs.GetInt("ZALDELIA_UISize", 40);
        }

        public void Init()
        {
            SetUISize(uiSize);
        }


        public void SetFontSize( int size )
        {
            // Unlike SetUISize, this only stores the value and notifies no helper.
            fontSize = size;
            PlayerPrefs.SetInt("ZALDELIA_FontSize", size);
            PlayerPrefs.Save();
        }

        public void SetUISize( int size )
        {
            uiSize = size;
            PlayerPrefs.SetInt("ZALDELIA_UISize", size);
            PlayerPrefs.Save();

            foreach (IUIHelper uihelper in uiHelpers)
            {
                uihelper.SetSize(size);
            }
        }
    }
}
