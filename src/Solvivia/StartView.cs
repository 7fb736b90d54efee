/*
 * Entry screen with two buttons: Awake finds them by child name and sends taps to
 * GeneralPresenter's create-account or login screen.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;

namespace ZALDELIA.Solvivia
{
    public class StartView : BaseView
    {
        public Button createAccountButton;
        public Button loginButton;

        public void Awake()
        {
            // Find returns null for a renamed child, which makes GetComponent throw.
            createAccountButton = transform.Find("Create account button").GetComponent<Button>();
            loginButton = transform.Find("Login button").GetComponent<Button>();

            createAccountButton.onClick.SetListener(() => 
            {
                GeneralPresenter.I.PresentCreateAccount();
            });
            loginButton.onClick.SetListener(() => 
            {
                GeneralPresenter.I.PresentLogin();
            });
        }
    }
}
