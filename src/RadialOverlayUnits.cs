/*
 * Radial panel for a selected unit: Populate only shows it, and only recall acts, asking Village
 * to recall the parent overlay's unit and then hiding.
 */
using UnityEngine;
using UnityEngine.UI;

public class RadialOverlayUnits : MonoBehaviour {

	RadialOverlay ParentInstance;
	Animator AnimationControler;

	void Awake() {
		ParentInstance = transform.parent.GetComponent<RadialOverlay>();
		AnimationControler = GetComponent<Animator>();
		AnimationControler.speed = 2.5f;
	}

	public void Populate(int unitDbId) {
		Show();
	}

	public void OnInfoClick() {
		
	}
	
	public void OnMoveClick() {
		
	}
	
	public void OnHealClick() {
		
	}


	public void OnRecallClick() {
		Village.instance.RecallUnit(ParentInstance.unitDbId);
		Hide();
	}




	public void Show() {
		if (!gameObject.activeSelf) {
			gameObject.SetActive(true);
		}
	}

	/// <summary>
	/// An inactive parent means no animation can run, so the panel is deactivated directly and the
	/// parent is notified.
	/// </summary>
	public void Hide() {
		if (gameObject.activeSelf) {
			if (gameObject.activeInHierarchy)
				AnimationControler.SetBool("Visible", false);
			else
				AnimationHideDone();
		} 
	}

	public void AnimationHideDone() {
		this.gameObject.SetActive(false);
		ParentInstance.SubAnimationDone();
	}
}
