/*
 * Picks one of three star-marker transform arrays by star count and aligns its own height with the
 * gameplay canvas when enabled.
 */
using UnityEngine;
using VIEW;

public class StarGroup : MonoBehaviour {
	public Transform[] oneStarGroup;
	public Transform[] twoStarGroup;
	public Transform[] threeStarGroup;
	public Transform player;

	void OnEnable(){
		if (GameUIManager.instance != null) {
			if (GameUIManager.instance.gamePlayCanvas != null) {
				transform.SetLocalY(GameUIManager.instance.gamePlayCanvas.transform.GetChild(0).position.y);
			}
		}
	}

	public Transform[] GetStarGroup(int count){
		switch (count) {
		case 1: return oneStarGroup;
		case 2: return twoStarGroup;
		case 3: return threeStarGroup;
		}
		// Counts outside 1 to 3, such as 0 or 4, fall back to the one-star group.
		return oneStarGroup;
	}
}
