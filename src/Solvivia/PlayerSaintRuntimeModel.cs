/*
 * Runtime model for one player saint, wrapping its JSON data with a reactive display name and a
 * reactive collection of its card models. Construction links the model into the matching group
 * from ContentManager. UpdateWithFBData merges a Firebase snapshot into the data and reconciles
 * the card collection against it, and every card added or removed triggers a UI refresh through
 * the collection subscriptions.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using UniRx;

namespace ZALDELIA.Solvivia {
	public class PlayerSaintRuntimeModel : BaseRuntimeModel {
		public PlayerSaintRuntimeModel(BaseRuntimeModel parent, BaseJsonModel data) {
			Initialize(parent, false);
			_data = data;
			
			// *** Process "constructor" properties here *** //
			DisplayNameRP = new ReactiveProperty<string>(PlayerSaintData.displayName);

			CardsRC = new ReactiveCollection<BaseRuntimeModel>();
			CardsRC.ObserveAdd().Subscribe(evt => {
				RefreshUIs(false);
			});
			CardsRC.ObserveRemove().Subscribe(evt => {
				RefreshUIs(false);
			});
			
			GroupRuntimeModel groupRuntimeModel = null;
			// First throws when no group matches, and the empty catch turns that into a null
			// group, so a saint with an unknown playGroupGuid is left unlinked.
			try {
				groupRuntimeModel = (GroupRuntimeModel)ContentManager.I.groupsRC.First<BaseRuntimeModel>(brm => {
					return (brm as GroupRuntimeModel).GroupData.guid == PlayerSaintData.playGroupGuid;
				});
			} catch {}
			if (groupRuntimeModel != null) {
				groupRuntimeModel.PlayerSaintsRC.Add(this);
				// The guid is added only when the group's list exists and lacks it, so the list
				// gains no duplicates.
				if (groupRuntimeModel.GroupData.playerSaintGuids != null && !groupRuntimeModel.GroupData.playerSaintGuids.Contains(PlayerSaintData.guid)) {
					groupRuntimeModel.GroupData.playerSaintGuids.Add(PlayerSaintData.guid);
				}
			}
		}

		public PlayerSaintJsonModel PlayerSaintData { get { return _data as PlayerSaintJsonModel; } }
		public ReactiveProperty<string> DisplayNameRP { get; private set; }
		public ReactiveCollection<BaseRuntimeModel> CardsRC { get; private set; }
		
		// *** Put other public RuntimeModel accessors and methods here *** //
		public PlayerSaintInstance PlayerSaintInstance { get; set; }
		
		public bool BelongsToMe {
			get {
				return (AppManager.CurrentUser != null) && ((PlayerSaintData != null) && (AppManager.CurrentUser.uid == PlayerSaintData.creatorGuid));
			}
		}

		public override void ProcessRefreshUIs() {
			// *** Make necessary updates *** //
			if (PlayerSaintInstance != null) {
				PlayerSaintInstance.Refresh();
			}
		}
		
		public void UpdateWithFBData(PlayerSaintFirebaseModel psfm) {
			BlockSubscriptionUpdates = true;

			bool needsRefresh = false;
			
			UpdateIfNeeded(ref needsRefresh, ref PlayerSaintData.guid, psfm.guid);
			UpdateIfNeeded(ref needsRefresh, ref PlayerSaintData.creatorGuid, psfm.creatorGuid);
			UpdateIfNeeded(ref needsRefresh, ref PlayerSaintData.playGroupGuid, psfm.playGroupGuid);
			UpdateIfNeeded(ref needsRefresh, ref PlayerSaintData.saintCardId, psfm.saintCardId);
			UpdateIfNeeded(ref needsRefresh, ref PlayerSaintData.displayName, psfm.displayName);
			UpdateIfNeeded(ref needsRefresh, ref PlayerSaintData.archivedDate, psfm.archivedDate);
			
			UpdateIfNeeded(ref needsRefresh, ref PlayerSaintData.cardGuids, psfm.cardGuids);
			
			var newGuids = new List<string>();
			// psfm.cardGuids maps each card guid to a card id and must be non-null. A guid not yet
			// in CardsRC gets a new card model built from the card with that id in allCardsRC; if
			// no such card exists, a warning is logged and the guid is skipped.
			foreach (var cardGuid in psfm.cardGuids.Keys) {
				newGuids.Add(cardGuid);
				if (CardsRC.Count(brm => (brm as CardBaseRuntimeModel).Guid == cardGuid) == 0) {
					var cardId = psfm.cardGuids[cardGuid];
					var card = ContentManager.I.allCardsRC.Select(brm => brm.Data).FirstOrDefault(testBjm => testBjm.id == cardId);
					if (card != null) {
						CardBaseRuntimeModel newRuntimeModel = CardBaseRuntimeModel.GetCardForPlayerSaint(this, card, cardGuid);
						CardsRC.Add(newRuntimeModel);
					} else {
						Debug.LogWarningFormat("PlayerSaintRuntimeModel constructor couldn't find card with id: {0}", cardId);
					}
				}
			}

			// ToArray copies the stale cards first, because removing from CardsRC while
			// enumerating it would fail. For example, if a and b are held and the snapshot has b
			// and c, then c is added, a is removed and b is kept.
			foreach (var card in CardsRC.Where(brm => !newGuids.Contains((brm as CardBaseRuntimeModel).Guid)).ToArray()) {
				CardsRC.Remove(card);
			}
			
			// One RefreshUIs(true) follows when any UpdateIfNeeded call set needsRefresh; card
			// additions and removals have already refreshed with false.
			if (needsRefresh) {
				RefreshUIs(true);
			}
			BlockSubscriptionUpdates = false;
		}
	}
}
