/*
 * Builds and animates a slide-in side menu whose options depend on which screen opened it. Each
 * Present...Screen method calls the inherited Present, adds option rows to the options container
 * through MenuInstance.GetMenuInstance, then calls PostPresent, which refreshes the version and
 * email labels and starts a DOTween sequence that slides the panel in. Most option handlers first
 * pop the menu with NavigateBack(false), then open another view or a yes/no confirmation whose
 * callbacks pop that dialog in turn. HideAnim plays the slide in reverse before popping, and Reset
 * returns the rows to the pool and puts the panel back in its hidden position. The single _seq
 * field is shared, so each new animation kills the one still running.
 */
using System;
using System.Linq;
using System.Text;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using DG.Tweening;
using ZALDELIA;
using Firebase.Auth;

namespace ZALDELIA.Solvivia
{
	public class MenuView : BaseView
	{
		public Button backgroundButton;
		/// <summary>
		/// Panel that slides sideways; an anchored x of 450 is the position used for hidden and
		/// zero for shown.
		/// </summary>
		public RectTransform shiftNull;
		public Button backButton;
		public TextMeshProUGUI appInfoText;
		/// <summary>
		/// Container the option rows are parented to; it also holds horzLineNull, which PostPresent
		/// moves to the end so the line sits after the last row.
		/// </summary>
		public RectTransform menuOptionsNull;
		public RectTransform horzLineNull;
		public TextMeshProUGUI userEmailText;

		/// <summary>
		/// The only animation sequence this view tracks; PostPresent, HideAnim and Reset kill it
		/// before replacing or resetting, so an old sequence's pending callbacks cannot run after a
		/// new one starts.
		/// </summary>
		private Sequence _seq;

		public void Awake ()
		{
			// Children are found by hierarchy path, so renaming or moving any of these objects
			// makes Find return null and the GetComponent call throw.
			backgroundButton = transform.Find ("Background button").GetComponent<Button> ();
			shiftNull = transform.Find ("Shift null").GetComponent<RectTransform> ();
			backButton = transform.Find ("Shift null/Back button").GetComponent<Button> ();
			appInfoText = transform.Find ("Shift null/App info text").GetComponent<TextMeshProUGUI> ();
			menuOptionsNull = transform.Find ("Shift null/Menu options null").GetComponent<RectTransform> ();
			userEmailText = transform.Find ("Shift null/User email text").GetComponent<TextMeshProUGUI> ();
			horzLineNull = transform.Find ("Shift null/Menu options null/Horz line null").GetComponent<RectTransform> ();

			// set button listeners
			backgroundButton.onClick.SetListener (() => HideAnim ());
			// Both the dimmed background and the back button close through the animated path
			// rather than popping at once.
			backButton.onClick.SetListener (() => HideAnim ());

			// preemptively clean up any options
			foreach (Transform child in menuOptionsNull.transform) {
				// Only children that carry a MenuInstance are destroyed; the horizontal line and
				// any other layout children stay.
				if (child.GetComponent<MenuInstance> () != null) {
					Destroy (child.gameObject);
				}
			}
		}

		#region presenting

