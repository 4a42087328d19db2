/*
 * One requirement row. Populate sets the texts and target fill and resets the bar to empty, and
 * the ShowProgress coroutine waits 0.8 seconds before easing the bar toward the target.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;

public class QuestRequirementsItem : MonoBehaviour {
	public Image imgProgress;
	public Text txtProgress;
	public Text txtDescription;
	public GameObject active;
	public GameObject inactive;

	private float fillMax = 1;

	public void Populate(string description, float progress, string txt_progress){
		txtProgress.text = txt_progress;
		txtDescription.text = description;
		imgProgress.fillAmount = 0;
		fillMax = progress;
		// Only a progress of exactly 1 counts as complete, so 0.999 shows the inactive state.
		inactive.SetActive(progress != 1);
		active.SetActive(progress == 1);
	} 
	public IEnumerator ShowProgress(){
		yield return new WaitForSeconds(.8f);
		float currentVelocity = 0;
		while(imgProgress.fillAmount < fillMax){
			imgProgress.fillAmount = Mathf.SmoothDamp(imgProgress.fillAmount, fillMax, ref currentVelocity, .5f);
			yield return new WaitForEndOfFrame();
		}
	}
}
