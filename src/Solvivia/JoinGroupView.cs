/*
 * Joins an existing play group by share key. OK, from the button or Enter while this view is on
 * top, uppercases the key and reads shareKeys/{key}/groupGuid from the Firebase Realtime Database.
 * A successful read starts a coroutine that rejects unknown keys and groups already joined;
 * otherwise it closes the view and writes the group id under the user's groupIds node.
 */
namespace ZALDELIA.Solvivia
{
    using System.Collections;
    using System.Linq;
    using System.Threading.Tasks;
    using Firebase.Database;
    using TMPro;
    using UnityEngine;
    using UnityEngine.UI;

    public class JoinGroupView : BaseView
    {
        [HideInInspector] public TMP_InputField shareKeyInputField;
        [HideInInspector] public Button cancelButton;
        [HideInInspector] public Button okButton;

        /// <summary>
        /// Kept in a field so the coroutine can show the key in its messages after the asynchronous
        /// read.
        /// </summary>
        private string _shareKey;

        public JoinGroupView() : base()
        {
        }

        public void Awake()
        {
            shareKeyInputField = transform.Find("Panel image/Share key inputField").GetComponent<TMP_InputField>();
            cancelButton = transform.Find("Panel image/Row null/Cancel button").GetComponent<Button>();
            okButton = transform.Find("Panel image/Row null/Ok button").GetComponent<Button>();

            cancelButton.onClick.SetListener(() => {
                ViewStackManager.I.NavigateBack();
            });
            okButton.onClick.SetListener(() => {
                ProcessJoinGroup();
            });
        }

        private void Update()
        {
            if ((ViewStackManager.I != null) &&
                (ViewStackManager.I.ViewStack != null) &&
                (ViewStackManager.I.ViewStack.Count > 0) &&
                (ViewStackManager.I.ViewStack.Peek() != null) &&
                (ViewStackManager.I.ViewStack.Peek().typeId == AppManager.ViewTypeJoinGroup))
            {
                if (Input.GetKeyUp(KeyCode.Return) || Input.GetKeyUp(KeyCode.KeypadEnter))
                {
                    okButton.onClick.Invoke();
                }
            }    
        }

        private void ProcessJoinGroup()
        {
            // Uppercasing makes entry case-insensitive, e.g. "ab12cd" looks up shareKeys/AB12CD.
            _shareKey = shareKeyInputField.text.ToUpper();
            if( string.IsNullOrEmpty(_shareKey) )
            {
                return;
            }

            GeneralPresenter.I.PresentOverlay(string.Format("SEARCHING FOR GROUP\r\nWITH SHARE KEY:\r\n{0}", _shareKey));
            // The continuation is scheduled on the captured synchronization context, so the
            // overlay calls and StartCoroutine run on Unity's main thread.
            FirebaseDatabase.DefaultInstance.RootReference
                .Child(string.Format("shareKeys/{0}/groupGuid", _shareKey))
                .GetValueAsync().ContinueWith(task => {

                    // A faulted read hides the overlay and leaves this view open for another try.
                    if (task.IsFaulted)
                    {
                        Debug.LogWarning("JOIN GROUP FAILED: " + Time.time);
                        GeneralPresenter.I.HideOverlay();
                        GeneralPresenter.I.PresentMessageOk(
                                "Join Play Group Error",
                                "There was an error talking to the server. Please try again."
                            );
                    }
                    else
                    {
                        StartCoroutine(CRProcessJoinGroup( task.Result ));
                    }
                }, TaskScheduler.FromCurrentSynchronizationContext());
        }

        private IEnumerator CRProcessJoinGroup(DataSnapshot ds)
        {
            // The result is held for one second, with the overlay still showing, before it is
            // handled.
            yield return new WaitForSeconds(1f);
            {
                // A null value means no group is stored under that key.
                if (ds.Value == null)
                {
                    GeneralPresenter.I.HideOverlay();
                    GeneralPresenter.I.PresentMessageOk(
                            "Join Play Group Error",
                            string.Format("No group was found with the share key:\r\n{0}\r\n\r\nPlease try again.", _shareKey)
                        );
                    yield break;
                }

                GeneralPresenter.I.HideOverlay();
                var groupId = (string)ds.Value; 
                Debug.LogFormat("FOUND GROUP ID: {0}", groupId);

                // Compares the found id with the guid of every group in local player data. A match
                // stops here and the view stays open.
                var alreadyInGroup = ContentManager.I.playerDataModel.groups.Count(gjm => gjm.guid == groupId ) > 0;
                if ( alreadyInGroup )
                {
                    GeneralPresenter.I.PresentMessageOk(
                            "Join Play Group Error",
                            string.Format("You are already in the group with the share key:\r\n{0}\r\n\r\nPlease try again.", _shareKey)
                        );
                    yield break;
                }

                // Only the membership entry under users/{uid}/groupIds is written, with value 0.
                // The write's task is not awaited, and no local group record is added here.
                ViewStackManager.I.NavigateBack();
                FirebaseDatabase.DefaultInstance.RootReference
                    .Child(string.Format("users/{0}/groupIds/{1}", AppManager.CurrentUser.uid, groupId))
                    .SetValueAsync(0);
            }
        }
    }
}
