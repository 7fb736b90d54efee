/*
 * Runs the account sign-up form: it collects an email and two password entries, checks them
 * locally, and sends them to FirebaseAuthenticationManager to create the account. Awake binds the
 * child controls by hierarchy path, fills in the email saved under APOC_validatedUserEmail (which
 * the success path also writes), and wires the three buttons. Update adds Tab and Enter handling
 * while this view is on top of the view stack. ProcessCreateAccount stops at the first failed
 * check with a message; otherwise it shows an overlay and passes two callbacks, one of which
 * parses the auth response and, on success, stores the user locally and in Firebase Realtime
 * Database before presenting the main view.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using UnityEngine.Networking;
using UnityEngine.Events;
using System.Linq;
using System;
using UniRx;
using TMPro;
using Firebase.Database;
using Newtonsoft.Json;
using ZALDELIA;

namespace ZALDELIA.Solvivia
{
    public class CreateAccountView : BaseView
    {
        public TMP_InputField emailInputField;
        public TMP_InputField passwordInputField;
        public TMP_InputField passwordConfirmInputField;
        public Button cancelButton;
        public Button okButton;
        public Button forgotButton;

        public void Awake()
        {
            // Controls are found by fixed child paths under Panel image, so renaming or moving one
            // makes Find return null and the GetComponent call throw.
            emailInputField = transform.Find("Panel image/Email inputField").GetComponent<TMP_InputField>();
            passwordInputField = transform.Find("Panel image/Password inputField").GetComponent<TMP_InputField>();
            passwordConfirmInputField = transform.Find("Panel image/Password confirm inputField").GetComponent<TMP_InputField>();
            cancelButton = transform.Find("Panel image/Row null/Cancel button").GetComponent<Button>();
            okButton = transform.Find("Panel image/Row null/Ok button").GetComponent<Button>();
            forgotButton = transform.Find("Panel image/Forgot button").GetComponent<Button>();

            // Leaves the field empty when no email has been saved yet.
            emailInputField.text = PlayerPrefs.GetString("APOC_validatedUserEmail",string.Empty);

            cancelButton.onClick.SetListener(() =>
            {
                ViewStackManager.I.NavigateBack(false);
            });

            okButton.onClick.SetListener(() =>
            {
                ProcessCreateAccount();
            });

            forgotButton.onClick.SetListener(() =>
            {
                // Leaves this view before presenting the forgot-login view.
                ViewStackManager.I.NavigateBack(false);
                GeneralPresenter.I.PresentForgotLogin();
            });
        }

        private void Update()
        {
            // Keys act only while this view is the top of the view stack; each null and count
            // check comes before Peek, which would throw on an empty stack.
            if (ViewStackManager.I != null && ViewStackManager.I.ViewStack != null
                && ViewStackManager.I.ViewStack.Count > 0
                && ViewStackManager.I.ViewStack.Peek() != null
                && ViewStackManager.I.ViewStack.Peek().typeId == AppManager.ViewTypeCreateAccount)
            {
                if (Input.GetKeyUp(KeyCode.Tab))
                {
                    // Tab cycles email, password, confirmation, then back to email; focus anywhere
                    // else, including the confirmation field, moves to email.
                    if (emailInputField.isFocused)
                    {
                        passwordInputField.Select();
                        passwordInputField.ActivateInputField();
                    }
                    else if (passwordInputField.isFocused)
                    {
                        passwordConfirmInputField.Select();
                        passwordConfirmInputField.ActivateInputField();
                    }
                    else
                    {
                        emailInputField.Select();
                        emailInputField.ActivateInputField();
                    }
                }

                if (Input.GetKeyUp(KeyCode.Return) || Input.GetKeyUp(KeyCode.KeypadEnter))
                {
                    // Enter and keypad Enter go through the OK button's onClick, so they run the
                    // same checks as a click.
                    okButton.onClick.Invoke();
                }
            }

        }

        public override void Present()
        {
            base.Present();

            // Clears the password each time the view is presented; the email and confirmation
            // fields keep their text.
            passwordInputField.text = string.Empty;
        }

        private void ProcessCreateAccount()
        {
            // Verify edits (mostly spell checker, it's smart if you don't have two password edits and no spell checker)
            bool allFieldsArePopulated = !string.IsNullOrEmpty(emailInputField.text) && !string.IsNullOrEmpty(passwordInputField.text) && !string.IsNullOrEmpty(passwordConfirmInputField.text);
            if (!allFieldsArePopulated)
            {
                GeneralPresenter.I.PresentMessageOk("Create Account Error", "All three input fields must be populated.", null);
                return;
            }

            // A loose shape check: the text only needs an @ and a dot somewhere, so "a@b" fails
            // while "a.b@c" passes.
            bool emailLooksValid = emailInputField.text.Contains("@") && emailInputField.text.Contains(".");
            if (!emailLooksValid)
            {
                GeneralPresenter.I.PresentMessageOk("Create Account Error", "Email is not valid.", null);
                return;
            }

            bool passwordsMatch = passwordInputField.text == passwordConfirmInputField.text;

            if (!passwordsMatch)
            {
                GeneralPresenter.I.PresentMessageOk("Create Account Error", "Passwords don't match.", null);
                return;
            }

            // Length is the only strength rule: "abcdefg" (7 characters) is rejected, "abcdefgh"
            // (8) accepted.
            bool passwordSecureEnough = passwordInputField.text.Length >= 8;

            if (!passwordSecureEnough)
            {
                GeneralPresenter.I.PresentMessageOk("Create Account Error", "Password must be 8 or more characters.", null);
                return;
            }

            // The overlay stays up until a callback hides it; each error path below hides it
            // before showing its message.
            GeneralPresenter.I.PresentOverlay("Creating Account", false);

            UnityAction<UnityWebRequest> callback = (www) =>
            {
                // Handles completed requests. A parse exception is swallowed, so a malformed body
                // takes the null branch below.
                string rawJSON = www.downloadHandler.text;

                FBAuthResponse authResponse = null;
                try
                {
                    authResponse = JsonConvert.DeserializeObject<FBAuthResponse>(rawJSON);
                }
                catch { }

                if (authResponse == null)
                {
                    Debug.LogFormat("CreateAccountView.ProcessCreateAccount -> Unknown error, response evaluated to null.");
                    GeneralPresenter.I.HideOverlay();
                    GeneralPresenter.I.PresentMessageOk("Create Account Failed", string.Format("Oops, there was an unknown problem logging in. If you have a connection and this problem persists, please log a bug with <b>{0}</b>\r\n\r\nIf this is your first time opening the app you'll need to connect and login successfully at least once. After that the app will work offline as needed.", AppManager.SupportEmailAddress), null);
                }
                else if (authResponse.error != null && authResponse.error.message != null)
                {
                    Debug.LogFormat("CreateAccountView.ProcessCreateAccount -> Known error -> {0}", authResponse.error.message);
                    // Only an error message containing EMAIL_EXISTS gets its own text; any other
                    // error message gets the generic one.
                    if (authResponse.error.message.Contains("EMAIL_EXISTS"))
                    {
                        GeneralPresenter.I.HideOverlay();
                        GeneralPresenter.I.PresentMessageOk("Create Account Failed", "Oops, this email address is already in use. You can use the <b>FORGOT PASSWORD</b> button if you've forgotten your credentials.\r\n\r\nIf this is your first time opening the app you'll need to connect and login successfully at least once. After that the app will work offline as needed.", null);
                    }
                    else
                    {
                        GeneralPresenter.I.HideOverlay();
                        GeneralPresenter.I.PresentMessageOk("Create Account Failed", string.Format("Oops, there was an unknown problem logging in. If you have a connection and this problem persists, please log a bug with <b>{0}</b>\r\n\r\nIf this is your first time opening the app you'll need to connect and login successfully at least once. After that the app will work offline as needed.", AppManager.SupportEmailAddress), null);
                    }
                }
                else if (!string.IsNullOrEmpty(authResponse.idToken))
                {
                    // Reached only with a non-empty idToken and no error message, which counts as
                    // success; the password is cleared at that point.
                    passwordInputField.text = string.Empty;

                    // The id comes from AppManager based on the email, and the same id keys the
                    // user record, the saved preference and the database paths below.
                    string firebaseUID = AppManager.I.GetFirebaseUid(emailInputField.text);
                    UserModel mUser = new UserModel(firebaseUID, emailInputField.text, null);
                    AppManager.I.SetCurrentUser(mUser);
                    // The email write is started but not awaited; the code carries on while it
                    // completes in the background.
                    FirebaseDatabase.DefaultInstance.RootReference.Child("users").Child(firebaseUID).Child("email").SetValueAsync(emailInputField.text);

                    //Save inforamtion in Player preferences 
                    PlayerPrefs.SetString("APOC_userId", firebaseUID);
                    // The saved email is what Awake fills in next time; Save writes both keys
                    // immediately.
                    PlayerPrefs.SetString("APOC_validatedUserEmail", emailInputField.text);
                    PlayerPrefs.Save();

                    // Reads the user's node once, then subscribes ContentManager to additions and
                    // removals under groupIds if the read did not fault; a faulted read only logs
                    // a warning and leaves no subscriptions.
                    FirebaseDatabase.DefaultInstance.GetReference("users").Child(AppManager.CurrentUser.uid).GetValueAsync().ContinueWith
                        (
                            (task) =>
                            {
                                if (task.IsFaulted)
                                {
                                    Debug.LogWarning("USER FAILED");
                                }
                                else
                                {
                                    FirebaseDatabase.DefaultInstance.GetReference("users").Child(AppManager.CurrentUser.uid).Child("groupIds").ChildAdded += ContentManager.I.User_GroupIDs_ChildAdded;
                                    FirebaseDatabase.DefaultInstance.GetReference("users").Child(AppManager.CurrentUser.uid).Child("groupIds").ChildRemoved  += ContentManager.I.User_GroupIDs_ChildRemoved;
                                }
                            }
                        );
                    // The view stack is emptied and the main view presented without waiting for
                    // the database read above to finish.
                    ViewStackManager.I.ViewStack.Clear();
                    MainPresenter.I.PresentMain();
                }
                else
                {
                    // Reached when the body parsed but had neither an error message nor an
                    // idToken.
                    Debug.LogFormat("CreateAccountView.ProcessCreateAccount -> Unknown error, no idToken was recieved.");
                    GeneralPresenter.I.HideOverlay();
                    GeneralPresenter.I.PresentMessageOk("Create Account Failed", string.Format("Oops, there was an unknown problem logging in. If you have a connection and this problem persists, please log a bug with <b>{0}</b>\r\n\r\nIf this is your first time opening the app you'll need to connect and login successfully at least once. After that the app will work offline as needed.", AppManager.SupportEmailAddress), null);
                }

            };

            UnityAction<UnityWebRequest> failure = (www) =>
            {
                // A host-resolution failure gets the connection message, any other failure the
                // unknown-problem one.
                if (www.error.Contains("Cannot resolve destination host"))
                {
                    GeneralPresenter.I.HideOverlay();
                    GeneralPresenter.I.PresentMessageOk("Create Account Failed", "Oops, we couldn't contact the server. Please check your internet connection.\r\n\r\nIf this is your first time opening the app you'll need to connect and login successfully at least once. After that the app will work offline as needed.", null);
                }
                else
                {
                    GeneralPresenter.I.HideOverlay();
                    GeneralPresenter.I.PresentMessageOk("Create Account Failed", string.Format("Oops, there was an unknown problem logging in. If you have a connection and this problem persists, please log a bug with <b>{0}</b>\r\n\r\nIf this is your first time opening the app you'll need to connect and login successfully at least once. After that the app will work offline as needed.", AppManager.SupportEmailAddress), null);
                }
            };
      
            // Starts the sign-up with the typed email and password; the outcome arrives in
            // callback or failure.
            FirebaseAuthenticationManager.I.SignUpWithEmailLoop(emailInputField.text, passwordInputField.text, callback,failure);
        }
    }
}
