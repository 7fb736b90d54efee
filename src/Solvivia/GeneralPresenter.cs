/*
 * Central presenter for the account, confirmation, overlay, card gallery, card examine, quick
 * reference and menu screens of the main canvas. Awake binds each view field by hierarchy path and
 * publishes the first instance through I; InitializeViews then hands every view this presenter and
 * resets it. Most Present methods draw nothing directly: they build a show delegate and a hide
 * delegate and pass both, with a view type, to ViewStackManager, and the hide delegate calls the
 * matching Hide method. PresentStart and the overlay methods act on their views at once instead,
 * without the view stack.
 */
using UnityEngine;
using UnityEngine.UI;
using UniRx;
using UniRx.Triggers;
using System;
using DG.Tweening;
using Firebase;
using Firebase.Database;
using Firebase.Auth;
using Newtonsoft.Json;

namespace ZALDELIA.Solvivia {
	public class GeneralPresenter : BasePresenter {
		public BackgroundView backgroundView;
		public StartView startView;
		public CreateAccountView createAccountView;
		public LoginView loginView;
		public ForgotLoginView forgotLoginView;
		public OverlayView overlayView;
		public ConfirmView confirmView;
		public GenericSearchView genericSearchView;
		/// <summary>
		/// This list sits inside the generic search view and is found by its own path. It is not
		/// part of InitializeViews; PresentCardGallery fills it the first time it runs.
		/// </summary>
		public CardListView genericSearchListView;
		public CardExamineView cardExamineView;
		public MenuView menuView;
		public QuickReferenceView quickReferenceView;

		private static GeneralPresenter _instance = null; public static GeneralPresenter I { get { return _instance; } }
		
		public GeneralPresenter() {}

		public void Awake() {
			if (_instance == null) {
				_instance = this;
			}
			
			// GameObject.Find matches only active objects, and a path that is not found makes
			// GetComponent fail with a NullReferenceException, so every path must exist and be
			// active when Awake runs.
			backgroundView = GameObject.Find("/Main Canvas/Background View").GetComponent<BackgroundView>();
			startView = GameObject.Find("/Main Canvas/Start View").GetComponent<StartView>();
			createAccountView = GameObject.Find("/Main Canvas/Create Account View").GetComponent<CreateAccountView>();
			loginView = GameObject.Find("/Main Canvas/Login View").GetComponent<LoginView>();
			forgotLoginView = GameObject.Find("/Main Canvas/Forgot Login View").GetComponent<ForgotLoginView>();
			overlayView = GameObject.Find("/Main Canvas/Overlay View").GetComponent<OverlayView>();
			confirmView = GameObject.Find("/Main Canvas/Confirm View").GetComponent<ConfirmView>();
			genericSearchView = GameObject.Find("/Main Canvas/Generic Search View").GetComponent<GenericSearchView>();
			genericSearchListView = GameObject.Find("/Main Canvas/Generic Search View/Layout/ScrollRect null").GetComponent<CardListView>();
			cardExamineView = GameObject.Find("/Main Canvas/Card Examine View").GetComponent<CardExamineView>();
			menuView = GameObject.Find("/Main Canvas/Menu View").GetComponent<MenuView>();
			quickReferenceView = GameObject.Find("/Main Canvas/Quick Reference View").GetComponent<QuickReferenceView>();
		}

		/// <summary>
		/// Every Initialize runs before any Reset, and each view is then reset with true;
		/// genericSearchListView takes part in neither pass.
		/// </summary>
		public override void InitializeViews() {
			backgroundView.Initialize(this);
			startView.Initialize(this);
			createAccountView.Initialize(this);
			loginView.Initialize(this);
			forgotLoginView.Initialize(this);
			overlayView.Initialize(this);
			confirmView.Initialize(this);
			genericSearchView.Initialize(this);
			cardExamineView.Initialize(this);
			menuView.Initialize(this);
			quickReferenceView.Initialize(this);
			
			backgroundView.Reset(true);
			startView.Reset(true);
			createAccountView.Reset(true);
			loginView.Reset(true);
			forgotLoginView.Reset(true);
			overlayView.Reset(true);
			confirmView.Reset(true);
			genericSearchView.Reset(true);
			cardExamineView.Reset(true);
			menuView.Reset(true);
			quickReferenceView.Reset(true);
		}
		
