/*
 * Runs the login dialog: Awake finds the inputs and buttons by child path, fills in the email
 * saved by the last successful login, and wires the buttons. OK, or Return/Enter while the login
 * view is on top of the view stack, runs ProcessLogin. ProcessLogin checks the fields locally,
 * shows an overlay, and passes the credentials and two callbacks to
 * FirebaseAuthenticationManager.SignInLoop. The success callback parses an FBAuthResponse and
 * branches on its error message or idToken. With a token it sets the current user, stores the uid
 * and email, subscribes ContentManager to changes in the user's groupIds, clears the view stack
 * and presents the main view.
 */
using Firebase.Database;
using Newtonsoft.Json;
using System;
using System.Threading.Tasks;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Networking;
using UnityEngine.UI;

namespace ZALDELIA.Solvivia
{
    public class LoginView : BaseView
    {
        /// <summary>
        /// These public fields are overwritten in Awake from fixed child paths. If a child is
        /// renamed or moved, transform.Find returns null and the GetComponent call on it throws.
        /// </summary>
        public TMP_InputField emailInputField;
        public TMP_InputField passwordInputField;
        public Button cancelButton;
        public Button okButton;
        public Button forgotButton;

        #region Lifecycle

        public void Awake()
        {
            emailInputField = transform.Find("Panel image/Email inputField").GetComponent<TMP_InputField>();
            passwordInputField = transform.Find("Panel image/Password inputField").GetComponent<TMP_InputField>();
            cancelButton = transform.Find("Panel image/Row null/Cancel button").GetComponent<Button>();
            okButton = transform.Find("Panel image/Row null/Ok button").GetComponent<Button>();
            forgotButton = transform.Find("Panel image/Forgot button").GetComponent<Button>();

            // The saved email is read back from the key written after a successful login, so a
            // first run starts with an empty field.
            emailInputField.text = PlayerPrefs.GetString("APOC_validatedUserEmail", string.Empty);

            cancelButton.onClick.SetListener(() =>
            {
                ViewStackManager.I.NavigateBack(false);
            });
            
            okButton.onClick.SetListener(() =>
            {
                ProcessLogin();
            });

            // The forgot button first navigates back off the login view and then asks
            // GeneralPresenter for the forgot-login view.
            forgotButton.onClick.SetListener(() =>
            {
                ViewStackManager.I.NavigateBack(false);
                GeneralPresenter.I.PresentForgotLogin();
            });
        }

        void Update()
        {
            // Keys only count when the login view is the top of the stack, so typing in a view
            // stacked above it does nothing here. Each check short-circuits, so a missing manager
            // or an empty stack just skips the frame.
            if (ViewStackManager.I != null && ViewStackManager.I.ViewStack != null && ViewStackManager.I.ViewStack.Count > 0 && ViewStackManager.I.ViewStack.Peek() != null && ViewStackManager.I.ViewStack.Peek().typeId == AppManager.ViewTypeLogin)
            {
                // Tab moves focus from email to password. From any other state, including no
                // focus, it goes back to email.
                if (Input.GetKeyUp(KeyCode.Tab))
                {
                    if (emailInputField.isFocused)
                    {
                        passwordInputField.Select();
                        passwordInputField.ActivateInputField();
                    }
                    else
                    {
                        emailInputField.Select();
                        emailInputField.ActivateInputField();
                    }
                }

                // Enter fires the OK button's own onClick, so keyboard and click take the same
                // ProcessLogin path.
                if (Input.GetKeyUp(KeyCode.Return) || Input.GetKeyUp(KeyCode.KeypadEnter))
                {
                    okButton.onClick.Invoke();
                }
            }
        }

        #endregion

        #region Base overrides

        public override void Present()
        { 
            base.Present();

            // Only the password is cleared on each presentation; the email text is kept.
            passwordInputField.text = string.Empty;
        }

        #endregion

        #region Private

