using UnityEngine;
using TMPro;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using System;

namespace ZALDELIA.Solvivia
{
	public class BackgroundView : BaseView
	{
		public TextMeshProUGUI copyrightText;
		
		public void Awake()
		{
			this.copyrightText = this.transform.Find("Copyright text").GetComponent<TextMeshProUGUI>();
			int year = DateTime.Now.Year;
			// Shows a year range only once the current year is past 2017, for example "©
			// 2017-2025" in 2025.
			if (year > 2017)
			{
				this.copyrightText.text = string.Format("© 2017-{0} Blue Harbor Studio", year);
			}
			else
			{
				this.copyrightText.text = "© 2017 Blue Harbor Studio";
			}
		}
	}
}
