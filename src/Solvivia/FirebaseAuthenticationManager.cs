using System.Collections;
using System.Text;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Networking;

namespace ZALDELIA.Solvivia
{
    /// <summary>
    /// Talks to the sign-in REST service: sign in, sign up and password reset. Any HTTP answer,
    /// an error body included, goes to success, where the views read it as an FBAuthResponse; a
    /// request that reached no server goes to fail.
    /// </summary>
    public class FirebaseAuthenticationManager : MonoBehaviour
    {
        public static FirebaseAuthenticationManager I { get; private set; }

        /// <summary>
        /// Base URL of the sign-in service, ending in "/".
        /// </summary>
        public string authUrl;
        public string apiKey;

        public void Awake()
        {
            I = this;
        }

        public void SignInLoop(string email, string password, UnityAction<UnityWebRequest> success, UnityAction<UnityWebRequest> fail)
        {
            StartCoroutine(CRPost("verifyPassword", new { email, password, returnSecureToken = true }, success, fail));
        }

        public void SignUpWithEmailLoop(string email, string password, UnityAction<UnityWebRequest> success, UnityAction<UnityWebRequest> fail)
        {
            StartCoroutine(CRPost("signupNewUser", new { email, password, returnSecureToken = true }, success, fail));
        }

        public void ForgotPasswordLoop(string email, UnityAction<UnityWebRequest> success, UnityAction<UnityWebRequest> fail)
        {
            StartCoroutine(CRPost("getOobConfirmationCode", new { requestType = "PASSWORD_RESET", email }, success, fail));
        }

        IEnumerator CRPost(string call, object body, UnityAction<UnityWebRequest> success, UnityAction<UnityWebRequest> fail)
        {
            UnityWebRequest www = new UnityWebRequest(authUrl + call + "?key=" + apiKey, "POST");
            www.uploadHandler = new UploadHandlerRaw(Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(body)));
            www.downloadHandler = new DownloadHandlerBuffer();
            www.SetRequestHeader("Content-Type", "application/json");

            yield return www.SendWebRequest();

            if (www.isNetworkError)
            {
                Debug.LogWarningFormat("FirebaseAuthenticationManager.{0}: {1}", call, www.error);
                if (fail != null) fail(www);
            }
            else
            {
                if (success != null) success(www);
            }
        }
    }
}