		/// <summary>
		/// Fullest option set: data and image re-downloads, help, quick reference, PDFs, bug report
		/// and logout. Rows appear in call order.
		/// </summary>
		public void PresentMainScreen ()
		{
			// base presentation
			Present ();

			// setup options
			MenuInstance.GetMenuInstance (
				menuOptionsNull,
				"Re-Download Data",
				(args) => {
					// The menu is popped first so the download starts with the underlying screen
					// back on top.
					ViewStackManager.I.NavigateBack (false);
					ContentManager.I.ForceDownloadData ();
				}
			);

			MenuInstance.GetMenuInstance (
				menuOptionsNull,
				"Re-Download\r\nImage Packages",
				(args) => {
					// The menu is popped before the confirmation shows, so each callback's own
					// NavigateBack(false) pops the confirmation dialog, not the menu.
					ViewStackManager.I.NavigateBack (false);

					Action<object[]> yesCallback = (o) => {
						ViewStackManager.I.NavigateBack (false);
						// The two flags are passed as true and false; their meaning is defined by
						// ContentManager.
						ContentManager.I.DownloadPackages (true, false);
					};

					Action<object[]> noCallback = (o) => {
						ViewStackManager.I.NavigateBack (false);
					};

					GeneralPresenter.I.PresentConfirmYesNo (
						"Re-Download Images", 
						"This will re-download all the image packages in case some failed." +
						 "\r\n\r\nAre you sure?", 
						yesCallback, noCallback
					);
				}
			);

			MenuInstance.GetMenuInstance (
				menuOptionsNull,
				"See Help",
				(args) => {
					ViewStackManager.I.NavigateBack (false);
					// Opens the help view of the main view itself.
					MainPresenter.I.mainView.BaseHelpView.Present ();
				}
			);

			MenuInstance.GetMenuInstance (
				menuOptionsNull,
				"Quick Reference",
				(args) => {
					ViewStackManager.I.NavigateBack (false);
					GeneralPresenter.I.PresentQuickReference ();
				}
			);

			MenuInstance.GetMenuInstance (
				menuOptionsNull,
				"Download PDFs",
				(args) => {
					ViewStackManager.I.NavigateBack (false);

					Action<object[]> yesCallback = (o) => {
						ViewStackManager.I.NavigateBack (false);
						// OpenURL hands the link to the system, which may take the user out of the
						// app right after the dialog is popped.
						Application.OpenURL ("http://fendalorgames.com/games/apocrypha/");
					};

					Action<object[]> noCallback = (o) => {
						ViewStackManager.I.NavigateBack (false);
					};

					GeneralPresenter.I.PresentConfirmYesNo (
						"Go To Download Page", 
						"This will take you to the Apocrypha web site. The PDF files will be towards the bottom of the page." +
						 "\r\n\r\nWould you like to switch from the app and go there now?", 
						yesCallback, noCallback
					);
				}
			);

			MenuInstance.GetMenuInstance (
				menuOptionsNull,
				"Report a Bug",
				(args) => {
					// ReportBug does its own NavigateBack, so this handler does not pop the menu
					// itself.
					ReportBug ();
				}
			);

			MenuInstance.GetMenuInstance (
				menuOptionsNull,
				"Logout",
				(args) => {
					ViewStackManager.I.NavigateBack (false);

					Action<object[]> yesCallback = (o) => {
						ViewStackManager.I.NavigateBack (false);
						// Sign-out order: end the Firebase session, clear the app's current user,
						// then overwrite the stored user id and email so a relaunch does not pick
						// up the old user.
						FirebaseAuth auth = FirebaseAuth.DefaultInstance;

						auth.SignOut ();
						AppManager.I.SetCurrentUser (null);

						// The id is set to the DEFAULTUSER placeholder and the stored email is
						// emptied, which also blanks the email label the next time PostPresent
						// runs.
						PlayerPrefs.SetString ("APOC_userId", "DEFAULTUSER");
						PlayerPrefs.SetString ("APOC_validatedUserEmail", string.Empty);
						// Save writes the prefs to disk now instead of waiting for a normal quit.
						PlayerPrefs.Save ();
						// A further pop runs after the dialog's pop, then the stack is cleared
						// outright, so no earlier view remains when the main UI is hidden and the
						// start screen is shown.
						ViewStackManager.I.NavigateBack (false);
						ViewStackManager.I.ViewStack.Clear ();
						MainPresenter.I.HideMain ();
						GeneralPresenter.I.PresentStart ();
					};

					Action<object[]> noCallback = (o) => {
						ViewStackManager.I.NavigateBack (false);
					};

					GeneralPresenter.I.PresentConfirmYesNo (
						"Log Out?", 
						"To log back in and use the Apocrypha Companion App you will need to have an active internet connection." +
						 "\r\n\r\nAre you sure you want to log out?", 
						yesCallback, noCallback
					);
				}
			);

			// post present
			PostPresent ();
		}

