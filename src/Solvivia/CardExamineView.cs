/*
 * Shows AppManager.CurrentCard full screen. Present loads the front image and an optional back
 * image from disk into sprites, sets scale and rotation for the display type, and shows the front;
 * Reset destroys those sprites and textures. Faces flip through SwitchCardFace, which the switch
 * button or a horizontal swipe seen in Update can trigger; both share a half-second cooldown kept
 * in _lastSwitchTime. Over the player saint screen, a counter shows how many copies that saint
 * holds.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System.Linq;
using System.IO;

namespace ZALDELIA.Solvivia
{
	public class CardExamineView : BaseView
	{
		public Button backgroundButton;
		public Image cardFaceImage;
		public Button menuButton;
		public Button switchSidesButton;
		public Button backButton;

		public Sprite frontSprite;
		public Sprite backSprite;

		public GameObject amountGO;
		public TMPro.TextMeshProUGUI amountText;

		float _lastSwitchTime = 0;

		Vector2 _touchPos;
		/// <summary>
		/// Sentinel meaning no touch this frame; Update sets _touchPos to it before reading
		/// touches.
		/// </summary>
		Vector2 _basePos = new Vector2(-99, -99);
		Vector2 _firstPos;
		Vector2 _lastPos;
		bool _bIsTouching = false;
		float _dragMagnitude = 0;

		public void Awake()
		{
			this.backgroundButton		= this.transform.Find("Background button")			.GetComponent<Button>();
			this.cardFaceImage			= this.transform.Find("Card face image")			.GetComponent<Image>();
			this.menuButton				= this.transform.Find("Menu button")				.GetComponent<Button>();
			this.switchSidesButton		= this.transform.Find("Switch sides button")		.GetComponent<Button>();
			this.backButton				= this.transform.Find("Back button")				.GetComponent<Button>();

			this.amountGO               = this.transform.Find("Card face image/Amount null").gameObject;
            this.amountText             = this.transform.Find("Card face image/Amount null/Amount text").GetComponent<TMPro.TextMeshProUGUI>();
			this.backgroundButton.onClick.SetListener(() => 
			{
				ViewStackManager.I.NavigateBack();
			});

			this.backButton.onClick.SetListener(() => 
			{
				ViewStackManager.I.NavigateBack();
			});

			this.menuButton.onClick.SetListener(() => 
			{
				GeneralPresenter.I.PresentCardExamineMenu();
			});

			this.switchSidesButton.onClick.SetListener(() =>
			{
				this.SwitchCardFace();
			});
		}

		public override void Present()
		{
			base.Present();
			// With no card set, the view backs out right after base.Present and loads nothing.
			if (AppManager.CurrentCard == null)
			{
				Debug.LogError("CardExamineView.Present: AppManager.CurrentCard is null. Aborting.");
				ViewStackManager.I.NavigateBack();
				return;
			}

			// LoadImage resizes the texture to the decoded image. Sprite.Create then takes the 512
			// by 717 rectangle from its bottom-left with the pivot at the top centre. A throw
			// there is logged and leaves frontSprite null.
			Texture2D frontTex = new Texture2D(512, 717);
			if (AppManager.CurrentCard.FrontImageFilePath != string.Empty && File.Exists(AppManager.CurrentCard.FrontImageFilePath))
			{
				frontTex.LoadImage(File.ReadAllBytes(AppManager.CurrentCard.FrontImageFilePath));
				
				this.frontSprite = null;
				try
				{
					this.frontSprite = Sprite.Create(frontTex, new Rect(0, 0, 512, 717), new Vector2(0.5f, 1f));
				}
				catch (System.Exception ex)
				{
					Debug.LogWarningFormat("Error creating sprite from file:  {0}   {1}", AppManager.CurrentCard.FrontImageFilePath, ex.Message);
				}

				// A back side is offered only when BackImageFilePath names an existing file. Without
				// a back, the switch button is hidden and backSprite stays null, so swiping keeps the
				// front.
				if (!string.IsNullOrEmpty(AppManager.CurrentCard.BackImageFilePath) && File.Exists(AppManager.CurrentCard.BackImageFilePath))
				{
					this.switchSidesButton.gameObject.SetActive(true);
					
					Texture2D backTex = new Texture2D(512, 717);
					backTex.LoadImage(File.ReadAllBytes(AppManager.CurrentCard.BackImageFilePath));
					this.backSprite = null;
					try
					{
						this.backSprite = Sprite.Create(backTex, new Rect(0, 0, 512, 717), new Vector2(0.5f, 1f));
					}
					catch (System.Exception ex)
					{
						Debug.LogWarningFormat("Error creating sprite from file:  {0}   {1}", AppManager.CurrentCard.BackImageFilePath, ex.Message);
					}
				}
				else
				{
					this.switchSidesButton.gameObject.SetActive(false);
					this.backSprite = null;
				}
			}

            // The count appears only over the player saint screen, with a current saint, and never
            // for Saint cards. It counts the saint's cards with the same card data id, so three
            // matches show x 3; with none, the unclosed colour tag greys the whole x 0.
            if (PlayPresenter.I.playerSaintView.gameObject.activeInHierarchy && AppManager.CurrentPlayerSaint != null && AppManager.CurrentCard.CardData.type != "Saint")
            {
                this.amountGO.SetActive(true);
                int amount = AppManager.CurrentPlayerSaint.CardsRC.Count(brm => (brm as CardBaseRuntimeModel).CardData.id == AppManager.CurrentCard.CardData.id);
                this.amountText.text = (amount > 0) ? string.Format("<color=#777777>x</color> {0}", amount) : "<color=#777777>x 0";
            }
            else
            {
                this.amountGO.SetActive(false);
            }

			// Portrait screens at least 0.66 wide per unit of height shrink the card to 85%. 1080
			// by 1620 gives 0.667 and is scaled, while 1080 by 1920 gives 0.5625 and is not.
			if (AppManager.I.displayType == DisplayType.Portrait && (float)Screen.width / Screen.height >= 0.66f)
			{
				this.cardFaceImage.transform.localScale = new Vector3(0.85f, 0.85f, 0.85f);
			}
			else
			{
				this.cardFaceImage.transform.localScale = Vector3.one;
			}

			if (AppManager.I.displayType == DisplayType.PortraitLarge)
			{
				if (this.CurrentCardFrontIsLandscape())
				{
					this.cardFaceImage.rectTransform.localRotation = Quaternion.Euler(new Vector3(0f, 0f, 90f));
				}
				else
				{
					this.cardFaceImage.rectTransform.localRotation = Quaternion.identity;
				}
			}

			this.cardFaceImage.sprite = this.frontSprite;
		}

		public override void Reset(bool hide = true)
		{
			// The sprites and textures made by Present are released, or each card shown would
			// keep its images in memory.
			if (this.frontSprite != null) { Destroy(this.frontSprite.texture); Destroy(this.frontSprite); }
			if (this.backSprite != null) { Destroy(this.backSprite.texture); Destroy(this.backSprite); }
			this.frontSprite = null;
			this.backSprite = null;

			base.Reset(hide);
		}

		/// <summary>
		/// Front and back differ: Structure is landscape on both sides, Symptom only on the front
		/// and Saint only on the back.
		/// </summary>
		bool CurrentCardFrontIsLandscape()
		{
			return AppManager.CurrentCard.CardData.type == "Structure" || 
					AppManager.CurrentCard.CardData.type == "Symptom";
		}

		bool CurrentCardBackIsLandscape()
		{
			return AppManager.CurrentCard.CardData.type == "Saint" || 
					AppManager.CurrentCard.CardData.type == "Structure";
		}

		/// <summary>
		/// While a touch lasts, _firstPos holds where it began and _dragMagnitude its horizontal
		/// distance. For half a second after any switch, the touch is treated as released, so a
		/// held finger later starts a new measurement from where it then is.
		/// </summary>
		void Update()
		{
			_touchPos = _basePos;
			if (Input.touchCount > 0)
			{
				_touchPos = Input.GetTouch(0).position;
			}

			// On a 1080-wide screen, this threshold is 216 pixels on PortraitLarge and 108
			// otherwise.
			float swipeMagnitude = AppManager.I.displayType == DisplayType.PortraitLarge ? (Screen.width * 0.2f) : (Screen.width * 0.1f);
			if (_touchPos != _basePos && Time.time - _lastSwitchTime > 0.5f)
			{
				if (!_bIsTouching)
				{
					_firstPos = _touchPos;
				}

				_dragMagnitude = Mathf.Abs(_touchPos.x - _firstPos.x);
				_lastPos = _touchPos;
				_bIsTouching = true;
			}
			else
			{
				_dragMagnitude = 0;
				_bIsTouching = false;
			}

			// A swipe must pass the threshold and be more horizontal than vertical; left and right
			// both flip the face.
			if (_touchPos != _basePos && _dragMagnitude > swipeMagnitude && Mathf.Abs(_lastPos.x - _firstPos.x) > Mathf.Abs(_lastPos.y - _firstPos.y))
			{
				if (_lastPos.x < _firstPos.x)
				{
					this.SwitchCardFace();
				}
				else if (_lastPos.x > _firstPos.x)
				{
					this.SwitchCardFace();
				}

				_firstPos = _touchPos;
				_lastPos = _touchPos;
				_dragMagnitude = 0;
			}
		}

		/// <summary>
		/// Goes from front to back when a back sprite exists, otherwise to the front when one
		/// exists, setting the PortraitLarge rotation for the face shown. Every call restarts the
		/// cooldown, even when nothing changes, as for a card with no back.
		/// </summary>
		void SwitchCardFace()
		{
			_lastSwitchTime = Time.time;
			if (this.cardFaceImage.sprite == this.frontSprite && this.backSprite != null)
			{
				if (AppManager.I.displayType == DisplayType.PortraitLarge)
				{
					if (this.CurrentCardBackIsLandscape())
					{
						this.cardFaceImage.rectTransform.localRotation = Quaternion.Euler(new Vector3(0f, 0f, 90f));
					}
					else
					{
						this.cardFaceImage.rectTransform.localRotation = Quaternion.identity;
					}
				}

				this.cardFaceImage.sprite = this.backSprite;
			}
			else
			{
				if (this.frontSprite != null)
				{
					if (AppManager.I.displayType == DisplayType.PortraitLarge)
					{
						if (this.CurrentCardFrontIsLandscape())
						{
							this.cardFaceImage.rectTransform.localRotation = Quaternion.Euler(new Vector3(0f, 0f, 90f));
						}
						else
						{
							this.cardFaceImage.rectTransform.localRotation = Quaternion.identity;
						}
					}

					this.cardFaceImage.sprite = this.frontSprite;
				}
			}
		}
	}
}
