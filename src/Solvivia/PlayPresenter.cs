/*
 * Drives the play-group screens and the search pickers for saints, chapters, missions and cards.
 * Awake finds its views at fixed paths under the main canvas, and InitializeViews initializes and
 * resets them. Each Present method binds its list to a data collection if that list is not yet
 * populated. It then hands ViewStackManager an onShow that presents the view, usually after the
 * background, and an onHide that calls the matching Hide method. That method resets view and list
 * and, for some screens, clears an AppManager selection.
 */
using UnityEngine;
using System.Linq;
using System;
using UniRx;
using TMPro;
using UnityEngine.UI;
using UnityEngine.Networking;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.EventSystems;
using LitJson;

namespace ZALDELIA.Solvivia
{
	public class PlayPresenter : BasePresenter
	{
		#region Singleton, Awake

		/// <summary>
		/// Set by the first PlayPresenter to run Awake; later instances do not replace it.
		/// </summary>
		static PlayPresenter _instance = null;

		public static PlayPresenter I
		{
			get
			{
				return _instance;
			}
		}

		public void Awake()
		{
			if (_instance == null)
			{
				_instance = this;
			}

			// GameObject.Find returns null when a path is missing, so a renamed or moved view
			// makes the following GetComponent throw.
			this.allGroupsView = GameObject.Find("/Main Canvas/All Groups View").GetComponent<AllGroupsView>();
			this.allGroupsListView = GameObject.Find("/Main Canvas/All Groups View/Groups null").GetComponent<BaseListView>();
			this.joinGroupView = GameObject.Find("/Main Canvas/Join Group View").GetComponent<JoinGroupView>();
			this.groupView = GameObject.Find("/Main Canvas/Group View").GetComponent<GroupView>();
			this.groupSaintsListView = GameObject.Find("/Main Canvas/Group View/Saints null").GetComponent<BaseListView>();
			this.editNameView = GameObject.Find("/Main Canvas/Edit Name View").GetComponent<EditNameView>();
			this.playerSaintView = GameObject.Find("/Main Canvas/Player Saint View").GetComponent<PlayerSaintView>();
			this.playerSaintCardsListView = GameObject.Find("/Main Canvas/Player Saint View/Cards null").GetComponent<CardListView>();
	}

		/// <summary>
		/// Each view receives this presenter before its first Reset. The list views are not touched
		/// here and are bound later by the Present methods.
		/// </summary>
		public override void InitializeViews()
		{
			this.allGroupsView.Initialize(this);
			this.joinGroupView.Initialize(this);
			this.groupView.Initialize(this);
			this.editNameView.Initialize(this);
			this.playerSaintView.Initialize(this);

			this.allGroupsView.Reset();
			this.joinGroupView.Reset();
			this.groupView.Reset();
			this.editNameView.Reset();
			this.playerSaintView.Reset();
		}

		#endregion


		public AllGroupsView allGroupsView;
		public BaseListView allGroupsListView;

		public JoinGroupView joinGroupView;

		public GroupView groupView;
		public BaseListView groupSaintsListView;

		public EditNameView editNameView;

		public PlayerSaintView playerSaintView;
		public CardListView playerSaintCardsListView;

		public void PresentAllGroups()
		{
			// Binding happens only while the list reports not populated, so visits with the list
			// still populated do not bind it again.
			if (!this.allGroupsListView.Populated)
			{
				this.allGroupsListView.InitializeListView(
					presenter:this, 
					rc:ContentManager.I.groupsRC, 
					prefabName:"Group"
				);
			}
			
			Action<object[]> onShow = delegate (object[] o) 
			{
				GeneralPresenter.I.backgroundView.Present();
				this.allGroupsView.Present();
			};

			Action<object[]> onHide = delegate (object[] o) 
			{
				this.HidePlayGroups();
			};

			ViewStackManager.I.AddToViewStackAndShow(
				viewType:AppManager.ViewTypeAllPlayGroups, 
				presenter:this, 
				onShow:onShow,
				onHide:onHide
			);
		}