        private void ProcessLogin()
        {
            // The checks run in order and stop at the first failure, each with its own message.
            // For example, "a@b" passes the empty check but fails the email check because it has
            // no '.'. "a.b@c" with "1234567" fails on length, 7 < 8. The email check only looks
            // for the two characters anywhere in the text.
            bool valid = !string.IsNullOrEmpty(emailInputField.text) && !string.IsNullOrEmpty(passwordInputField.text);
            if (!valid)
            {
                GeneralPresenter.I.PresentMessageOk("Login Error", "Both input fields must be populated.");
                return;
            }
            if (!emailInputField.text.Contains("@") || !emailInputField.text.Contains("."))
            {
                GeneralPresenter.I.PresentMessageOk("Login Error", "Email is not valid.");
                return;
            }
            if (passwordInputField.text.Length < 8)
            {
                GeneralPresenter.I.PresentMessageOk("Login Error", "Password must be 8 or more characters.");
                return;
            }

            // The overlay goes up before the request is sent. Every failure branch below hides it
            // before showing its message.
            GeneralPresenter.I.PresentOverlay("Logging In", false);

            UnityAction<UnityWebRequest> successCallback = (www) =>
            {
                string jsonStr = www.downloadHandler.text;
                FBAuthResponse fbAuthResponse = null;
                try
                {
                    // Parse exceptions are swallowed, so a malformed or empty body falls into the
                    // null branch below.
                    fbAuthResponse = JsonConvert.DeserializeObject<FBAuthResponse>(jsonStr);
                }
                catch { }

                if (fbAuthResponse == null)
                {
                    Debug.LogFormat("LoginView.ProcessLogin -> Unknown error, response evaluated to null.");
                    GeneralPresenter.I.HideOverlay();
                    GeneralPresenter.I.PresentMessageOk("Login Failed", $"Oops, there was an unknown problem logging in. If you have a connection and this problem persists, please log a bug with <b>{AppManager.SupportEmailAddress}</b>\r\n\r\nIf this is your first time opening the app you'll need to connect and login successfully at least once. After that the app will work offline as needed.");
                }
                else
                {
                    // The error is checked before the token, so a response that carries an error
                    // message takes this branch even if an idToken is also present.
                    if (fbAuthResponse.error != null && fbAuthResponse.error.message != null)
                    {
                        Debug.LogFormat("LoginView.ProcessLogin -> Known error -> {0}", fbAuthResponse.error.message);
                        // known errors:
                        if (fbAuthResponse.error.message.Contains("EMAIL_NOT_FOUND"))
                        {
                            GeneralPresenter.I.HideOverlay();
                            GeneralPresenter.I.PresentMessageOk("Login Failed", "Oops, that attempt failed. You can use the <b>FORGOT PASSWORD</b> button if you've forgotten your credentials.\r\n\r\nIf this is your first time opening the app you'll need to connect and login successfully at least once. After that the app will work offline as needed.");
                        }
                        else if (fbAuthResponse.error.message.Contains("INVALID_PASSWORD"))
                        {
                            GeneralPresenter.I.HideOverlay();
                            GeneralPresenter.I.PresentMessageOk("Login Failed", "Oops, that attempt failed. You can use the <b>FORGOT PASSWORD</b> button if you've forgotten your credentials.\r\n\r\nIf this is your first time opening the app you'll need to connect and login successfully at least once. After that the app will work offline as needed.");
                        }
                        else
                        {
                            // unknown error
                            GeneralPresenter.I.HideOverlay();
                            GeneralPresenter.I.PresentMessageOk("Login Failed", $"Oops, there was an unknown problem logging in. If you have a connection and this problem persists, please log a bug with <b>{AppManager.SupportEmailAddress}</b>\r\n\r\nIf this is your first time opening the app you'll need to connect and login successfully at least once. After that the app will work offline as needed.");
                        }
                    }
                    else if (fbAuthResponse != null && !string.IsNullOrEmpty(fbAuthResponse.idToken))
                    {
                        // With a token in hand, the typed password is cleared before the user is
                        // set up.
                        passwordInputField.text = string.Empty;

                        // The uid that AppManager returns for the entered email is used as the
                        // database key and is stored in PlayerPrefs.
                        string uid = AppManager.I.GetFirebaseUid(emailInputField.text);
                        UserModel userModel = new UserModel(uid, emailInputField.text, null);
                        AppManager.I.SetCurrentUser(userModel);

                        // The task from SetValueAsync is not awaited, so navigation goes on
                        // without waiting for this write.
                        FirebaseDatabase.DefaultInstance.RootReference.Child("users").Child(uid).Child("email").SetValueAsync(emailInputField.text);

                        PlayerPrefs.SetString("APOC_userId", uid);
                        // This email is the value Awake loads into the field the next time the
                        // view is created.
                        PlayerPrefs.SetString("APOC_validatedUserEmail", emailInputField.text);
                        PlayerPrefs.Save();

                        // The groupIds listeners are attached only after the user node has been
                        // read without fault. On a fault just a warning is logged and no handlers
                        // are added.
                        FirebaseDatabase.DefaultInstance.GetReference("users").Child(AppManager.CurrentUser.uid).GetValueAsync().ContinueWith((Task<DataSnapshot> task) =>
                        {
                            if (task.IsFaulted)
                            {
                                Debug.LogWarning("USER FAILED");
                            }
                            else
                            {
                                FirebaseDatabase.DefaultInstance.GetReference("users").Child(AppManager.CurrentUser.uid).Child("groupIds").ChildAdded += ContentManager.I.User_GroupIDs_ChildAdded;
                                FirebaseDatabase.DefaultInstance.GetReference("users").Child(AppManager.CurrentUser.uid).Child("groupIds").ChildRemoved += ContentManager.I.User_GroupIDs_ChildRemoved;
                            }
                        });
                        
                        // The stack is cleared before the main view is presented, so the login
                        // view and anything beneath it are dropped.
                        ViewStackManager.I.ViewStack.Clear();
                        MainPresenter.I.PresentMain();
                    }
                    else
                    {
                        // This branch is reached when there is neither an error message nor an
                        // idToken in the parsed response.
                        Debug.LogFormat("LoginView.ProcessLogin -> Unknown error, no idToken was recieved.");
                        GeneralPresenter.I.HideOverlay();
                        GeneralPresenter.I.PresentMessageOk("Login Failed", $"Oops, there was an unknown problem logging in. If you have a connection and this problem persists, please log a bug with <b>{AppManager.SupportEmailAddress}</b>\r\n\r\nIf this is your first time opening the app you'll need to connect and login successfully at least once. After that the app will work offline as needed.");
                    }
                }
            };

            UnityAction<UnityWebRequest> failCallback = (www) =>
            {
                // An unresolved host gets the connection message, any other failure the
                // unknown-problem one.
                if (www.error.Contains("Cannot resolve destination host"))
                {
                    // no connection
                    GeneralPresenter.I.HideOverlay();
                    GeneralPresenter.I.PresentMessageOk("Login Failed", "Oops, we couldn't contact the server. Please check your internet connection.\r\n\r\nIf this is your first time opening the app you'll need to connect and login at least once. After that the app will work offline as needed.");
                }
                else
                {
                    GeneralPresenter.I.HideOverlay();
                    GeneralPresenter.I.PresentMessageOk("Login Failed", $"Oops, there was an unknown problem logging in. If you have a connection and this problem persists, please log a bug with <b>{AppManager.SupportEmailAddress}</b>\r\n\r\nIf this is your first time opening the app you'll need to connect and login successfully at least once. After that the app will work offline as needed.");
                }
            };

            // The field text is read at the moment of the call, and the two callbacks decide what
            // the user sees once the request finishes.
            FirebaseAuthenticationManager.I.SignInLoop(emailInputField.text, passwordInputField.text, successCallback, failCallback);
        }

        #endregion
    }
}