		// *** ConfirmView *** //
		public void PresentMessageOk(string title, string message, Action<object[]> okAction = null) {
			// The delegate captures title, message and the callbacks, so the same confirm content
			// is rebuilt whenever it runs, with Present called before InitializeConfirm.
			Action<object[]> presentationAction = delegate(object[] o) {
				I.confirmView.Present();
				// The Ok type forwards only okAction; the no action and both overrides are passed
				// as null.
				I.confirmView.InitializeConfirm(this, ConfirmType.Ok, title, message, okAction, null, null, null);
			};
			Action<object[]> hideAction = delegate(object[] o) {
				this.HideConfirm();
			};
			
			ViewStackManager.I.AddToViewStackAndShow(AppManager.ViewTypeGeneral, this, presentationAction, hideAction, false, true);
		}
		
		/// <summary>
		/// Same flow as PresentMessageOk, except that yesAction, noAction, yesOverride and
		/// noOverride are all forwarded, and ConfirmView decides how it uses them.
		/// </summary>
		public void PresentConfirmYesNo(string title, string message, Action<object[]> yesAction = null, Action<object[]> noAction = null, object yesOverride = null, object noOverride = null) {
			Action<object[]> presentationAction = delegate(object[] o) {
				I.confirmView.Present();
				I.confirmView.InitializeConfirm(this, ConfirmType.YesNo, title, message, yesAction, noAction, yesOverride, noOverride);
			};
			Action<object[]> hideAction = delegate(object[] o) {
				this.HideConfirm();
			};
			
			ViewStackManager.I.AddToViewStackAndShow(AppManager.ViewTypeGeneral, this, presentationAction, hideAction, false, true);
		}
		
		/// <summary>
		/// Identical to PresentConfirmYesNo apart from ConfirmType.YesNoCancel; there is no
		/// separate cancel callback, so only the yes and no actions reach the view.
		/// </summary>
		public void PresentConfirmYesNoCancel(string title, string message, Action<object[]> yesAction = null, Action<object[]> noAction = null, object yesOverride = null, object noOverride = null) {
			Action<object[]> presentationAction = delegate(object[] o) {
				I.confirmView.Present();
				I.confirmView.InitializeConfirm(this, ConfirmType.YesNoCancel, title, message, yesAction, noAction, yesOverride, noOverride);
			};
			Action<object[]> hideAction = delegate(object[] o) {
				this.HideConfirm();
			};
			
			ViewStackManager.I.AddToViewStackAndShow(AppManager.ViewTypeGeneral, this, presentationAction, hideAction, false, true);
		}
		
		public void HideConfirm() {
			I.confirmView.Reset(true);
		}
		
		
		// *** StartView *** //
		public void PresentStart() {
			// Shown directly rather than through ViewStackManager, so nothing is pushed and
			// HideStart must be called to remove it; HideStart leaves the background view as it
			// is.
			backgroundView.Present();
			startView.Present();
		}
		
		public void HideStart() {
			startView.Reset(true);
		}
		
		
		// *** CreateAccountView *** //
		public void PresentCreateAccount() {
			Action<object[]> presentationAction = delegate(object[] o) {
				I.createAccountView.Present();
			};
			Action<object[]> hideAction = delegate(object[] o) {
				this.HideCreateAccount();
			};
			
			ViewStackManager.I.AddToViewStackAndShow(AppManager.ViewTypeCreateAccount, this, presentationAction, hideAction, false, true);
		}
		
		public void HideCreateAccount() {
			I.createAccountView.Reset(true);
		}
		
		
		// *** LoginView *** //
		public void PresentLogin() {
			Action<object[]> presentationAction = delegate(object[] o) {
				I.loginView.Present();
			};
			Action<object[]> hideAction = delegate(object[] o) {
				this.HideLogin();
			};
			
			ViewStackManager.I.AddToViewStackAndShow(AppManager.ViewTypeLogin, this, presentationAction, hideAction, false, true);
		}
		
		public void HideLogin() {
			I.loginView.Reset(true);
		}
		
		
		// *** ForgotLoginView *** //
		public void PresentForgotLogin() {
			Action<object[]> presentationAction = delegate(object[] o) {
				I.forgotLoginView.Present();
			};
			Action<object[]> hideAction = delegate(object[] o) {
				this.HideForgotLogin();
			};
			
			// Forgot login is pushed as ViewTypeGeneral rather than a dedicated view type.
			ViewStackManager.I.AddToViewStackAndShow(AppManager.ViewTypeGeneral, this, presentationAction, hideAction, false, true);
		}
		
