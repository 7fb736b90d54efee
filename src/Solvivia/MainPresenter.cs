/*
 * Presenter for the single main view: Awake binds it by path and registers the first instance as
 * I, InitializeViews initializes and resets it, and PresentMain pushes it through
 * ViewStackManager.
 */
using UnityEngine;
using UnityEngine.UI;
using UniRx;
using UniRx.Triggers;
using System;
using DG.Tweening;

namespace ZALDELIA.Solvivia {
	public class MainPresenter : BasePresenter {
		public MainView mainView;

		private static MainPresenter _instance = null; public static MainPresenter I { get { return _instance; } }
		
		public MainPresenter() {}

		public void Awake() {
			if (_instance == null) {
				_instance = this;
			}
			
			mainView = GameObject.Find("/Main Canvas/Main View").GetComponent<MainView>();
		}

		public override void InitializeViews() {
			mainView.Initialize(this);
			
			mainView.Reset(true);
		}
		
		public void PresentMain() {
			Action<object[]> presentationAction = delegate(object[] o) {
				GeneralPresenter.I.backgroundView.Present();
				mainView.Present();
				mainView.Refresh();

				// GetInt returns 0 when the help key has never been stored, so help is forced on
				// until something saves a nonzero value.
				if (PlayerPrefs.GetInt(I.mainView.BaseHelpView.helpKey, 0) == 0) {
					I.mainView.BaseHelpView.ForceOn();
				}
			};
			// The hide delegate is empty, so the view stack's hide step leaves the main view as it
			// is; HideMain is what resets it.
			Action<object[]> hideAction = delegate(object[] o) {
			};
			
			ViewStackManager.I.AddToViewStackAndShow(AppManager.ViewTypeGeneral, this, presentationAction, hideAction, false, true);
		}
		
		public void HideMain() {
			mainView.Reset(true);
		}
	}
}