		/// <summary>
		/// Runs through onHide from the view stack; the list is reset with false while the view
		/// gets its default Reset.
		/// </summary>
		public void HidePlayGroups()
		{
			this.allGroupsView.Reset();
			this.allGroupsListView.Reset(false);
		}

		public void PresentJoinGroup()
		{
			Action<object[]> onShow = delegate (object[] o) 
			{
				this.joinGroupView.Present();
			};

			Action<object[]> onHide = delegate (object[] o) 
			{
				this.HideJoinGroup();
			};

			ViewStackManager.I.AddToViewStackAndShow(
				viewType:AppManager.ViewTypeJoinGroup, 
				presenter:this, 
				onShow:onShow,
				onHide:onHide
			);
		}

		public void HideJoinGroup()
		{
			this.joinGroupView.Reset();
		}

		public void PresentGroup()
		{
			// Binds to the saints of AppManager.CurrentGroup, so that group must be set before any
			// call where the list still needs binding.
			if (!this.groupSaintsListView.Populated)
			{
				this.groupSaintsListView.InitializeListView(
					presenter:this, 
					rc:AppManager.CurrentGroup.PlayerSaintsRC, 
					prefabName:"Player Saint"
				);
			}
			
			Action<object[]> onShow = delegate (object[] o) 
			{
				GeneralPresenter.I.backgroundView.Present();
				this.groupView.Present();
			};

			Action<object[]> onHide = delegate (object[] o) 
			{
				this.HidePlayGroup();
			};

			ViewStackManager.I.AddToViewStackAndShow(
				viewType:AppManager.ViewTypePlayGroup, 
				presenter:this, 
				onShow:onShow,
				onHide:onHide
			);
		}

		public void HidePlayGroup()
		{
			this.groupView.Reset();
			this.groupSaintsListView.Reset(false);
		}

		public void PresentEditName()
		{
			Action<object[]> onShow = delegate (object[] o) 
			{
				this.editNameView.Present();
			};

			Action<object[]> onHide = delegate (object[] o) 
			{
				this.HideEditName();
			};

			ViewStackManager.I.AddToViewStackAndShow(
				viewType:AppManager.ViewTypeEditName, 
				presenter:this, 
				onShow:onShow,
				onHide:onHide
			);
		}

		public void HideEditName()
		{
			this.editNameView.Reset();
		}
		

		public void PresentSaint()
		{
			// PlayerSaintView is turned on before the card list is filled, so the list's layout is
			// active while items are created; its Present comes from onShow after the background,
			// so its first-run help is not left under the background.
			if (!this.playerSaintCardsListView.Populated)
			{
				this.playerSaintView.CanvasGroup().TurnOn();

				// Binds to AppManager.CurrentPlayerSaint's cards. HideSaint clears that selection,
				// so it must be chosen again before each visit that binds.
				this.playerSaintCardsListView.InitializeCardListView(
					this,
					AppManager.CurrentPlayerSaint.CardsRC,
					"Card",
					CardInstanceType.Collection,
					null,
					true
				);
			}
			
			Action<object[]> onShow = delegate (object[] o) 
			{
				GeneralPresenter.I.backgroundView.Present();
				this.playerSaintView.Present();
			};

			Action<object[]> onHide = delegate (object[] o) 
			{
				this.HideSaint();
			};

			ViewStackManager.I.AddToViewStackAndShow(
				viewType:AppManager.ViewTypePlayerSaint, 
				presenter:this, 
				onShow:onShow,
				onHide:onHide
			);
		}

		/// <summary>
		/// With CurrentPlayerSaint cleared, CardExamineView stops showing copy counts once this
		/// screen closes.
		/// </summary>
		public void HideSaint()
		{
			this.playerSaintView.Reset();
			this.playerSaintCardsListView.Reset(false);

			AppManager.CurrentPlayerSaint = null;
		}