		/// <summary>
		/// Search variant: no help or download-data options, only quick reference, PDFs and bug
		/// report.
		/// </summary>
		public void PresentGenericSearchScreen ()
		{
			// base presentation
			Present ();

			// setup options
			MenuInstance.GetMenuInstance (
				menuOptionsNull,
				"Quick Reference",
				(args) => {
					ViewStackManager.I.NavigateBack (false);
					GeneralPresenter.I.PresentQuickReference ();
				}
			);

			MenuInstance.GetMenuInstance (
				menuOptionsNull,
				"Download PDFs",
				(args) => {
					ViewStackManager.I.NavigateBack (false);

					Action<object[]> yesCallback = (o) => {
						ViewStackManager.I.NavigateBack (false);
						Application.OpenURL ("http://fendalorgames.com/games/apocrypha/");
					};

					Action<object[]> noCallback = (o) => {
						ViewStackManager.I.NavigateBack (false);
					};

					GeneralPresenter.I.PresentConfirmYesNo (
						"Go To Download Page", 
						"This will take you to the Apocrypha web site. The PDF files will be towards the bottom of the page." +
						 "\r\n\r\nWould you like to switch from the app and go there now?", 
						yesCallback, noCallback
					);
				}
			);

			MenuInstance.GetMenuInstance (
				menuOptionsNull,
				"Report a Bug",
				(args) => {
					ReportBug ();
				}
			);

			// post present
			PostPresent ();
		}

		/// <summary>
		/// The three shared options plus a help entry that opens the all-groups view's help.
		/// </summary>
		public void PresentAllPlayGroupsScreen ()
		{
			// base presentation
			Present ();

			// setup options
			MenuInstance.GetMenuInstance (
				menuOptionsNull,
				"See Help",
				(args) => {
					ViewStackManager.I.NavigateBack (false);
					PlayPresenter.I.allGroupsView.BaseHelpView.Present ();
				}
			);

			MenuInstance.GetMenuInstance (
				menuOptionsNull,
				"Quick Reference",
				(args) => {
					ViewStackManager.I.NavigateBack (false);
					GeneralPresenter.I.PresentQuickReference ();
				}
			);

			MenuInstance.GetMenuInstance (
				menuOptionsNull,
				"Download PDFs",
				(args) => {
					ViewStackManager.I.NavigateBack (false);

					Action<object[]> yesCallback = (o) => {
						ViewStackManager.I.NavigateBack (false);
						Application.OpenURL ("http://fendalorgames.com/games/apocrypha/");
					};

					Action<object[]> noCallback = (o) => {
						ViewStackManager.I.NavigateBack (false);
					};

					GeneralPresenter.I.PresentConfirmYesNo (
						"Go To Download Page", 
						"This will take you to the Apocrypha web site. The PDF files will be towards the bottom of the page." +
						 "\r\n\r\nWould you like to switch from the app and go there now?", 
						yesCallback, noCallback
					);
				}
			);

			MenuInstance.GetMenuInstance (
				menuOptionsNull,
				"Report a Bug",
				(args) => {
					ReportBug ();
				}
			);

			// post present
			PostPresent ();
		}

