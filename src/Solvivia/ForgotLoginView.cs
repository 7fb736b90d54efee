/*
 * Requests a password-reset email for an address the user types in. ProcessForgotLogin checks the
 * field locally, closes the view, shows a busy overlay and passes two callbacks to
 * FirebaseAuthenticationManager.ForgotPasswordLoop. The success callback parses the returned JSON
 * into FBAuthResponse, and the error callback inspects the request's error text. Each callback
 * hides the overlay and shows a message for its outcome.
 */
namespace ZALDELIA.Solvivia
{
    using Firebase.Auth;
    using Newtonsoft.Json;
    using TMPro;
    using UnityEngine;
    using UnityEngine.Events;
    using UnityEngine.Networking;
    using UnityEngine.UI;

    public class ForgotLoginView : BaseView
    {
        [HideInInspector] public TMP_InputField emailInputField;
        [HideInInspector] public Button cancelButton;
        [HideInInspector] public Button okButton;

        public ForgotLoginView() : base()
        {
        }

        public void Awake()
        {
            emailInputField = transform.Find("Panel image/Email inputField").GetComponent<TMP_InputField>();
            cancelButton = transform.Find("Panel image/Row null/Cancel button").GetComponent<Button>();
            okButton = transform.Find("Panel image/Row null/Ok button").GetComponent<Button>();

            cancelButton.onClick.SetListener(() => {
                ViewStackManager.I.NavigateBack();
            });
            okButton.onClick.SetListener(() => {
                ProcessForgotLogin();
            });
        }

        /// <summary>
        /// Runs on OK. A failed check shows a message and leaves this view open so the user can
        /// correct the address.
        /// </summary>
        private void ProcessForgotLogin()
        {
            bool passes = !string.IsNullOrEmpty(emailInputField.text);
            if( passes == false )
            {
                GeneralPresenter.I.PresentMessageOk(
                        "Forget Login Error",
                        "The email field must be populated."
                    );
                return;
            }

            // This is only a loose check: both characters must appear somewhere in the text, so
            // "name@host" is rejected while "a.b@c" passes.
            if( emailInputField.text.Contains("@") == false ||
                emailInputField.text.Contains(".") == false )
            {
                GeneralPresenter.I.PresentMessageOk(
                        "Forget Login Error",
                        "Email is not valid."
                    );
                return;
            }

            // The form is closed before the request is sent, so every later outcome is reported
            // through the overlay and message dialogs rather than this view.
            ViewStackManager.I.NavigateBack();
            GeneralPresenter.I.PresentOverlay("Requesting Password\r\nReset Email");

            // Runs when the request completes without a transport error, but the body can still
            // carry an error object.
            UnityAction<UnityWebRequest> onSuccess = (www) => {
                string wwwResponse = www.downloadHandler.text;
                GeneralPresenter.I.HideOverlay();
                FBAuthResponse response = null;
                // Any deserialization exception is swallowed, so a body that cannot be parsed
                // takes the null branch below, the same as an empty one.
                try {
                    response = JsonConvert.DeserializeObject<FBAuthResponse>( wwwResponse );
                } catch {
                }
                if( response == null ) {
                    Debug.LogFormat("ForgotLoginView.ProcessForgotLogin -> Unknown error, response evaluated to null.");
                    GeneralPresenter.I.HideOverlay();
                    GeneralPresenter.I.PresentMessageOk(
                            "Forget Login Failed",
                            string.Format("Oops, there was an unknown problem logging in. If you have a connection and this problem persists, please log a bug with <b>{0}</b>", AppManager.SupportEmailAddress)
                        );
                } else {
                    // A reported error takes precedence over kind. Only a message containing
                    // EMAIL_NOT_FOUND gets the not-found text; any other message gets the generic
                    // one with the first-login note.
                    if( response.error != null && response.error.message != null ) {
                        Debug.LogFormat("ForgotLoginView.ProcessForgotLogin -> Known error -> {0}", response.error.message);
                        if( response.error.message.Contains( "EMAIL_NOT_FOUND" ) ) {
                            GeneralPresenter.I.HideOverlay();
                            GeneralPresenter.I.PresentMessageOk(
                                    "Forget Login Failed",
                                    string.Format("Oops, that attempt failed. That email may not exist in our system.\r\n\r\nIf you feel this is an error, please contact support at <b>{0}</b>", AppManager.SupportEmailAddress)
                                );
                        } else {
                            GeneralPresenter.I.HideOverlay();
                            GeneralPresenter.I.PresentMessageOk(
                                    "Forget Login Failed",
                                    string.Format("Oops, there was an unknown problem logging in. If you have a connection and this problem persists, please log a bug with <b>{0}</b>\r\n\r\nIf this is your first time opening the app you'll need to connect and login successfully at least once. After that the app will work offline as needed.", AppManager.SupportEmailAddress)
                                );
                        }
                    } else if( response.kind.Contains( "GetOobConfirmationCodeResponse" ) ) {
                        // Reached only when there is no error message and kind names the
                        // confirmation-code response. If neither holds, the overlay was already
                        // hidden at the top of the callback and no message is shown.
                        GeneralPresenter.I.HideOverlay();
                        GeneralPresenter.I.PresentMessageOk(
                                "Email Sent",
                                "An email has been sent to your address with instructions on how to reset your password."
                            );
                    }
                }
            };

            UnityAction<UnityWebRequest> onError = (www) => {
                // An unresolved-host error gets the connection message, other request errors the
                // unknown-problem one.
                if( www.error.Contains("Cannot resolve destination host") ) {
                    GeneralPresenter.I.HideOverlay();
                    GeneralPresenter.I.PresentMessageOk(
                            "Forget Login Failed",
                            "Oops, we couldn't contact the server. Please check your internet connection."
                        );
                } else {
                    GeneralPresenter.I.HideOverlay();
                    GeneralPresenter.I.PresentMessageOk(
                            "Forget Login Failed",
                            string.Format("Oops, there was an unknown problem logging in. If you have a connection and this problem persists, please log a bug with <b>{0}</b>", AppManager.SupportEmailAddress)
                        );
                }
            };

            // Starts the request. The two callbacks above are the only places in this view that
            // hide the overlay shown before it.
            FirebaseAuthenticationManager.I.ForgotPasswordLoop(emailInputField.text, onSuccess, onError);
        }
    }
}
