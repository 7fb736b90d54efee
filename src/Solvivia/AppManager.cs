using DG.Tweening;
using Firebase.Database;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.Analytics;
using System.IO;

namespace ZALDELIA.Solvivia
{
    public class AppManager : BaseAppManager
    {
        #region Static Fields
        private static AppManager _instance;

        public static UserModel CurrentUser;
        public static GroupRuntimeModel CurrentGroup;
        public static PlayerSaintRuntimeModel CurrentPlayerSaint;
        public static ChapterRuntimeModel CurrentChapter;
        public static CardBaseRuntimeModel CurrentMission;
        public static CardBaseRuntimeModel CurrentCard;

        public static int ViewTypeGeneral;

        public static int ViewTypeMain = 1;
        public static int ViewTypeOverlay = 2;
        public static int ViewTypeCreateAccount = 3;
        public static int ViewTypeLogin = 4;
        public static int ViewTypeJoinGroup = 5;
        public static int ViewTypeEditName = 6;

        public static int ViewTypeAllPlayGroups = 7;
        public static int ViewTypePlayGroup = 8;
        public static int ViewTypePlayerSaint = 9;
        public static int ViewTypeCardExamine = 10;
        public static int ViewTypeQuickReference = 11;
        public static int ViewTypeCardGallery = 12;

        public static string SupportEmailAddress = "support@publisher.example";

        private const string ver = "2";
        #endregion

        public static AppManager I { get { return _instance; } }

        public void Awake()
        {
            base.Awake();

            if (_instance == null)
            {
                _instance = this;
            }

            if (PlayerPrefs.GetInt("ZALDELIA_APOC_VER_2", 0) == 0)
            {
                Debug.LogWarning("FORCE DELETING ALL PREFS AND FILES BECAUSE OF DEV VERSION CHANGE");
                PlayerPrefs.DeleteAll();
                PlayerPrefs.Save();
                foreach (string item in Directory.GetFiles(Application.persistentDataPath))
                {
                    File.Delete(item);
                }
                foreach (string item in Directory.GetDirectories(Application.persistentDataPath))
                {
                    Directory.Delete(item, true);
                }
                PlayerPrefs.SetInt("ZALDELIA_APOC_VER_2", 1);
                PlayerPrefs.Save();
            }


            Application.targetFrameRate = FrameRateManager.fpsHigh;
        }

        public override IEnumerator Start()
        {
            var startupImage = GameObject.Find("/Main Canvas/Startup image").GetComponent<Image>();

            MainPresenter.I.InitializeViews();
            PlayPresenter.I.InitializeViews();
            GeneralPresenter.I.InitializeViews();

            GeneralPresenter.I.backgroundView.Present();
            GeneralPresenter.I.PresentOverlay("CHECKING FOR NEW PACKAGES", false);

            startupImage.transform.SetAsLastSibling();

            yield return StartCoroutine(base.Start());


            startupComplete = false;

            Debug.LogFormat("NOW:  {0}", DateTime.Now.ToString("yyyy-MM-dd"));

            InitializeFirebase();

            startupComplete = true;
            startupImage.DOFade(0, 0.5f);

            yield return new WaitForSeconds(0.5f);
            Destroy(startupImage.gameObject);

            ContentManager.I.LoadData(false);


            yield return new WaitUntil(() => ContentManager.I.DataIsLoaded);


            var validatedUserEmail = PlayerPrefs.GetString("APOC_validatedUserEmail", string.Empty);
            if (validatedUserEmail == string.Empty)
            {
                GeneralPresenter.I.PresentStart();
            }
            else
            {
                var uid = I.GetFirebaseUid(validatedUserEmail);
                var user = new UserModel(uid, validatedUserEmail, null);

                I.SetCurrentUser(user);
                FirebaseDatabase.DefaultInstance.RootReference.Child("users").Child(uid).Child("email").SetValueAsync(validatedUserEmail);
                FirebaseDatabase.DefaultInstance.GetReference("users").Child(uid).Child("groupIds").ChildAdded += ContentManager.I.User_GroupIDs_ChildAdded;
                FirebaseDatabase.DefaultInstance.GetReference("users").Child(uid).Child("groupIds").ChildRemoved += ContentManager.I.User_GroupIDs_ChildRemoved;

                PlayerPrefs.SetString("APOC_userId", uid);
                PlayerPrefs.Save();
                ViewStackManager.I.ViewStack.Clear();

                MainPresenter.I.PresentMain();
            }
            Analytics.SetUserId(PlayerPrefs.GetString("APOC_userId", "DEFAULTUSER"));
        }