		/// <summary>
		/// Same layout as the all-groups menu, but help opens the single group view's help.
		/// </summary>
		public void PresentPlayGroupScreen ()
		{
			// base presentation
			Present ();

			// setup options
			MenuInstance.GetMenuInstance (
				menuOptionsNull,
				"See Help",
				(args) => {
					ViewStackManager.I.NavigateBack (false);
					PlayPresenter.I.groupView.BaseHelpView.Present ();
				}
			);

			MenuInstance.GetMenuInstance (
				menuOptionsNull,
				"Quick Reference",
				(args) => {
					ViewStackManager.I.NavigateBack (false);
					GeneralPresenter.I.PresentQuickReference ();
				}
			);

			MenuInstance.GetMenuInstance (
				menuOptionsNull,
				"Download PDFs",
				(args) => {
					ViewStackManager.I.NavigateBack (false);

					Action<object[]> yesCallback = (o) => {
						ViewStackManager.I.NavigateBack (false);
						Application.OpenURL ("http://fendalorgames.com/games/apocrypha/");
					};

					Action<object[]> noCallback = (o) => {
						ViewStackManager.I.NavigateBack (false);
					};

					GeneralPresenter.I.PresentConfirmYesNo (
						"Go To Download Page", 
						"This will take you to the Apocrypha web site. The PDF files will be towards the bottom of the page." +
						 "\r\n\r\nWould you like to switch from the app and go there now?", 
						yesCallback, noCallback
					);
				}
			);

			MenuInstance.GetMenuInstance (
				menuOptionsNull,
				"Report a Bug",
				(args) => {
					ReportBug ();
				}
			);

			// post present
			PostPresent ();
		}

		/// <summary>
		/// Same layout again, with help opening playerSaintView's help.
		/// </summary>
		public void PresentPlayerSaintScreen ()
		{
			// base presentation
			Present ();

			// setup options
			MenuInstance.GetMenuInstance (
				menuOptionsNull,
				"See Help",
				(args) => {
					ViewStackManager.I.NavigateBack (false);
					PlayPresenter.I.playerSaintView.BaseHelpView.Present ();
				}
			);

			MenuInstance.GetMenuInstance (
				menuOptionsNull,
				"Quick Reference",
				(args) => {
					ViewStackManager.I.NavigateBack (false);
					GeneralPresenter.I.PresentQuickReference ();
				}
			);

			MenuInstance.GetMenuInstance (
				menuOptionsNull,
				"Download PDFs",
				(args) => {
					ViewStackManager.I.NavigateBack (false);

					Action<object[]> yesCallback = (o) => {
						ViewStackManager.I.NavigateBack (false);
						Application.OpenURL ("http://fendalorgames.com/games/apocrypha/");
					};

					Action<object[]> noCallback = (o) => {
						ViewStackManager.I.NavigateBack (false);
					};

					GeneralPresenter.I.PresentConfirmYesNo (
						"Go To Download Page", 
						"This will take you to the Apocrypha web site. The PDF files will be towards the bottom of the page." +
						 "\r\n\r\nWould you like to switch from the app and go there now?", 
						yesCallback, noCallback
					);
				}
			);

			MenuInstance.GetMenuInstance (
				menuOptionsNull,
				"Report a Bug",
				(args) => {
					ReportBug ();
				}
			);

			// post present
			PostPresent ();
		}

		/// <summary>
		/// Help here comes from the card examine view on GeneralPresenter rather than from
		/// PlayPresenter.
		/// </summary>
		public void PresentCardExamineScreen ()
		{
			// base presentation
			Present ();

			// setup options
			MenuInstance.GetMenuInstance (
				menuOptionsNull,
				"See Help",
				(args) => {
					ViewStackManager.I.NavigateBack (false);
					GeneralPresenter.I.cardExamineView.BaseHelpView.Present ();
				}
			);

			MenuInstance.GetMenuInstance (
				menuOptionsNull,
				"Quick Reference",
				(args) => {
					ViewStackManager.I.NavigateBack (false);
					GeneralPresenter.I.PresentQuickReference ();
				}
			);

			MenuInstance.GetMenuInstance (
				menuOptionsNull,
				"Download PDFs",
				(args) => {
					ViewStackManager.I.NavigateBack (false);

					Action<object[]> yesCallback = (o) => {
						ViewStackManager.I.NavigateBack (false);
						Application.OpenURL ("http://fendalorgames.com/games/apocrypha/");
					};

					Action<object[]> noCallback = (o) => {
						ViewStackManager.I.NavigateBack (false);
					};

					GeneralPresenter.I.PresentConfirmYesNo (
						"Go To Download Page", 
						"This will take you to the Apocrypha web site. The PDF files will be towards the bottom of the page." +
						 "\r\n\r\nWould you like to switch from the app and go there now?", 
						yesCallback, noCallback
					);
				}
			);

			MenuInstance.GetMenuInstance (
				menuOptionsNull,
				"Report a Bug",
				(args) => {
					ReportBug ();
				}
			);

			// post present
			PostPresent ();
		}

