/*
 * Builds a scrollable card list in sections, one per card type, and links the cards into a
 * previous/next chain so they can be stepped through one at a time. InitializeCardListView checks
 * and stores the data source, then starts CRAsyncPopulate. That coroutine filters the source for
 * each type in a fixed order and hands each group to PopulateEntries, which makes one collapsible
 * header (unless headers are ignored) and one pooled placeholder per card, yielding a frame
 * whenever its time budget runs out. Each entry also appends its card to the chain kept in
 * _prevCBRMs and _nextCBRMs, with _currentCBRM as the tail, and ViewPrevCard and ViewNextCard walk
 * that chain. CollapseHeaders, RemoveCard and Reset act on the placeholders and maps afterwards.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using ZALDELIA;
using UniRx;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace ZALDELIA.Solvivia
{
    //CBRMs are CardBaseRuntimeModels
    public class CardListView : BaseListView
    {
        /// <summary>
        /// Tail of the navigation chain: the card most recently appended by
        /// CreateCardListEntryPlaceholder, or null before the first entry of a populate. It is not
        /// reset between groups, so the last Saint links to the first Fleeting Fragment, and so on
        /// across all sections.
        /// </summary>
        CardBaseRuntimeModel _currentCBRM;
        /// <summary>
        /// Maps each card to the one shown just before it; the first card has no key unless it was
        /// linked to the player's saint card.
        /// </summary>
        Dictionary <CardBaseRuntimeModel, CardBaseRuntimeModel> _prevCBRMs;
        /// <summary>
        /// Inverse of _prevCBRMs: for cards A, B, C in display order this holds A→B and B→C, while
        /// _prevCBRMs holds B→A and C→B.
        /// </summary>
        Dictionary <CardBaseRuntimeModel, CardBaseRuntimeModel> _nextCBRMs;

        /// <summary>
        /// Set from isPlayerSaintList; when true no section headers are made and entries are not
        /// collapsed, giving a flat, always-open list.
        /// </summary>
        bool _ignoreHeaders;

        #region Initialization
        public void Awake()
        {
            base.Awake();
            // Both maps exist from the start, so Reset can clear them even if no populate has run
            // yet.
            _prevCBRMs = new Dictionary<CardBaseRuntimeModel, CardBaseRuntimeModel>();
            _nextCBRMs = new Dictionary<CardBaseRuntimeModel, CardBaseRuntimeModel>();
        }

        /// <summary>
        /// Returns early, before the base view is initialized, if dataSource is null. A
        /// ReactiveCollection is used as is, so removals in RemoveCard change the caller's
        /// collection, while a List is converted into a reactive collection.
        /// </summary>
        public void InitializeCardListView(BasePresenter presenter, object dataSource, string entryKey, object entryArg, UnityAction entryAction, bool isPlayerSaintList = false)
        {
            if (dataSource == null)
            {
                Debug.LogErrorFormat("BaseView.InitializeListView: dataSource is null for: {0}", gameObject.GetScenePath());
                return;
            }
            Initialize(presenter);
            _ignoreHeaders = isPlayerSaintList;

            // Scrolls to the top (normalized y of 1) and stops any scroll inertia before the new
            // content is built.
            _contentsScrollRect.normalizedPosition = new Vector2(0,1);
            _contentsScrollRect.velocity = Vector2.zero;

            if (dataSource is ReactiveCollection<BaseRuntimeModel>)
            {
                dataSourceRC = dataSource as ReactiveCollection<BaseRuntimeModel>;
            }
            else if (dataSource is List<BaseRuntimeModel>)
            {
                dataSourceRC = (dataSource as List<BaseRuntimeModel>).ToReactiveCollection();
            }
            else
            {
                // Any other type, such as an array, ends up null and is rejected by the check
                // below.
                dataSourceRC = null;
            }

            // If dataSource passed, set it (it must be addecuately generated before presenting)
            if (dataSourceRC == null)
            {
                Debug.LogErrorFormat("BaseView.InitializeListView: dataSource is invalid type for for: {0}", gameObject.GetScenePath());
                return;
            }

            // Kept in fields because the entry builder reads them later, possibly several frames
            // after this call returns.
            _entryKey = entryKey;
            _entryArg = entryArg;
            _entryAction = entryAction;

            StartCoroutine(CRAsyncPopulate());
        }
        #endregion

        #region Keeping Track
        IEnumerator CRAsyncPopulate()
        {
            if (_placeholders == null)
                _placeholders = new List<Placeholder>();

            // Fresh maps and chain start on every populate so links from a previous list don't
            // carry over.
            _prevCBRMs = new Dictionary<CardBaseRuntimeModel, CardBaseRuntimeModel>();
            _nextCBRMs = new Dictionary<CardBaseRuntimeModel, CardBaseRuntimeModel>();
            _currentCBRM = null;

            // The list stays invisible while placeholders are added over several frames and is
            // shown only once every group has been built.
            this.CanvasGroup().alpha = 0;

            // Saints //
           List<BaseRuntimeModel> saintRuntimes = dataSourceRC.Where(brm => (brm as CardBaseRuntimeModel).CardType == "Saint").ToList();
            // Each group is awaited in turn, so sections appear in this fixed order and the chain
            // runs through them in the same order. Types match by exact name, except Fleeting
            // Fragment and Mission, which match any type containing those words; a card whose type
            // matches none of the checks gets no entry.
            yield return StartCoroutine(PopulateEntries("Saints", saintRuntimes));

            // Fleeting Fragments //
            List<BaseRuntimeModel> fleetingFragmentRuntimes = dataSourceRC.Where(brm => (brm as CardBaseRuntimeModel).CardType.Contains("Fleeting Fragment")).ToList();
            yield return StartCoroutine(PopulateEntries("Fleeting Fragments", fleetingFragmentRuntimes));

            // Deaths //
            List<BaseRuntimeModel> deathRuntimes = dataSourceRC.Where(brm => (brm as CardBaseRuntimeModel).CardType == "Death").ToList();
            yield return StartCoroutine(PopulateEntries("Deaths", deathRuntimes));

            // Nexues //
            List<BaseRuntimeModel> nexusRuntimes = dataSourceRC.Where(brm => (brm as CardBaseRuntimeModel).CardType == "Nexus").ToList();
            yield return StartCoroutine(PopulateEntries("Nexuses", nexusRuntimes));

            // Mutations //
            List<BaseRuntimeModel> mutationRuntimes = dataSourceRC.Where(brm => (brm as CardBaseRuntimeModel).CardType == "Mutation").ToList();
            yield return StartCoroutine(PopulateEntries("Mutations", mutationRuntimes));

            // Symptoms //
            List<BaseRuntimeModel> symptomRuntimes = dataSourceRC.Where(brm => (brm as CardBaseRuntimeModel).CardType == "Symptom").ToList();
            yield return StartCoroutine(PopulateEntries("Symptoms", symptomRuntimes));

            // Omens //
            List<BaseRuntimeModel> omenRuntimes = dataSourceRC.Where(brm => (brm as CardBaseRuntimeModel).CardType == "Omen").ToList();
            yield return StartCoroutine(PopulateEntries("Omens", omenRuntimes));

            // Gifts //
            List<BaseRuntimeModel> giftRuntimes = dataSourceRC.Where(brm => (brm as CardBaseRuntimeModel).CardType == "Gift").OrderBy(brm => (brm as CardBaseRuntimeModel).CardData.checkType).ToList();
            // Gifts are the only group reordered, by CardData.checkType; OrderBy is stable, so
            // gifts with equal checkType keep their source order.
            yield return StartCoroutine(PopulateEntries("Gifts", giftRuntimes));

            // Threats //
            List<BaseRuntimeModel> threatRuntimes = dataSourceRC.Where(brm => (brm as CardBaseRuntimeModel).CardType == "Threat").ToList();
            yield return StartCoroutine(PopulateEntries("Threats", threatRuntimes));

            // True Threats //
            List<BaseRuntimeModel> trueThreatRuntimes = dataSourceRC.Where(brm => (brm as CardBaseRuntimeModel).CardType == "True Threat").ToList();
            yield return StartCoroutine(PopulateEntries("True Threats", trueThreatRuntimes));

            // Structures //
            List<BaseRuntimeModel> structureRuntimes = dataSourceRC.Where(brm => (brm as CardBaseRuntimeModel).CardType == "Structure").ToList();
            yield return StartCoroutine(PopulateEntries("Structures", structureRuntimes));
           
            // Archetypes //
            List<BaseRuntimeModel> archetypeRuntimes = dataSourceRC.Where(brm => (brm as CardBaseRuntimeModel).CardType == "Archetype").ToList();
            yield return StartCoroutine(PopulateEntries("Archetypes", archetypeRuntimes));

            // Enduring Fragments //
            List<BaseRuntimeModel> enduringFragmentRuntimes = dataSourceRC.Where(brm => (brm as CardBaseRuntimeModel).CardType == "Enduring Fragment").ToList();
            yield return StartCoroutine(PopulateEntries("Enduring Fragments", enduringFragmentRuntimes));

            // Missions //
            List<BaseRuntimeModel> missionRuntimes = dataSourceRC.Where(brm => (brm as CardBaseRuntimeModel).CardType.Contains("Mission")).ToList();
            yield return StartCoroutine(PopulateEntries("Missions", missionRuntimes));

            // Hides the waiting indicator that PopulateEntries switches on for each non-empty
            // group.
            if (waitingGO != null)
                waitingGO.SetActive(false);

            this.CanvasGroup().alpha = 1;

            // Set only after the last group finishes, so it stays false while entries are still
            // being created.
            Populated = true;
        }

        /// <summary>
        /// An empty group yields nothing, not even a header. Work is split across frames whenever
        /// more than maxMilliseconds passes since the last yield, so long lists don't stall a frame.
        /// </summary>
        IEnumerator PopulateEntries(string name, List<BaseRuntimeModel> cardRuntimes)
        {
            if (cardRuntimes.Count == 0)
                yield break;

            List<Placeholder> cardPlaceholders = new List<Placeholder>();
            // Clock for the time budget, restarted after every yield so each frame gets a full
            // maxMilliseconds. Example: with a 5 ms budget and entries taking 2 ms each, elapsed
            // time reaches 6 ms after the third entry, so the coroutine yields and the fourth
            // entry is built on the next frame.
            DateTime startPopulate = DateTime.Now;

            if (waitingGO != null)
                waitingGO.SetActive(true);

            if (!_ignoreHeaders)
            {
                // The header is created before any entry so it sits above its section; it receives
                // the same cardPlaceholders list, which is still empty here and is filled by the
                // loop below.
                CreateCardListHeaderPlaceholder(name, cardPlaceholders, cardRuntimes);
            }

            if ((DateTime.Now - startPopulate).TotalMilliseconds > maxMilliseconds)
            {
                yield return null;
                startPopulate = DateTime.Now;
            }

            foreach (BaseRuntimeModel br in cardRuntimes)
            {
                CreateCardListEntryPlaceholder(cardPlaceholders, br, _entryKey);

                if ((DateTime.Now - startPopulate).TotalMilliseconds > maxMilliseconds)
                {
                    yield return null;
                    startPopulate = DateTime.Now;
                }
            }
        }

        /// <summary>
        /// Clears the navigation links on top of the base reset; _currentCBRM is not touched here
        /// and is reset at the start of the next populate.
        /// </summary>
        public override void Reset(bool hide=false)
        {
            base.Reset(hide);

            _prevCBRMs.Clear();
            _nextCBRMs.Clear();
        }
        #endregion

        #region Cards
        /// <summary>
        /// Header placeholder whose click toggles its whole section. The action picks a direction
        /// from the first entry's expanded flag, not from the header's own isExpanded, so the
        /// header follows its entries' state. cardPlaceholders is captured by reference, so the
        /// action sees entries added after this method returns; a section always has at least one
        /// entry because empty groups get no header.
        /// </summary>
        void CreateCardListHeaderPlaceholder(string name, List<Placeholder> cardPlaceholders, List<BaseRuntimeModel> cardRuntimes)
        {
            Placeholder ph = Placeholder.GetPlaceholderInstance();
            _placeholders.Add(ph);

            UnityAction headerAction = () =>
            {
                if (cardPlaceholders[0].expanded)
                {
                   // The arrow is reset to its collapsed angle only when a pooled instance is
                   // currently bound to the header.
                   if (ph.assignedInstance != null)
                    {
                        (ph.assignedInstance as CardHeaderInstance).arrowImage.transform.localRotation = Quaternion.identity;
                    }

                    ph.isExpanded = false;
                    foreach (Placeholder cph in cardPlaceholders)
                        cph.Collapse();
                    
                }
                else
                {
                    // Turns the arrow -90 degrees around z to show the expanded state, again only
                    // if an instance is bound.
                    if (ph.assignedInstance != null)
                    {
                        (ph.assignedInstance as CardHeaderInstance).arrowImage.transform.localRotation = Quaternion.Euler(new Vector3(0, 0, -90));
                    }

                    ph.isExpanded = true;

                    foreach (Placeholder cph in cardPlaceholders)
                        cph.Expand();
                    
                }
            };
            
            // Uses the Card Header pool with no runtime model; the section name goes in the slot
            // that entries use for _entryArg.
            ph.Initialize(_contentsNull.transform, this, PoolManager.I.GetPooler("Card Header"), null, name, headerAction, false, padding);
            // Marks the placeholder so PerformCollapseHeaders can treat headers and entries
            // differently.
            ph.isHeader = true;
            ph.Show();
        }

        /// <summary>
        /// Adds one card's placeholder to both the full list and its section list, appends the card
        /// to the navigation chain, and uses the Mission pool for mission types and the Card pool
        /// for all others.
        /// </summary>
        void CreateCardListEntryPlaceholder(List<Placeholder> cardPlaceholders, BaseRuntimeModel cardRuntime, string poolKey)
        {
            Placeholder ph = Placeholder.GetPlaceholderInstance();
            _placeholders.Add(ph);
            cardPlaceholders.Add(ph);

            CardBaseRuntimeModel br = cardRuntime as CardBaseRuntimeModel;

            // If the prev is null and the player saint view is shown, connect the player's saint card to the first card.
            if (_currentCBRM == null && ViewStackManager.I.ViewStack.Peek().typeId == AppManager.ViewTypePlayerSaint)
            {
                // Only the first entry of a populate, and only when the top view is the player
                // saint view, is linked back to the player's saint card. First throws if no saint
                // in ContentManager has the player's saintCardId.
                CardSaintRuntimeModel chain = (CardSaintRuntimeModel)ContentManager.I.cardSaints.First(brm => {
                    if (brm is CardSaintRuntimeModel) {
                        CardSaintRuntimeModel saint = (brm as CardSaintRuntimeModel);
                        if (saint.BaseID == AppManager.CurrentPlayerSaint.PlayerSaintData.saintCardId)
                            return true;
                    }
                    return false;
                });

                _prevCBRMs[br] = chain;
                _nextCBRMs[chain] = br;
            }
            
            // Links the new card after the current tail: for a list A, B this sets B's previous to
            // A and A's next to B.
            if (_currentCBRM != null)
            {
                _prevCBRMs[br] = _currentCBRM;
                _nextCBRMs[_currentCBRM] = br;
            }

            _currentCBRM = br;
            
            if (br.CardData.type.Contains("Mission"))
            {
                ph.Initialize(_contentsNull.transform, this, PoolManager.I.GetPooler("Mission"), cardRuntime, _entryArg, _entryAction, false, padding);
            }
            else
            {
                ph.Initialize(_contentsNull.transform, this, PoolManager.I.GetPooler("Card"), cardRuntime, _entryArg, _entryAction, false, padding);
            }

            // Entries start collapsed under their headers. With headers ignored they stay as
            // initialized, since no header exists to expand them.
            if (!_ignoreHeaders) ph.Collapse();
        }

        /// <summary>
        /// Removes the card from the data source, then drops and resets the first placeholder bound
        /// to it. If no placeholder matches, First throws and the empty catch leaves the
        /// placeholders as they were.
        /// </summary>
        public void RemoveCard(CardBaseRuntimeModel cbrm)
        {
            if (dataSourceRC.Contains(cbrm))
                dataSourceRC.Remove(cbrm);

            Placeholder ph = null;
            try
            {
                ph = _placeholders.First(p => p.runtime == cbrm);
                _placeholders.Remove(ph);
                ph.ResetSelf();
            }
            catch { }
        }

        public void CollapseHeaders()
        {
            // Stops any running CRCollapseHeaders before starting a new one; the string overloads
            // are used because stopping a coroutine by name only affects coroutines started by
            // name.
            StopCoroutine("CRCollapseHeaders");
            StartCoroutine("CRCollapseHeaders");
        }

        IEnumerator CRCollapseHeaders()
        {
            // Applies the same collapse on this frame and on the next two, so the collapsed state
            // and scroll position also hold through the frames that follow the call.
            PerformCollapseHeaders();
            yield return null;
            PerformCollapseHeaders();
            yield return null;
            PerformCollapseHeaders();
        }

        void PerformCollapseHeaders()
        {
            // Entries are collapsed before the scroll is reset to the top; ToArray snapshots the
            // matches before iterating.
            foreach (Placeholder ph in _placeholders.Where(ph => !ph.isHeader).ToArray())
                ph.Collapse();

            _contentsScrollRect.normalizedPosition = new Vector2(0,1);
            _contentsScrollRect.velocity = Vector2.zero;

            foreach (Placeholder ph in _placeholders.Where(ph => ph.isHeader).ToArray())
            {
                // Headers are marked collapsed and any bound instance is asked to refresh; their
                // arrows are not rotated here directly.
                ph.isExpanded = false;
                if (ph.assignedInstance != null)
                    ph.assignedInstance.Refresh();
            }
        }

        void ViewPrevCard()
        {
            // Steps to the previous card by leaving the current view, setting
            // AppManager.CurrentCard and presenting the card examine view again; with no previous
            // link nothing happens.
            if (_prevCBRMs.ContainsKey(AppManager.CurrentCard))
            {
                ViewStackManager.I.NavigateBack(false);
                AppManager.CurrentCard = _prevCBRMs[AppManager.CurrentCard];
                GeneralPresenter.I.PresentCardExamine();
            }
        }

        void ViewNextCard()
        {
            // Same as ViewPrevCard, but follows _nextCBRMs; the last card has no entry, so at the
            // end of the list nothing happens.
            if (_nextCBRMs.ContainsKey(AppManager.CurrentCard))
            {
                ViewStackManager.I.NavigateBack(false);
                AppManager.CurrentCard = _nextCBRMs[AppManager.CurrentCard];
                GeneralPresenter.I.PresentCardExamine();
            }
        }
        #endregion
    }
}
