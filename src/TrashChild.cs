/*
 * Controls a row of trash sprites: how many show, their flip, rotation and shift, and whether they
 * render; OnDisable undoes the last shift.
 */
using UnityEngine;

public class TrashChild : MonoBehaviour {
	public SpriteRenderer[] trashes;

	Vector3 offset = Vector3.zero;

	bool isAutoRotate;

	int currSize;

	void OnDisable(){
		SetChildPositionOffset (-offset);
		offset = Vector3.zero;
	}

	public void SetSize(int size){
		currSize = size;
		for (int i = 0; i < trashes.Length; i++) {
			trashes [i].enabled = true;
			// For size 2 and four trashes, indices 0 and 1 stay active and 2 and 3 are
			// deactivated.
			trashes[i].gameObject.SetActive(i < size);
		}
	}

	public void SetFlip(float x = 1f, float y = 1f){
		transform.SetScale (x, y);
	}

	public void SetHide(bool isRandom = false){
		int randomHide = UnityEngine.Random.Range (0, trashes.Length);
		for (int i = 0; i < trashes.Length; i++) {
			// isRandom deactivates exactly one random child; otherwise all of them are shown.
			trashes [i].gameObject.SetActive (!(isRandom && randomHide == i));
		}
	}

	public void SetChildRotate(float rotate){
		for (int i = 0; i < trashes.Length; i++) {
			trashes [i].transform.SetRotation2D (rotate, Space.Self);
		}
	}

	public void SetChildPositionOffset(Vector3 os){
		offset = os;
		for (int i = 0; i < trashes.Length; i++) {
			trashes [i].transform.localPosition += offset;
		}
	}

	public void SetActive(bool active){
		for (int i = 0; i < trashes.Length; i++) {
			// Indices at or past currSize never render, whatever active is.
			trashes [i].enabled = active && i < currSize;
		}
	}
}