		/// <summary>
		/// Offers only the bug report option.
		/// </summary>
		public void PresentQuickReferenceScreen ()
		{
			// base presentation
			Present ();

			// setup options
			MenuInstance.GetMenuInstance (
				menuOptionsNull,
				"Report a Bug",
				(args) => {
					ReportBug ();
				}
			);

			// post present
			PostPresent ();
		}

		#endregion
		#region helpers

		/// <summary>
		/// Shared by every screen's bug option: pops the menu, asks for confirmation, and on yes
		/// builds a mailto link carrying the platform and build id for the system mail client to
		/// open.
		/// </summary>
		private void ReportBug ()
		{
			ViewStackManager.I.NavigateBack (false);

			Action<object[]> yesCallback = (o) => {
				ViewStackManager.I.NavigateBack (false);

				string platform = "Unknown";
				// The platform text pairs the runtime platform with the app's display type:
				// Portrait is reported as handheld and PortraitLarge as tablet. Any other pairing,
				// the editor included, stays Unknown.
				if (Application.platform == RuntimePlatform.Android && AppManager.I.displayType == DisplayType.Portrait) {
					platform = "Android Handheld Device";
				}
				else if (Application.platform == RuntimePlatform.Android && AppManager.I.displayType == DisplayType.PortraitLarge) {
					platform = "Android Tablet Device";
				}
				else if (Application.platform == RuntimePlatform.IPhonePlayer && AppManager.I.displayType == DisplayType.Portrait) {
					platform = "iOS Handheld Device";
				}
				else if (Application.platform == RuntimePlatform.IPhonePlayer && AppManager.I.displayType == DisplayType.PortraitLarge) {
					platform = "iOS Tablet Device";
				}
				else if (Application.platform == RuntimePlatform.OSXPlayer) {
					platform = "OSX Computer";
				}
				else if (Application.platform == RuntimePlatform.WindowsPlayer) {
					platform = "Windows Computer";
				}

				// The build id is read from a prefab under Resources each time; a missing prefab
				// or component throws here and no mail link is opened.
				string buildId = Resources.Load<GameObject> ("Settings/Version Info").GetComponent<VersionInfo> ().buildId;
				string email = "mailto:support@fendalorgames.com?subject=Apocrypha Companion App Bug PLEASE REPLACE&body=PLATFORM: " + platform + "    BUILD ID: " + buildId;
				// Only spaces are percent-encoded and other characters pass through unchanged; for
				// example "BUILD ID: 42" becomes "BUILD%20ID:%2042".
				email = email.Replace (" ", "%20");

				Application.OpenURL (email);
			};

			Action<object[]> noCallback = (o) => {
				ViewStackManager.I.NavigateBack (false);
			};

			// Unlike the other confirmations, this call passes an extra trailing null argument.
			GeneralPresenter.I.PresentConfirmYesNo (
				"Report a Bug?", 
				"We want to make sure you have the best app experience possible. If you find something wrong in the content, or if the app behaves in an unexpected way please let us know." +
				 "\r\n\r\nIf you send us an email, please write a descriptive subject line, then tell us what you experienced, and how to reproduce it if possible." +
				 "\r\n\r\nWould you like to email us a bug?", 
				yesCallback, noCallback, null
			);
		}