		/// <summary>
		/// GeneralPresenter's search view and list are shared by the four pickers here; each picker
		/// binds its own collection and click handler only when the shared list reports not
		/// populated.
		/// </summary>
		public void PresentSaintListForAdd()
		{
			if (!GeneralPresenter.I.genericSearchListView.Populated)
			{
				// The search view is presented before the list is bound and filled, and again in
				// onShow after the background.
				GeneralPresenter.I.genericSearchView.Present();

				GeneralPresenter.I.genericSearchListView.InitializeListView(
					presenter:this,
					rc:ContentManager.I.cardSaints,
					prefabName:"Card",
					cardInstanceType:CardInstanceType.SelectingOther,
					onClick:groupView.SelectSaintForAdd 
				);
				GeneralPresenter.I.genericSearchListView.AsyncPopulate();
			}
			
			Action<object[]> onShow = delegate (object[] o) 
			{
				GeneralPresenter.I.backgroundView.Present();
				GeneralPresenter.I.genericSearchView.Present();

				// Message, header sprite and collapse button are set on every show because the
				// view is shared; only the card picker shows the collapse button.
				GeneralPresenter.I.genericSearchView.messageText.text = "Select a Saint card.";
				GeneralPresenter.I.genericSearchView.headerImage.sprite = ContentManager.I.CardSelectionSprite;
				GeneralPresenter.I.genericSearchView.collapseButton.gameObject.SetActive(false);
			};

			Action<object[]> onHide = delegate (object[] o) 
			{
				this.HideSaintList();
			};

			ViewStackManager.I.AddToViewStackAndShow(
				viewType:AppManager.ViewTypeGeneral, 
				presenter:this, 
				onShow:onShow,
				onHide:onHide
			);
		}

		/// <summary>
		/// Clears CurrentCard as well as resetting the shared search UI; the chapter and mission
		/// pickers leave CurrentCard alone.
		/// </summary>
		public void HideSaintList()
		{
			GeneralPresenter.I.genericSearchView.Reset();
			GeneralPresenter.I.genericSearchListView.Reset(false);

			AppManager.CurrentCard = null;
		}

		public void PresentChapterListForSelect()
		{
			if (!GeneralPresenter.I.genericSearchListView.Populated)
			{
				GeneralPresenter.I.genericSearchView.Present();

				GeneralPresenter.I.genericSearchListView.InitializeListView(
					presenter:this,
					rc:ContentManager.I.chapters,
					prefabName:"Chapter",
					cardInstanceType:null,
					onClick:groupView.SelectChapter 
				);
				GeneralPresenter.I.genericSearchListView.AsyncPopulate();
			}
			
			Action<object[]> onShow = delegate (object[] o) 
			{
				GeneralPresenter.I.backgroundView.Present();
				GeneralPresenter.I.genericSearchView.Present();

				GeneralPresenter.I.genericSearchView.messageText.text = "Select a chapter.";
				GeneralPresenter.I.genericSearchView.headerImage.sprite = ContentManager.I.CardSelectionSprite;
				GeneralPresenter.I.genericSearchView.collapseButton.gameObject.SetActive(false); 
			};

			Action<object[]> onHide = delegate (object[] o) 
			{
				this.HideChapterList();
			};

			ViewStackManager.I.AddToViewStackAndShow(
				viewType:AppManager.ViewTypeGeneral, 
				presenter:this, 
				onShow:onShow,
				onHide:onHide
			);
		}

		public void HideChapterList()
		{
			GeneralPresenter.I.genericSearchView.Reset();
			GeneralPresenter.I.genericSearchListView.Reset(false);
		}