		public void HideForgotLogin() {
			I.forgotLoginView.Reset(true);
		}
		
		
		// *** OverlayView *** //
		public void PresentOverlay(string message, bool canDismiss = false) {
			// One view serves two text modes. With canDismiss true, only interactMessageText shows
			// and a tap on the background closes the overlay. With false, the loading text and
			// wheel show and the background ignores taps. The progress widgets are hidden in both
			// modes.
			overlayView.Present();
			
			if (canDismiss) {
				overlayView.loadingMessageText.gameObject.SetActive(false);
				overlayView.loadingWheelImage.gameObject.SetActive(false);
				
				overlayView.loadingImage.gameObject.SetActive(false);
				overlayView.loadingGreyImage.gameObject.SetActive(false);
				overlayView.loadPercentText.gameObject.SetActive(false);
				
				overlayView.interactMessageText.gameObject.SetActive(true);
				overlayView.interactMessageText.text = message;
				
				overlayView.backgroundButton.onClick.SetListener(() => { HideOverlay(); });
			} else {
				overlayView.interactMessageText.gameObject.SetActive(false);
				overlayView.loadingImage.gameObject.SetActive(false);
				overlayView.loadingGreyImage.gameObject.SetActive(false);
				overlayView.loadPercentText.gameObject.SetActive(false);
				
				overlayView.loadingMessageText.gameObject.SetActive(true);
				overlayView.loadingWheelImage.gameObject.SetActive(true);
				overlayView.loadingMessageText.text = message;
				// RemoveAllListeners drops runtime listeners, so a handler left by an earlier
				// dismissable call cannot close this loading overlay.
				overlayView.backgroundButton.onClick.RemoveAllListeners();
			}
		}
		
		/// <summary>
		/// Writes only loadingMessageText, which is visible after PresentOverlay with canDismiss
		/// false or after PresentLoadingOverlay; in the dismissable mode the new text is not seen.
		/// </summary>
		public void UpdateOverlay(string message) {
			overlayView.loadingMessageText.text = message;
		}
		
		/// <summary>
		/// In progress mode, the text, two fill images and a percent label show, and the wheel and
		/// interact text are hidden. percentage is used as a 0 to 1 fill amount, while
		/// percentageStr is displayed as given, so the caller formats it.
		/// </summary>
		public void PresentLoadingOverlay(string message, float percentage, string percentageStr) {
			overlayView.Present();

			overlayView.interactMessageText.gameObject.SetActive(false);
			overlayView.loadingWheelImage.gameObject.SetActive(false);
			
			overlayView.loadingMessageText.gameObject.SetActive(true);
			overlayView.loadingMessageText.text = message;
			
			overlayView.loadingImage.gameObject.SetActive(true);
			overlayView.loadingGreyImage.gameObject.SetActive(true);
			overlayView.loadPercentText.gameObject.SetActive(true);
			
			overlayView.loadingImage.fillAmount = percentage;
			// The grey image fills the remainder. For example, at percentage 0.25 the main image
			// fills 0.25 and the grey image 0.75.
			overlayView.loadingGreyImage.fillAmount = 1.0f - percentage;
			overlayView.loadPercentText.text = percentageStr;
			
			overlayView.backgroundButton.onClick.RemoveAllListeners();
		}
		
		/// <summary>
		/// Changes values only and toggles no widgets, so PresentLoadingOverlay must already have
		/// set up the progress mode.
		/// </summary>
		public void UpdateLoadingOverlay(string message, float percentage, string percentageStr) {
			overlayView.loadingMessageText.text = message;
			
			overlayView.loadingImage.fillAmount = percentage;
			overlayView.loadingGreyImage.fillAmount = 1.0f - percentage;
			overlayView.loadPercentText.text = percentageStr;
		}
		
		public void HideOverlay() {
			overlayView.Reset(true);
		}
		
		
		// *** CardGalleryView *** //
		public void PresentCardGallery() {
			// The list is filled once from ContentManager's allCardsRC, with PresentCardExamine
			// handed over as its callback; the search view is presented before the list is
			// initialized. Later calls skip this block while Populated stays true.
			if (!I.genericSearchListView.Populated) {
				I.genericSearchView.Present();
				
				I.genericSearchListView.InitializeCardListView(this, ContentManager.I.allCardsRC, "Card", CardInstanceType.None,
				   I.PresentCardExamine, false
				);
			}
			
			// The header text, sprite and collapse button are set inside the delegate, so they are
			// applied on every show, after Present.
			Action<object[]> presentationAction = delegate(object[] o) {
				I.backgroundView.Present();
				I.genericSearchView.Present();
				I.genericSearchView.messageText.text = "View any card.";
				I.genericSearchView.headerImage.sprite = ContentManager.I.CardGallerySprite;
				I.genericSearchView.collapseButton.gameObject.SetActive(true);
			};
			Action<object[]> hideAction = delegate(object[] o) {
				this.HideCardGallery();
			};
			
			ViewStackManager.I.AddToViewStackAndShow(AppManager.ViewTypeCardGallery, this, presentationAction, hideAction, false, true);
		}
		
