/*
 * Runtime side of a group: wraps GroupJsonModel, exposes its display name and saint models as
 * reactive values, and refreshes views when they change. UpdateWithFBData merges a freshly parsed
 * GroupFirebaseModel into the data and drops saints the server no longer lists.
 */
using System.Linq;
using UniRx;

namespace ZALDELIA.Solvivia
{
	public class GroupRuntimeModel
		: BaseRuntimeModel
	{
		public GroupRuntimeModel( BaseRuntimeModel parent, BaseJsonModel data )
		{
			Initialize(parent);
			_data = data;
			DisplayNameRP = new ReactiveProperty<string>(GroupData.displayName);
			PlayerSaintsRC = new ReactiveCollection<BaseRuntimeModel>();
			// Any change to the saint collection, including removals made by UpdateWithFBData,
			// triggers RefreshUIs.
			PlayerSaintsRC.ObserveAdd().Subscribe(evt => {
				RefreshUIs();
			});
			PlayerSaintsRC.ObserveRemove().Subscribe(evt => {
				RefreshUIs();
			});
		}

		public GroupJsonModel GroupData { get { return (_data as GroupJsonModel); } }
		public ReactiveProperty<string> DisplayNameRP { get; private set; }
		public ReactiveCollection<BaseRuntimeModel> PlayerSaintsRC { get; private set; }
		public GroupInstance GroupInstance { get; set; }

		/// <summary>
		/// The group view is refreshed only while it is active and enabled and shows this group.
		/// </summary>
		public override void ProcessRefreshUIs()
		{
			if( GroupInstance != null ) {
				GroupInstance.Refresh();
			}
			if( PlayPresenter.I.groupView.isActiveAndEnabled && AppManager.CurrentGroup == this ) {
				PlayPresenter.I.groupView.Refresh();
			}
		}

		public void UpdateWithFBData( GroupFirebaseModel gfm )
		{
			// BlockSubscriptionUpdates stays true for the whole merge and is cleared at the end;
			// each field is passed by reference to UpdateIfNeeded, and needsRefresh collects
			// whether any of those calls marked a change.
			BlockSubscriptionUpdates = true;
			bool needsRefresh = false;

			UpdateIfNeeded(ref needsRefresh, ref GroupData.creatorGuid, gfm.creatorGuid);
			UpdateIfNeeded(ref needsRefresh, ref GroupData.currentChapterName, gfm.currentChapterName);
			UpdateIfNeeded(ref needsRefresh, ref GroupData.currentMissionGuid, gfm.currentMissionGuid);
			UpdateIfNeeded(ref needsRefresh, ref GroupData.displayName, gfm.displayName);
			UpdateIfNeeded(ref needsRefresh, ref GroupData.userIds, gfm.userIds);
			UpdateIfNeeded(ref needsRefresh, ref GroupData.playerSaintGuids, gfm.playerSaintGuids);
			UpdateIfNeeded(ref needsRefresh, ref GroupData.missionStartedGuids, gfm.missionStartedGuids);
			UpdateIfNeeded(ref needsRefresh, ref GroupData.missionSucceededGuids, gfm.missionSucceededGuids);
			UpdateIfNeeded(ref needsRefresh, ref GroupData.missionFailedGuids, gfm.missionFailedGuids);

			// Iterates over a copy so entries can be removed mid-loop. An entry that is not a
			// PlayerSaintRuntimeModel throws on psrm and is skipped by the empty catch. Saints are
			// only removed here, never added.
			foreach(BaseRuntimeModel brm in PlayerSaintsRC.ToArray()) {
				try {
					PlayerSaintRuntimeModel psrm = brm as PlayerSaintRuntimeModel;
					if(!gfm.playerSaintGuids.Contains(psrm.PlayerSaintData.guid)) {
						PlayerSaintsRC.Remove(brm);
					}
				} catch {
				}
			}

			if(needsRefresh) {
				RefreshUIs(true);
			}

			BlockSubscriptionUpdates = false;
		}

		/// <summary>
		/// A mission that has only been started gives false; it needs a succeeded or failed entry.
		/// </summary>
		public bool HasMissionResultsData( string missionGuid )
		{
			return GroupData.missionSucceededGuids.Contains(missionGuid) || GroupData.missionFailedGuids.Contains(missionGuid);
		}
	}
}
