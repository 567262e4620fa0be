/*
 * Handles a card dropped onto the evolve slot. It copies the dragged card into the second card
 * display and records it in EvolutionManager's static selection fields. When tutorial mode is on,
 * it also advances the tutorial.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class EvolveOnDropHandler : MonoBehaviour, IEventSystemHandler, IDropHandler {
	
	public static bool dropped = false;
	public EvolveCardInfo card2;
	public Text selectACardText;
	CardData draggingCardData;
	CardMeta draggingCardMeta;
	
	public void OnDrop(PointerEventData data) {
		
		// Drops are ignored unless a card drag is in progress.
		if(EvolutionManager.isDraggingCard)
		{
			dropped = true;
			draggingCardData = data.pointerDrag.GetComponent<EvolveCardInfo>().cardData;
			draggingCardMeta = data.pointerDrag.GetComponent<EvolveCardInfo>().cardMeta;
			selectACardText.gameObject.SetActive(false);
			card2.gameObject.SetActive(true);
			// The sprite index is the stage minus one, so stage 3 loads image 2. With no card data
			// it falls back to 0.
			int stg = 0;
			if(draggingCardData != null)
			{
				stg = draggingCardData.stage - 1;
			}
			draggingCardMeta.loadImageToSprite(null, card2.gameObject.GetComponent<Image>(), stg);
			card2.InitCard(draggingCardData, draggingCardMeta);
			EvolutionManager.selectedCard = data.pointerDrag;
			EvolutionManager.selectedCardData = draggingCardData;
			
			
			EvolutionManager evoMgr = FindObjectOfType(typeof(EvolutionManager)) as EvolutionManager;
			if(evoMgr != null)
			{
				if(evoMgr.isTutorialModeOn)
				{
					// Switches the canvas to camera space before moving on to the evolve step.
					evoMgr.canvas.renderMode = RenderMode.ScreenSpaceCamera;
					EvolutionTutorial evoTut = evoMgr.gameObject.GetComponent<EvolutionTutorial>();
					evoTut.NextTutorial();
				}
			}
		}
	}

}
