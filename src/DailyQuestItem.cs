/*
 * Shows one daily quest row and runs its reward claim. Populate fills the reward icon and amount
 * from the first reward and the progress bar from the first requirement, sets grayscale and
 * claimed state, then works out where the reward flight should land on the category's overall
 * progress bar. OnClaimReward checks for storage overflow and either asks for confirmation or goes
 * straight to OnClaimConfirm, which starts ClaimRewardAnimation. That coroutine reports the claim
 * to the quests window and sends animatedBackground toward a slot of the overall bar, and
 * EndOfAnimation marks the row claimed.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;

public class DailyQuestItem : MonoBehaviour 
{
	public Image rewardIcon;
	public Text rewardAmountText;
	public Text requirementText;
	public Image progressBar;
	public Text progressText;
	public GameObject isDoneCheckBox;
	public GameObject section;
	public Quest quest;
	public Button claimRewardButton;
	public GameObject claimedQuestGO;
	public Material unclaimedMaterial;
	public RawImage rewardBackground;
	public Animator rewardAnimator;
	public CurvedLerp animatedBackground;

	/// <summary>
	/// When true, OnClaimReward skips the storage-overflow check and ClaimRewardAnimation does not
	/// report the claim to the quests window; Populate resets it to false.
	/// </summary>
	public bool autoClaimed;

	private QuestsWindow questWindowScript;
	/// <summary>
	/// World-space anchors set by CalculateCurvedLerpDestination: the centre x of the first of four
	/// slots, counted from the left for economy or from the right for military, the slot width, and
	/// the bar's vertical midpoint.
	/// </summary>
	private float InitialLeftPosX;
	private float InitialRightPosX;
	private float StepPosXValue;
	private float InitialPosY;

	
	public void Populate(Quest dailyQuest, QuestsWindow questWnd)
	{
		autoClaimed = false;
		rewardAnimator.enabled = true;
		questWindowScript = questWnd;

		quest = dailyQuest;

		// Only rewards[0] is shown, using the first positive amount among wealth, workers and
		// gems, and goods only when all three are zero.
		if (quest.rewards != null && quest.rewards.Count > 0)
		{
			GameResources gr = quest.rewards [0];
			
			if (gr != null)
			{
				if (gr.Wealth > 0)
				{
					rewardIcon.sprite = StaticData.getIcon("wealth");
					rewardAmountText.text = StaticData.NumberFormat(gr.Wealth, true);
				}
				else if (gr.Workers > 0)
				{
					rewardIcon.sprite = StaticData.getIcon("workers");
					rewardAmountText.text = StaticData.NumberFormat(gr.Workers, true);
				}
				else if (gr.Gems > 0)
				{
					rewardIcon.sprite = StaticData.getIcon("crystal");
					rewardAmountText.text = StaticData.NumberFormat(gr.Gems, true);
				}
				else if (gr.Goods != null && gr.Goods.Count > 0)
				{
					// Each pass overwrites the icon and text, so with several goods the last key
					// enumerated is the one shown.
					foreach (int key in gr.Goods.Keys)
					{
						rewardIcon.sprite = StaticData.getIcon (StaticData.AllGoods [key].name);
						rewardAmountText.text = StaticData.NumberFormat (gr.Goods [key], true);
					}
				}
			}
		}
		
		if (quest.requirements != null && quest.requirements.Count > 0) 
		{
			requirementText.text = Translations.Translate(quest.title);
			
			// Only the first requirement drives the bar: current 3 and total 10 give fill 0.3 and
			// the text 3/10.
			QuestRequirement rq = quest.requirements [0];
			
			if (rq != null)
			{
				progressBar.fillAmount = (float)rq.current / (float)rq.total;
				progressText.text = rq.current + "/" + rq.total;
			}
		}		
		
		isDoneCheckBox.SetActive(quest.is_completed);
		claimRewardButton.interactable = quest.is_completed;
		
		if (quest.is_completed) 
		{
			GuiManager.gui.RemoveGrayscale(section, false);
			GuiManager.gui.RemoveGrayscale(claimRewardButton.gameObject, true);

			if (!quest.is_reward_claimed)
			{
				rewardBackground.material = unclaimedMaterial;
			}
		} 
		else 
		{
			GuiManager.gui.SetToGrayscale(section, false);
			GuiManager.gui.SetToGrayscale(claimRewardButton.gameObject, true);
		}

		// A claimed quest shows its claimed marker in place of the claim button.
		if (quest.is_reward_claimed)
		{
			claimedQuestGO.SetActive(true);
			claimRewardButton.gameObject.SetActive(false);
		}
		else
		{
			claimedQuestGO.SetActive(false);
			claimRewardButton.gameObject.SetActive(true);
		}

		// Must run after questWindowScript is set above, because it reads that window's overall
		// bars.
		CalculateCurvedLerpDestination();
	}

	private void CalculateCurvedLerpDestination()
	{
		if (quest.category == 1)
		{//means is economy quest

			Vector2 leftBound = questWindowScript.economyOverallProgressBar.rectTransform.TransformPoint(questWindowScript.economyOverallProgressBar.rectTransform.rect.min);
			Vector2 rightBound = questWindowScript.economyOverallProgressBar.rectTransform.TransformPoint(questWindowScript.economyOverallProgressBar.rectTransform.rect.max);

			float xLength = rightBound.x-leftBound.x;

			// The overall bar is split into four equal slots: for a bar spanning x 0 to 400 the
			// step is 100 and the first slot centre is 50.
			StepPosXValue = xLength / 4;
			
			InitialLeftPosX = leftBound.x + StepPosXValue / 2;

			// Vertical midpoint of the bar.
			InitialPosY = rightBound.y - (rightBound.y - leftBound.y) / 2;
		}
		else {
			
			Vector2 leftBound = questWindowScript.militaryOverallProgressBar.rectTransform.TransformPoint(questWindowScript.militaryOverallProgressBar.rectTransform.rect.min);
			Vector2 rightBound = questWindowScript.militaryOverallProgressBar.rectTransform.TransformPoint(questWindowScript.militaryOverallProgressBar.rectTransform.rect.max);

			float xLength = rightBound.x-leftBound.x;
			
			StepPosXValue = xLength / 4;
			
			// Military slots count from the right: on the same 0 to 400 bar the first centre is
			// 350.
			InitialRightPosX = rightBound.x - StepPosXValue / 2;

			InitialPosY = rightBound.y - (rightBound.y - leftBound.y) / 2;
		}

	}

	public void OnClaimReward()
	{
		if (quest.is_reward_claimed)
			return;
		
		if (!autoClaimed)
		{
						
			int wealthFromReward = 0;
			int workersFromReward = 0;
			
			// Wealth takes precedence over workers. A gems or goods reward leaves both amounts at
			// 0, so no overflow dialog appears.
			GameResources gr = quest.rewards [0];
			if (gr.Wealth > 0) 
				wealthFromReward = gr.Wealth;
			else if (gr.Workers > 0)
				workersFromReward = gr.Workers;
			
			// Overflow is the amount that would exceed storage: wealth 900, capacity 1000 and
			// reward 300 give 200.
			int overflowWealth = (StaticData.MyCastle.wealth + wealthFromReward) - StaticData.MyCastle.storage_wealth;
			int overflowWorkers = (StaticData.MyCastle.workers + workersFromReward) - StaticData.MyCastle.storage_workers;
			
			if ((wealthFromReward > 0 && overflowWealth > 0) || (workersFromReward > 0 && overflowWorkers > 0))
			{
				// If the castle is already over capacity, the existing excess is removed so that
				// only reward lost is counted: wealth 1100, capacity 1000 and reward 300 give 400
				// minus 100, which is 300.
				if (StaticData.MyCastle.wealth > StaticData.MyCastle.storage_wealth)
					overflowWealth -= StaticData.MyCastle.wealth - StaticData.MyCastle.storage_wealth;
				
				if (StaticData.MyCastle.workers > StaticData.MyCastle.storage_workers)
					overflowWorkers -= StaticData.MyCastle.workers - StaticData.MyCastle.storage_workers;
				
				// OnClaimConfirm runs only if the player accepts. Cancelling leaves the quest
				// unclaimed and the button interactable.
				GuiManager.gui.ShowConfirmDialogWindow(Translations.Translate("claim_reward_storage_overflow"), OnClaimConfirm, null, "confirm_ok", "confirm_cancel");
				GuiManager.gui.ConfirmDialogWindow.PopulateStorageOverflow(overflowWealth, overflowWorkers);
				
				return;
			}
		}
		
		OnClaimConfirm();
	}
	
	private void OnClaimConfirm()
	{
		// Blocks repeat claims while the animation plays; EndOfAnimation turns it back on.
		claimRewardButton.interactable = false;
		StartCoroutine(ClaimRewardAnimation());
	}
	
	private IEnumerator ClaimRewardAnimation()
	{
		rewardAnimator.enabled = true;
		rewardAnimator.SetTrigger(questWindowScript.RewardAnimationPlayHash);
		
		if (!autoClaimed)
		{
			questWindowScript.OnDailyQuestClaim(quest.quest_id);
		}

		// Waits one frame before reading the start position and the overall bar progress, which
		// are read after OnDailyQuestClaim has run.
		yield return true;

		animatedBackground.startPos = rewardBackground.transform.position;
		float newDeviationX = 0.0f;

		if (quest.category == 1)
		{
			// Progress 1 lands on the first slot centre and each further point moves one step to
			// the right, so progress 3 with step 100 and first centre 50 lands at 250.
			float newPosX = InitialLeftPosX + StepPosXValue*(questWindowScript.economyDailyOverallBarProgress - 1);
			animatedBackground.endPosition = new Vector2(newPosX, InitialPosY);
			
			newDeviationX = (animatedBackground.endPosition.x - animatedBackground.startPos.x) * 0.25f;
		}
		else
		{
			float newPosX = InitialRightPosX - StepPosXValue*(questWindowScript.militaryDailyOverallBarProgress - 1);
			animatedBackground.endPosition = new Vector2(newPosX, InitialPosY);
			
			// Equals (end − start) × 0.25, the same value the economy branch computes.
			newDeviationX = (animatedBackground.startPos.x - animatedBackground.endPosition.x) * (-0.25f);
		}

		animatedBackground.deviationFactorX = newDeviationX;
		animatedBackground.Begin(true);
	}

	/// <summary>
	/// Finishes the claim by showing the claimed marker and hiding the button, and restores the
	/// interactable state that OnClaimConfirm cleared.
	/// </summary>
	public void EndOfAnimation()
	{
		claimedQuestGO.SetActive(true);
		claimRewardButton.interactable = true;
		
		claimRewardButton.gameObject.SetActive(false);
	}
}
