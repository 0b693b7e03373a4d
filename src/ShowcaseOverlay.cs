/*
 * Fills and shows a store overlay in one of two modes. Show sets a coloured title, a description
 * and an optional count, and hides the price label. ShowCost sets a default-coloured title and a
 * price, and hides the description. Both activate the overlay, and Highlight replays its animation
 * when one is assigned.
 */
using UnityEngine;

public class ShowcaseOverlay : MonoBehaviour {
	

	public UILabel labelTitle;
	public UILabel labelDescription;
	public UILabel labelCount;
	public UILabel labelCurrency;
	public Animation anim;

	public Color defaultColor = new Color(1,1,1);
	


	/////////////////////////////////////////////////////////// PUBLIC ///////////////////////////////////////////////////////////
	public void Show ( string title, string description, Color titleColor, int count = 0 ) {
		labelTitle.color = titleColor;
		labelTitle.text = title;
		labelDescription.text = description;
		labelDescription.gameObject.SetActive(true);

		if( labelCount ) {
			// A count of 3 reads "x3"; zero or a negative count hides the label.
			if( count > 0 ) {
				labelCount.gameObject.SetActive(true);
				labelCount.text = "x" + count;
			} else {
				labelCount.gameObject.SetActive(false);
			}
		}

		if( labelCurrency ) {
			labelCurrency.gameObject.SetActive(false);
		}

		gameObject.SetActive(true);
	}
	public void ShowCost ( string title, int cost, bool gemsAsCurrency = true ) {
		
		labelTitle.color = defaultColor;
		labelTitle.text = title;
		
		if( labelCurrency ) {
			labelCurrency.gameObject.SetActive(true);
			if( gemsAsCurrency ) {
				// The cost follows a currency token, so a cost of 50 with gems gives "{G} 50".
				labelCurrency.text = "{G} " + cost;
			} else {
				labelCurrency.text = "{C} " + cost;
			}
		}

		labelDescription.gameObject.SetActive(false);

		gameObject.SetActive(true);
	}
	public void Highlight () {
		if( anim ) {
			anim.Play();
		}
	}
	
}
