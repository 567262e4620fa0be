/*
 * Shows one tournament prize tier. Init reads a TournamentAwardMeta, labels its rank range, tints
 * the panel red when a finished tournament put the player in that range, and shows or hides the
 * card, gold, silver and extra reward widgets to match the award. It stores the card meta id and
 * extra reward text so the button handlers OpenDetail and OpenExtraReward can use them later.
 */
using UnityEngine;
using UnityEngine.UI;

public class PrizePanel : MonoBehaviour
{

    public Text rankText;     //this means The range of rank based on the award data. e.g: 1 - 2, the rank value means only rank 1
    public Image rewardedCardImage;
    public Text goldText;
    public Text silverText;
    public Image goldImage;
    public Image silverImage;

    public Image extraRewardImage;

    public Sprite gold;
    public Sprite silver;

    /// <summary>
    /// Init overwrites both from the award, lowerRank from rankTierTop and upperRank from
    /// rankTierBottom, so inspector values do not last.
    /// </summary>
    public int lowerRank;
    public int upperRank; // in case only 1 rank is called, just leave this 0 

    /// <summary>
    /// Filled in Start from a component on this same object; OpenDetail calls through it.
    /// </summary>
    OpenCardDetail cardDetailCanvas;
    string cardMetaId;
    CardMeta rewardedCardMeta;

    string otherRewardText;

    void Start()
    {
        cardDetailCanvas = gameObject.GetComponent<OpenCardDetail>();
    }

    public void Init(TournamentAwardMeta award, bool tournamentOver = false)
    {
        lowerRank = award.rankTierTop;
        upperRank = award.rankTierBottom;
        string rewardedCardData = string.Empty;
        // The player's rank only matters when tournamentOver is true; otherwise isMyRank stays
        // false.
        int userRank = ServerData.Instance.tourServerData.playerRank;
        bool isMyRank = false;

        if (award.cardIdRewards.Count > 0)
        {
            // Only the first card id is used; with no card rewards, cardMetaId keeps whatever it
            // held before.
            rewardedCardData = award.cardIdRewards[0];
            cardMetaId = rewardedCardData;
        }

        int goldReward = award.goldReward;
        int silReward = award.silverReward;

        // Example: top 3 and bottom 10 give "Rank 3 - 10 : " and match player ranks 3 to 10; top
        // 11 and bottom 0 give "Other ranks :" and match rank 11 or lower placings; top 1 and
        // bottom 1 give "Rank 1 : ".
        if (lowerRank != upperRank)
        {
            if (upperRank > 0)
            {
                rankText.text = "Rank " + lowerRank + " - " + upperRank + " : ";

                if(tournamentOver && (userRank >= lowerRank &&  userRank <= upperRank))
                {
                    isMyRank = true;
                }
            }
            else
            {
                rankText.text = "Other ranks :";

                if (tournamentOver && (userRank >= lowerRank))
                {
                    isMyRank = true;
                }
            }
        }
        else
        {
            rankText.text = "Rank " + lowerRank + " : ";
            if(tournamentOver && (userRank == lowerRank))
            {
                isMyRank = true;
            }
        }

        if(isMyRank)
        {
            gameObject.GetComponent<Image>().color = Color.red;
        }

        if (rewardedCardData != string.Empty)
        {
            // The card id indexes cardsMetaList, and the card art is loaded into
            // rewardedCardImage.
            CardMeta cardMeta = ServerData.Instance.cardsMetaList[rewardedCardData];
            rewardedCardMeta = cardMeta;
            cardMeta.loadImageToSprite(null, rewardedCardImage);
        }
        else
        {
            rewardedCardImage.gameObject.SetActive(false);
        }


        // An amount of zero or less hides both the label and the icon.
        if (goldReward > 0)
        {
            goldText.text = goldReward.ToString();
            goldImage.gameObject.SetActive(true);
        }
        else
        {
            goldText.gameObject.SetActive(false);
            goldImage.gameObject.SetActive(false);
        }

        if (silReward > 0)
        {
            silverText.text = silReward.ToString();
            silverImage.gameObject.SetActive(true);
        }
        else
        {
            silverText.gameObject.SetActive(false);
            silverImage.gameObject.SetActive(false);
        }
        // A non-empty text shows the extra reward button and keeps the text for OpenExtraReward.
        if (award.otherAwardText != string.Empty)
        {
            extraRewardImage.gameObject.SetActive(true);
            otherRewardText = award.otherAwardText;
        }
        else
        {
            extraRewardImage.gameObject.SetActive(false);
        }
    }

    public void OpenDetail()
    {
        // These static fields pass the choice to OpenCardDetail; cardDataObjectID is cleared so
        // only the meta id is set.
        OpenCardDetail.cardMetaObjectID = cardMetaId;
        Debug.Log("CARD META ID:"+OpenCardDetail.cardMetaObjectID);
        OpenCardDetail.cardDataObjectID = string.Empty;
        cardDetailCanvas.OpenCardDetailPanel();
    }

    public void OpenExtraReward()
    {
        
        // The click sound plays only when an object named soundObj exists.
        if (GameObject.Find("soundObj") != null)
            GameObject.Find("soundObj").GetComponent<GameSound>().PlayButtonSound();
        GameObject confPanel = Instantiate(Resources.Load("Prefabs/UI_Utilities/Confirmation Panel")) as GameObject;
        //Set parent to the tour canvaas
        confPanel.transform.SetParent(gameObject.transform.parent.gameObject.transform.parent.transform.parent.transform, false);
        // The confirmation panel shows the stored extra reward text and destroys itself from its
        // OK callback.
        ConfirmationManager confMan = confPanel.GetComponent<ConfirmationManager>();
        string msg = otherRewardText;
        confMan.Init(msg, delegate
        {
            DestroyObject(confPanel);
        },
            string.Empty, 0, "OK");
    }

    void DestroyPanel(GameObject gO)
    {
        Destroy(gO);
    }
}