		public void PresentMissionListForSelect()
		{
			if (!GeneralPresenter.I.genericSearchListView.Populated)
			{
				GeneralPresenter.I.genericSearchView.Present();

				// Keeps missions from the current chapter's package, then, among ids with an
				// underscore, only those containing _mission. abc_mission2 stays, abc_intro goes,
				// and abc stays. The query runs once when ToReactiveCollection copies it, so later
				// changes to cardMissions are not seen.
				GeneralPresenter.I.genericSearchListView.InitializeListView(
					presenter:this,
					rc:ContentManager.I.cardMissions
						.Where(brm => AppManager.CurrentChapter.Package().cardMissionJsonModels.Contains(brm.Data as CardJsonModel))
						.Where(brm => 
						{
							if ((brm as CardBaseRuntimeModel).CardId.Contains("_"))
							{
								return (brm as CardBaseRuntimeModel).CardId.Contains("_mission");
							}
							return true;
						})
						.ToReactiveCollection(), 
					prefabName:"Mission",
					cardInstanceType:CardInstanceType.SelectingOther,
					onClick:groupView.SelectMission 
				);
				GeneralPresenter.I.genericSearchListView.AsyncPopulate();
			}
			
			Action<object[]> onShow = delegate (object[] o) 
			{
				GeneralPresenter.I.backgroundView.Present();
				GeneralPresenter.I.genericSearchView.Present();

				// The message names the current chapter, so CurrentChapter must still be set each
				// time this picker is shown.
				GeneralPresenter.I.genericSearchView.messageText.text = string.Format("Select a mission in\r\n{0}", AppManager.CurrentChapter.DisplayName);
				GeneralPresenter.I.genericSearchView.headerImage.sprite = ContentManager.I.CardSelectionSprite;
				GeneralPresenter.I.genericSearchView.collapseButton.gameObject.SetActive(false); 
			};

			Action<object[]> onHide = delegate (object[] o) 
			{
				this.HideMissionList();
			};

			ViewStackManager.I.AddToViewStackAndShow(
				viewType:AppManager.ViewTypeGeneral, 
				presenter:this, 
				onShow:onShow,
				onHide:onHide
			);
		}

		public void HideMissionList()
		{
			GeneralPresenter.I.genericSearchView.Reset();
			GeneralPresenter.I.genericSearchListView.Reset(false);
		}

		/// <summary>
		/// Binds handCards through InitializeCardListView with no AsyncPopulate call, unlike the
		/// other pickers, and routes clicks to playerSaintView.SelectCardForAdd.
		/// </summary>
		public void PresentCardListForEdit()
		{
			if (!GeneralPresenter.I.genericSearchListView.Populated)
			{
				GeneralPresenter.I.genericSearchView.Present();

				GeneralPresenter.I.genericSearchListView.InitializeCardListView(
					this,
					ContentManager.I.handCards,
					"Card",
					CardInstanceType.SelectingDeckCard,
					playerSaintView.SelectCardForAdd,
					false
				);
			}
			
			Action<object[]> onShow = delegate (object[] o) 
			{
				GeneralPresenter.I.backgroundView.Present();
				GeneralPresenter.I.genericSearchView.Present();

				GeneralPresenter.I.genericSearchView.messageText.text = "Select a card.";
				GeneralPresenter.I.genericSearchView.headerImage.sprite = ContentManager.I.CardSelectionSprite;
				GeneralPresenter.I.genericSearchView.collapseButton.gameObject.SetActive(true);
			};

			Action<object[]> onHide = delegate (object[] o) 
			{
				this.HideCardList();
			};

			ViewStackManager.I.AddToViewStackAndShow(
				viewType:AppManager.ViewTypeGeneral, 
				presenter:this, 
				onShow:onShow,
				onHide:onHide
			);
		}

		/// <summary>
		/// Like HideSaintList, clears CurrentCard after resetting the shared search UI.
		/// </summary>
		public void HideCardList()
		{
			GeneralPresenter.I.genericSearchView.Reset();
			GeneralPresenter.I.genericSearchListView.Reset(false);

			AppManager.CurrentCard = null;
		}
	}
}