		/// <summary>
		/// Resets the search view with true and its list with false, and clears
		/// AppManager.CurrentCard so no card stays selected after the gallery closes.
		/// </summary>
		public void HideCardGallery() {
			I.genericSearchView.Reset(true);
			I.genericSearchListView.Reset(false);
			AppManager.CurrentCard = null;
		}


		// *** CardExamineView *** //
		public void PresentCardExamine() {
			Action<object[]> presentationAction = delegate(object[] o) {
				I.cardExamineView.Present();
			};
			Action<object[]> hideAction = delegate(object[] o) {
				this.HideCardExamine();
			};
			
			ViewStackManager.I.AddToViewStackAndShow(AppManager.ViewTypeCardExamine, this, presentationAction, hideAction, false, true);
		}
		
		public void HideCardExamine() {
			cardExamineView.Reset(true);
		}
		
		
		// *** QuickReferenceView *** //
		public void PresentQuickReference() {
			Action<object[]> presentationAction = delegate(object[] o) {
				I.quickReferenceView.Present();
			};
			Action<object[]> hideAction = delegate(object[] o) {
				this.HideQuickReference();
			};
			
			ViewStackManager.I.AddToViewStackAndShow(AppManager.ViewTypeQuickReference, this, presentationAction, hideAction, false, true);
		}
		
		public void HideQuickReference() {
			quickReferenceView.Reset(true);
		}
		
		
		// *** MenuView *** //
		public void PresentMainScreenMenu() {
			// Every menu variant has this shape: it pushes ViewTypeGeneral, shows one screen of
			// the single menuView, and resets the whole menuView on hide.
			Action<object[]> presentationAction = delegate(object[] o) {
				menuView.PresentMainScreen();
			};
			Action<object[]> hideAction = delegate(object[] o) {
				menuView.Reset(true);
			};
			
			ViewStackManager.I.AddToViewStackAndShow(AppManager.ViewTypeGeneral, this, presentationAction, hideAction, false, true);
		}
		public void PresentGenericSearchScreenMenu() {
			Action<object[]> presentationAction = delegate(object[] o) {
				menuView.PresentGenericSearchScreen();
			};
			Action<object[]> hideAction = delegate(object[] o) {
				menuView.Reset(true);
			};
			
			ViewStackManager.I.AddToViewStackAndShow(AppManager.ViewTypeGeneral, this, presentationAction, hideAction, false, true);
		}
		public void PresentAllPlayGroupsScreensMenu() {
			Action<object[]> presentationAction = delegate(object[] o) {
				menuView.PresentAllPlayGroupsScreen();
			};
			Action<object[]> hideAction = delegate(object[] o) {
				menuView.Reset(true);
			};
			
			ViewStackManager.I.AddToViewStackAndShow(AppManager.ViewTypeGeneral, this, presentationAction, hideAction, false, true);
		}
		public void PresentPlayGroupScreensMenu() {
			Action<object[]> presentationAction = delegate(object[] o) {
				menuView.PresentPlayGroupScreen();
			};
			Action<object[]> hideAction = delegate(object[] o) {
				menuView.Reset(true);
			};
			
			ViewStackManager.I.AddToViewStackAndShow(AppManager.ViewTypeGeneral, this, presentationAction, hideAction, false, true);
		}
		public void PresentPlayerSaintMenu() {
			Action<object[]> presentationAction = delegate(object[] o) {
				menuView.PresentPlayerSaintScreen();
			};
			Action<object[]> hideAction = delegate(object[] o) {
				menuView.Reset(true);
			};
			
			ViewStackManager.I.AddToViewStackAndShow(AppManager.ViewTypeGeneral, this, presentationAction, hideAction, false, true);
		}
		public void PresentCardExamineMenu() {
			Action<object[]> presentationAction = delegate(object[] o) {
				menuView.PresentCardExamineScreen();
			};
			Action<object[]> hideAction = delegate(object[] o) {
				menuView.Reset(true);
			};
			
			ViewStackManager.I.AddToViewStackAndShow(AppManager.ViewTypeGeneral, this, presentationAction, hideAction, false, true);
		}
		public void PresentQuickReferenceScreenMenu() {
			Action<object[]> presentationAction = delegate(object[] o) {
				menuView.PresentQuickReferenceScreen();
			};
			Action<object[]> hideAction = delegate(object[] o) {
				menuView.Reset(true);
			};
			
			ViewStackManager.I.AddToViewStackAndShow(AppManager.ViewTypeGeneral, this, presentationAction, hideAction, false, true);
		}
		
		
	}
}