        private void OnApplicationFocus(bool focus)
        {
        }

        public void InitializeFirebase()
        {
            Firebase.Unity.Editor.FirebaseEditorExtensions.SetEditorDatabaseUrl(Firebase.FirebaseApp.DefaultInstance, "https://YOUR-PROJECT-ID.firebaseio.com");
            FirebaseDatabase.DefaultInstance.LogLevel = Firebase.LogLevel.Assert;
            Firebase.FirebaseApp.LogLevel = Firebase.LogLevel.Assert;
        }

        public string GetFirebaseUid(string email)
        {
            return email.Replace("@", "-").Replace(".", "-");
        }

        public void SetCurrentUser(UserModel um)
        {
            string lastuid = CurrentUser != null ? CurrentUser.uid : string.Empty;
            CurrentUser = um;
            if (um != null)
            {
                FirebaseDatabase.DefaultInstance.GetReference("groups").EqualTo(CurrentUser.uid, "userId").ChildAdded += NewGroupAdded;
            }
            else
            {
                FirebaseDatabase.DefaultInstance.GetReference("groups").EqualTo(lastuid, "userId").ChildAdded -= NewGroupAdded;
            }
        }

        private void NewGroupAdded(object sender, ChildChangedEventArgs args)
        {
            if (args.DatabaseError != null)
            {
                Debug.LogError(args.DatabaseError.Message);
                return;
            }

            DataSnapshot snapshot = args.Snapshot;

            Debug.LogFormat("NAME:  {0}", snapshot.Value);

            var dict = snapshot.Value as Dictionary<string, object>;

            if (dict != null)
            {
                foreach (var item in dict.Values)
                {
                    Debug.LogFormat("\tFOUND:  {0}", item);
                }

            }

        }

        private void FixedUpdate()
        {
            if (Input.GetKey(KeyCode.LeftControl) && Input.GetKey(KeyCode.LeftShift) && Input.GetKey(KeyCode.Alpha1))
            {
                PlayerPrefs.SetInt("TEMPRESHEIGHT", 660);
                PlayerPrefs.Save();
            }

            if (Input.GetKey(KeyCode.LeftControl) && Input.GetKey(KeyCode.LeftShift) && Input.GetKey(KeyCode.Alpha2))
            {
                PlayerPrefs.SetInt("TEMPRESHEIGHT", 740);
                PlayerPrefs.Save();
            }

            if (Input.GetKey(KeyCode.LeftControl) && Input.GetKey(KeyCode.LeftShift) && Input.GetKey(KeyCode.Alpha3))
            {
                PlayerPrefs.SetInt("TEMPRESHEIGHT", 1020);
                PlayerPrefs.Save();
            }

            int height = PlayerPrefs.GetInt("TEMPRESHEIGHT", 660);
            int width = (int)(height * 0.75f);
        #if !UNITY_EDITOR
            if (!Application.isEditor)
            {
                if (Application.platform == RuntimePlatform.OSXPlayer || Application.platform == RuntimePlatform.WindowsPlayer)
                {
                    if (Screen.height != height)
                    {
                        Screen.SetResolution(width, height, false);
                    }
                }
                
            }
        #endif
        }
    }
}
