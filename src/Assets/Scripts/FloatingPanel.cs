/*
 * Shows a reusable "-amount" price tag with a gold or silver icon taken from purPowerUp. The tag
 * fades out and rises, then is restored and hidden. Init activates the panel and starts
 * AnimateFloating.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

using UnityEngine.UI;

public class FloatingPanel : MonoBehaviour {


	public Image currencyImage;
	public Text amountText;

    public PurchasePowerUp purPowerUp;

    Color textColor;
    Vector3 orgPos;


    void Start()
    {
        textColor = amountText.color;
        orgPos = transform.localPosition;
    }

    public void Init(storePriceTypes priceType, int amount)
    {
        gameObject.SetActive(true);

        if (priceType == storePriceTypes.gold) {
            currencyImage.sprite = purPowerUp.goldSprite;
            textColor = Color.yellow;
        }
        else{
            currencyImage.sprite = purPowerUp.silverSprite;
            textColor = Color.white;
        }

        amountText.text = "-" + amount;
        StartCoroutine(AnimateFloating());
    }

    IEnumerator AnimateFloating()
    {
        amountText.color = textColor;
        Color fadeColor = new Color(textColor.r, textColor.g, textColor.b, 0f);
        
        // Each frame the colours move a deltaTime fraction toward transparent. For example, icon
        // alpha 1 at deltaTime 0.02 becomes 0.98, and the loop ends once alpha decays to 0.1.
        while (currencyImage.color.a > 0.1f)
        {
            currencyImage.color = Color.Lerp(currencyImage.color, new Color(1, 1, 1, 0f), Time.deltaTime);
            amountText.color = Color.Lerp(amountText.color, fadeColor, Time.deltaTime);

            // The target is always one unit above, so each frame moves 25 × deltaTime units,
            // capped at one.
            transform.localPosition = Vector3.MoveTowards(transform.localPosition, transform.localPosition + Vector3.up, 25 * Time.deltaTime);
            yield return null;
        }

        // Colour and position are reset before hiding, so the next Init starts from the original
        // state.
        currencyImage.color = new Color(1, 1, 1, 1f);
        amountText.color = textColor;
        transform.localPosition = orgPos;
        gameObject.SetActive(false);
    }
}