		/// <summary>
		/// Must run after the GetMenuInstance calls: it refreshes the labels, moves the line below
		/// the newly added rows, then plays the slide-in.
		/// </summary>
		private void PostPresent ()
		{
			// set version string
			VersionInfo vinfo = Resources.Load<VersionInfo> ("Settings/Version Info");
			// The version label is two lines, the app name and then "v" with the build id; the
			// email label below shows the stored validated email passed through
			// LimitWithElipsesBeginning(25).
			appInfoText.text = string.Format ("Apocrypha Companion App\r\nv {0}", vinfo.buildId);

			// reset last menu option position
			horzLineNull.SetAsLastSibling ();

			// user email text
			userEmailText.text = PlayerPrefs.GetString ("APOC_validatedUserEmail", string.Empty).LimitWithElipsesBeginning (25);

			// kill any previous sequences
			if (_seq != null) {
				// Killing the old sequence stops its pending callbacks, such as a HideAnim pop
				// that has not fired yet.
				_seq.Kill ();
			}

			// setup quick sequence
			_seq = DOTween.Sequence ();
			// 0.33 seconds is used for the slide, the fade and the wait, so all three end
			// together.
			float animDur = 0.33f;

			// initalize (first frame)
			_seq.AppendCallback (() => {
				// The first callback snaps the panel to x 450 and the background to transparent,
				// and hides the main menu button until Reset shows it again.
				MainPresenter.I.mainView.menuButton.gameObject.SetActive (false);
				shiftNull.anchoredPosition = new Vector2 (450f, 0f);
				backgroundButton.CanvasGroup ().alpha = 0f;
			});

			// animate in (second frame)
			_seq.AppendCallback (() => {
				// The tweens start inside a callback, so they run on their own while the
				// sequence's interval waits out the same duration.
				shiftNull.DOAnchorPos (Vector2.zero, animDur);
				backgroundButton.CanvasGroup ().DOFade (1f, animDur);
			});

			// wait out animations
			_seq.AppendInterval (animDur);

			// third frame (anything we want to activate when complete)
			_seq.AppendCallback (() => {});
		}

		/// <summary>
		/// Returns the view to its hidden state: shows the menu button again, returns every row to
		/// the pool, stops the animation and snaps the panel and background to their hidden values
		/// before the base reset.
		/// </summary>
		public override void Reset (bool hide = true)
		{
			MainPresenter.I.mainView.menuButton.gameObject.SetActive (true);

			// recycle existing options
			foreach (MenuInstance mi in menuOptionsNull.GetComponentsInChildren<MenuInstance>()) {
				// GetComponentsInChildren returns an array, so recycling rows during the loop does
				// not disturb the iteration.
				PoolManager.I.Recycle (mi);
			}

			// kill any previous sequences
			if (_seq != null) {
				_seq.Kill ();
			}

			// These are the same hidden values the first frame of PostPresent sets, so the next
			// present starts from a consistent state.
			shiftNull.anchoredPosition = new Vector2 (450f, 0f);
			backgroundButton.CanvasGroup ().alpha = 0f;

			base.Reset (hide);
		}

		/// <summary>
		/// Animated close used by the background and back buttons: slides the panel back to x 450
		/// and fades the background out over 0.33 seconds, then pops the view.
		/// </summary>
		public void HideAnim ()
		{
			// kill any previous sequences
			if (_seq != null) {
				_seq.Kill ();
			}

			// setup quick sequence
			_seq = DOTween.Sequence ();
			float animDur = 0.33f;

			// animate out
			_seq.AppendCallback (() => {
				shiftNull.DOAnchorPos (new Vector2 (450f, 0f), animDur);
				backgroundButton.CanvasGroup ().DOFade (0f, animDur);
			});

			// wait out animations
			_seq.AppendInterval (animDur);
			_seq.AppendCallback (() => {
				// The pop waits for the interval; a second tap during the animation kills this
				// sequence and starts a new one, so only the newest sequence pops.
				ViewStackManager.I.NavigateBack (false);
			});
		}

		#endregion
	}
}
