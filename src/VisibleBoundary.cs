/*
 * When an object leaves this trigger, bullet roots are deactivated and enemy roots have their
 * DammageController told they left the visible area.
 */
using UnityEngine;

public class VisibleBoundary : MonoBehaviour {

	private void OnTriggerExit(Collider other) {
		GameObject go = other.transform.root.gameObject;
		if(go.tag == "PlayerBullet" || go.tag == "EnnemyBullet") {
			go.SetActive(false);
		} else if (go.tag == "Ennemy") {
			DammageController dammageController = go.GetComponent<DammageController>();
			if (dammageController != null) {
				dammageController.onLeaveVisibleArea();
			}
		}
	}
}
