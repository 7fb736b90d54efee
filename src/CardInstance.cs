/*
 * Displays one card row and, depending on the CardInstanceType passed as the Initialize argument,
 * wires it for browsing, for sliding open a delete option on the player's own collection, or for
 * picking and removing copies while selecting cards. Refresh reads the CardBaseRuntimeModel
 * supplied as runtime to build the name, type and set labels and then binds every button for the
 * mode. Deleting edits AppManager.CurrentPlayerSaint's card list and guid map, saves through
 * ContentManager and removes the card's node in Firebase. ShowEditOptions and HideEditOptions
 * share one DOTween sequence and the _animating flag, which blocks the main tap and delete taps
 * while the background slides.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.Android;
using Firebase.Database;

namespace ZALDELIA
{
    namespace Solvivia
    {
        public class CardInstance : BaseInstance
        {
            [Header("Sprites")]
            public Sprite menuSprite;
            public Sprite cancelSprite;
            public Sprite addSprite;

            [Header("Objects")]
            public UnityEngine.UI.Button button;
            public UnityEngine.UI.Button deleteCardButton;

            public RectTransform backgroundNull;
            public TMPro.TextMeshProUGUI cardNameText;
            public TMPro.TextMeshProUGUI cardTypeText;
            public TMPro.TextMeshProUGUI cardSetText;
            public UnityEngine.UI.Button deleteButton;
            public UnityEngine.UI.Button editButton;
            public UnityEngine.UI.Image editButtonImage;

            /// <summary>
            /// True only while a slide sequence is running; the click handlers check it so a tap
            /// mid-slide neither opens the card nor deletes it.
            /// </summary>
            private bool _animating = false;
            private CardInstanceType _cit;

            /// <summary>
            /// The single running slide sequence; each show, hide or Reset kills it before starting
            /// another, so two slides never fight over the background position.
            /// </summary>
            private Sequence _seq;

            public void Awake()
            {
                button = this.GetComponent<UnityEngine.UI.Button>();
                deleteCardButton = this.transform.Find("Delete card button").GetComponent<UnityEngine.UI.Button>();

                // backgroundNull is the sliding panel; moving it left uncovers the delete card
                // button behind it.
                backgroundNull = this.transform.Find("Background image").GetComponent<RectTransform>();
                cardNameText = this.transform.Find("Background image/Card name text").GetComponent<TMPro.TextMeshProUGUI>();
                cardTypeText = this.transform.Find("Background image/Card type text").GetComponent<TMPro.TextMeshProUGUI>();
                cardSetText = this.transform.Find("Background image/Card set text").GetComponent<TMPro.TextMeshProUGUI>();
                deleteButton = this.transform.Find("Background image/Delete button").GetComponent<UnityEngine.UI.Button>();
                editButton = this.transform.Find("Background image/Edit button").GetComponent<UnityEngine.UI.Button>();
                editButtonImage = this.transform.Find("Background image/Edit button/Edit button bg image/Edit icon").GetComponent<UnityEngine.UI.Image>();

                // Starts closed, with the panel over the delete card button.
                backgroundNull.anchoredPosition = Vector2.zero;

            }

            public override void Initialize(BaseView parentView, BaseRuntimeModel runtime, object arg, UnityAction action)
            {
                base.Initialize(parentView, runtime, arg, action);

                Refresh();
            }

            public override void Refresh()
            {
                // Forces the closed layout on every refresh, since a recycled row may have been
                // left open.
                backgroundNull.anchoredPosition = Vector2.zero;

                // Image and Mask stay off while closed and are only enabled while the panel is
                // slid aside.
                GetComponent<UnityEngine.UI.Image>().enabled = false;
                GetComponent<UnityEngine.UI.Mask>().enabled = false;

                // Refresh expects runtime to be a CardBaseRuntimeModel; any other type leaves crm
                // null and the next line throws.
                var crm = this.runtime as CardBaseRuntimeModel;

                cardNameText.text = crm.DisplayName;
                cardNameText.ForceMeshUpdate();
                cardNameText.ScaleToWidth();

                // Cards with a check type, other than Omen cards, get an icon token plus the check
                // name. Example: checkType "Body" and CardType "X" give "[[BODY]] Body X", which
                // ProcessInlineIcons turns into a sprite tag followed by the words. Any other
                // check type shows only CardType.
                if (!string.IsNullOrEmpty(crm.CardData.checkType) && crm.CardType != "Omen")
                {
                    if (crm.CardData.checkType == "Mind") cardTypeText.text = ("[[MIND]] Mind " + crm.CardType).ProcessInlineIcons();
                    else if (crm.CardData.checkType == "Body") cardTypeText.text = ("[[BODY]] Body " + crm.CardType).ProcessInlineIcons();
                    else if (crm.CardData.checkType == "Soul") cardTypeText.text = ("[[SOUL]] Soul " + crm.CardType).ProcessInlineIcons();
                    else if (crm.CardData.checkType == "Rage") cardTypeText.text = ("[[RAGE]] Rage " + crm.CardType).ProcessInlineIcons();
                    else cardTypeText.text = crm.CardType;
                }
                else
                {
                    // Without a check type, a subtype is put in front unless the type contains
                    // "Enduring"; subtype "A" with type "B" shows "A B".
                    if (!string.IsNullOrEmpty(crm.CardData.subtype) && !crm.CardType.Contains("Enduring"))
                    {
                        cardTypeText.text = crm.CardData.subtype + " " + crm.CardType;
                    }
                    else
                    {
                        cardTypeText.text = crm.CardType;
                    }
                }

                cardSetText.text = crm.CardSet;

                editButtonImage.sprite = this.menuSprite;

                // arg must be a boxed CardInstanceType; this cast throws for anything else.
                _cit = (CardInstanceType)arg;

                // The main tap closes any open edit panel, stores the card as
                // AppManager.CurrentCard and then opens the examine view, which can read it from
                // there.
                button.onClick.SetListener(() =>
                {
                    if (!_animating)
                    {
                        HideEditOptions();
                        AppManager.CurrentCard = this.runtime as CardBaseRuntimeModel;
                        GeneralPresenter.I.PresentCardExamine();
                    }
                });

                // Collection mode applies only when the current saint belongs to this player;
                // other saints' collections fall to the last branch and show no buttons.
                if (_cit == CardInstanceType.Collection && AppManager.CurrentPlayerSaint.BelongsToMe)
                {
                    deleteButton.gameObject.SetActive(false);
                    editButton.gameObject.SetActive(true);

                    // The edit button starts as the opener; ShowEditOptions and HideEditOptions
                    // swap its listener between show and hide at the end of each slide.
                    editButton.onClick.SetListener(() =>
                    {
                        ShowEditOptions();
                    });

                    deleteCardButton.onClick.SetListener(() =>
                    {
                        if (!_animating)
                        {
                            // Removes this exact card model, by reference and by its Guid, unlike
                            // the selection delete below, which removes any copy with the same
                            // card id.
                            CardBaseRuntimeModel cardCBRM = this.runtime as CardBaseRuntimeModel;
                            if (AppManager.CurrentPlayerSaint.CardsRC.Contains(cardCBRM))
                            {
                                AppManager.CurrentPlayerSaint.CardsRC.Remove(cardCBRM);
                            }
                            if (AppManager.CurrentPlayerSaint.PlayerSaintData.cardGuids.ContainsKey(cardCBRM.Guid))
                            {
                                AppManager.CurrentPlayerSaint.PlayerSaintData.cardGuids.Remove(cardCBRM.Guid);
                            }
                            // Local save comes first; the Firebase removal is started but never
                            // awaited, so its failure is not seen here.
                            ContentManager.I.SavePlayerData();
                            FirebaseDatabase.DefaultInstance.RootReference.Child(string.Format("saints/{0}/cards/{1}", AppManager.CurrentPlayerSaint.PlayerSaintData.guid, cardCBRM.Guid)).RemoveValueAsync();

                            // The player's card list view is only patched while it is active in
                            // the hierarchy.
                            if (PlayPresenter.I.playerSaintCardsListView.gameObject.activeInHierarchy)
                            {
                                PlayPresenter.I.playerSaintCardsListView.RemoveCard(cardCBRM);
                            }
                        }
                    });
                }
                else if (_cit == CardInstanceType.SelectingOther || _cit == CardInstanceType.SelectingDeckCard)
                {
                    // Prefixes the name with the number of copies the current saint owns. Example:
                    // three cards in CardsRC with this CardData.id give "Name x 3"; none give
                    // "Name x 0".
                    if (AppManager.CurrentPlayerSaint != null)
                    {
                        var count = AppManager.CurrentPlayerSaint.CardsRC.Count(brm => (brm as CardBaseRuntimeModel).CardData.id == crm.CardData.id);

                        cardNameText.text = count > 0 ? string.Format("{0} <color=#777777>x</color> {1}", crm.DisplayName, count) : string.Format("{0} <color=#777777>x 0", crm.DisplayName);
                        // Mesh is rebuilt so ScaleToWidth measures the new text with its count.
                        cardNameText.ForceMeshUpdate();
                        cardNameText.ScaleToWidth();
                    }

                    if (_cit == CardInstanceType.SelectingDeckCard)
                    {
                        deleteButton.gameObject.SetActive(true);

                        deleteButton.onClick.SetListener(() =>
                        {
                            CardBaseRuntimeModel cardCBRM = this.runtime as CardBaseRuntimeModel;
                            CardBaseRuntimeModel cardToDelete = null;
                            try
                            {
                                // Last throws InvalidOperationException when no copy has this id;
                                // the empty catch turns that into null, so the tap does nothing
                                // when the saint owns none.
                                cardToDelete = AppManager.CurrentPlayerSaint.CardsRC.Last(brm => (brm as CardBaseRuntimeModel).CardData.id == cardCBRM.CardData.id) as CardBaseRuntimeModel;
                            }
                            catch { }

                            // With two copies owned, the one added last is removed, then Refresh
                            // redraws the name so the count drops from 2 to 1.
                            if (cardToDelete != null)
                            {
                                if (AppManager.CurrentPlayerSaint.CardsRC.Contains(cardToDelete))
                                {
                                    AppManager.CurrentPlayerSaint.CardsRC.Remove(cardToDelete);
                                }
                                if (AppManager.CurrentPlayerSaint.PlayerSaintData.cardGuids.ContainsKey(cardToDelete.Guid))
                                {
                                    AppManager.CurrentPlayerSaint.PlayerSaintData.cardGuids.Remove(cardToDelete.Guid);
                                }
                                ContentManager.I.SavePlayerData();
                                FirebaseDatabase.DefaultInstance.RootReference.Child(string.Format("saints/{0}/cards/{1}", AppManager.CurrentPlayerSaint.PlayerSaintData.guid, cardToDelete.Guid)).RemoveValueAsync();
                                Refresh();

                                if (PlayPresenter.I.playerSaintCardsListView.gameObject.activeInHierarchy)
                                {
                                    PlayPresenter.I.playerSaintCardsListView.RemoveCard(cardToDelete);
                                }
                            }
                        });
                    }
                    else
                    {
                        deleteButton.gameObject.SetActive(false);
                    }

                    editButton.gameObject.SetActive(true);
                    deleteCardButton.gameObject.SetActive(false);

                    // In selection modes the edit button becomes an add button and shows the add
                    // sprite.
                    editButtonImage.sprite = this.addSprite;

                    editButton.onClick.SetListener(() =>
                    {
                        // Publishes this row and its card through static fields before calling the
                        // action, so the callback passed to Initialize can find which card was
                        // chosen.
                        PlayerSaintView.EditingCardInstance = this;
                        AppManager.CurrentCard = this.runtime as CardBaseRuntimeModel;

                        if (this.action != null)
                            this.action();
                    });
                }
                else
                {
                    deleteButton.gameObject.SetActive(false);
                    editButton.gameObject.SetActive(false);
                    deleteCardButton.gameObject.SetActive(false);
                }
            }

            /// <summary>
            /// Kills any running slide and leaves an empty sequence in _seq, then clears the
            /// listeners that Refresh binds again; ERR shows in the labels until the next Refresh.
            /// </summary>
            public override void Reset()
            {
                _animating = false;

                if (_seq != null)
                    _seq.Kill();

                _seq = DOTween.Sequence();

                button.onClick.RemoveAllListeners();
                editButton.onClick.RemoveAllListeners();
                deleteCardButton.onClick.RemoveAllListeners();

                cardNameText.text = "ERR";
                cardTypeText.text = "ERR";
                cardSetText.text = "ERR";
                base.Reset();
            }

            private void ShowEditOptions()
            {
                // Slide time in seconds, the same value HideEditOptions uses.
                var duration = 0.33f;

                if (_seq != null)
                    _seq.Kill();

                _seq = DOTween.Sequence();

                // Removing the edit listener first means taps during the slide do nothing until
                // the final callback binds hide.
                editButton.onClick.RemoveAllListeners();

                _seq.AppendCallback(() =>
                {
                    _animating = true;

                    backgroundNull.anchoredPosition = Vector2.zero;
                    editButtonImage.sprite = this.cancelSprite;

                    // Image and Mask are switched on before the slide so the panel is clipped to
                    // the row as it moves.
                    GetComponent<UnityEngine.UI.Image>().enabled = true;
                    GetComponent<UnityEngine.UI.Mask>().enabled = true;

                    deleteCardButton.gameObject.SetActive(true);
                });

                // Slides the panel 150 units left over 0.33 s, uncovering the delete card button.
                _seq.Append(backgroundNull.DOAnchorPos(new Vector2(-150, 0), duration));

                _seq.AppendCallback(() =>
                {
                    _animating = false;

                    editButton.onClick.SetListener(() =>
                    {
                        HideEditOptions();
                    });
                });
            }

            /// <summary>
            /// Always kills the current slide; only in the own-collection mode does it slide the
            /// panel back, so in other modes a tap just stops any running sequence.
            /// </summary>
            private void HideEditOptions()
            {
                var duration = 0.33f;

                if (_seq != null)
                    _seq.Kill();

                if (_cit == CardInstanceType.Collection && AppManager.CurrentPlayerSaint.BelongsToMe)
                {
                    _seq = DOTween.Sequence();

                    editButton.onClick.RemoveAllListeners();

                    _seq.AppendCallback(() =>
                    {
                        _animating = true;

                        editButtonImage.sprite = this.menuSprite;
                    });

                    // Returns the panel to the origin over 0.33 s; the mask and delete card button
                    // are switched off only after the slide ends, so nothing flashes uncovered.
                    _seq.Append(backgroundNull.DOAnchorPos(Vector2.zero, duration));

                    _seq.AppendCallback(() =>
                    {
                        _animating = false;

                        editButton.onClick.SetListener(() =>
                        {
                            ShowEditOptions();
                        });

                        GetComponent<UnityEngine.UI.Image>().enabled = false;
                        GetComponent<UnityEngine.UI.Mask>().enabled = false;

                        deleteCardButton.gameObject.SetActive(false);
                    });
                }
            }
        }
    }
}
