using System;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using DG.Tweening;
using ZALDELIA;

namespace ZALDELIA.Solvivia
{
	public class OverlayView : BaseView
	{
		public Button backgroundButton;
		public Image loadingWheelImage;
		public TextMeshProUGUI loadingMessageText;
		public TextMeshProUGUI interactMessageText;
		public Image loadingGreyImage;
		public Image loadingImage;
		public TextMeshProUGUI loadPercentText;
		public TextMeshProUGUI copyrightText;

		public void Awake ()
		{
			// Each Find uses a fixed child name, so renaming a child in the hierarchy breaks Awake
			// with a null reference.
			backgroundButton = transform.Find ("Background button").GetComponent<Button> ();
			// Once found, the wheel is tweened by adding 360 degrees about z every 2 seconds with
			// linear easing, and a loop count of -1 repeats that forever, giving a steady turn
			// every 2 seconds.
			loadingWheelImage = transform.Find ("Loading wheel image").GetComponent<Image> ();
			loadingMessageText = transform.Find ("Loading message text").GetComponent<TextMeshProUGUI> ();
			interactMessageText = transform.Find ("Interact message text").GetComponent<TextMeshProUGUI> ();
			loadingGreyImage = transform.Find ("Loading grey image").GetComponent<Image> ();
			loadingImage = transform.Find ("Loading image").GetComponent<Image> ();
			loadPercentText = transform.Find ("Load percentage text").GetComponent<TextMeshProUGUI> ();
			copyrightText = transform.Find ("Copyright text").GetComponent<TextMeshProUGUI> ();

			// Setup the loading wheel tween
			loadingWheelImage.rectTransform.DORotate (new Vector3 (0f, 0f, 360f), 2f, RotateMode.LocalAxisAdd).SetEase (Ease.Linear).SetLoops (-1);

			// copyright
			int year = DateTime.Now.Year;
			// The clock year decides the text: up to 2017 prints the single year, and any later
			// year prints a range from 2017 to the current year.
			if (year > 2017) {
				copyrightText.text = string.Format ("© 2017-{0} FendaLor Games", year);
			} else {
				copyrightText.text = "© 2017 FendaLor Games";
			}
		}
	}
}
