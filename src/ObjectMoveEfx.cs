/*
 * Runs a pooled star or circle effect. It moves along a curve bent by a direction offset over the
 * length of a zoom animation clip, rotating as it goes. It then holds still, fades out, calls an
 * optional callback and returns to the pool. Run resets position and scale before the coroutine
 * starts, because the object is reused.
 */
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;

public class ObjectMoveEfx : MonoBehaviour
{
	public AnimationClip[] zoomClips;
	public SpriteRenderer star;
	public SpriteRenderer circle;
	private TrailRenderer trail;
	private Animator anim;
	private System.Action onCompleted;
	public float timeStandOnScene = 1f, timeFadeOut = 1f;
	
	void Awake()
	{
		anim = GetComponent<Animator>();
		trail = GetComponent<TrailRenderer>();
	}

	public void Run(ObjectMoveType type, Vector3 from, Vector3 to, float rotate, int clipIndex, Vector3 dir, System.Action onComp = null)
	{
		// A NaN target sends the object straight back to the pool, and the callback is never
		// called.
		if (float.IsNaN(to.x) || float.IsNaN(to.y)) {
			gameObject.Recycle();
			return;
		}
		
		star.gameObject.SetActive(type == ObjectMoveType.STAR);
		circle.gameObject.SetActive(type == ObjectMoveType.CIRCLE);
		
		from.z = to.z = 0;
		transform.SetScale(1);
		transform.localPosition = from;
		
		this.onCompleted = onComp;
		StartCoroutine(MovePlayer(from, to, rotate, clipIndex, dir));
	}
	
	IEnumerator MovePlayer(Vector3 from, Vector3 to, float rotate, int clipIndex, Vector3 dir)
	{
		// Out-of-range indexes are clamped, e.g. 5 with three clips picks clip 2.
		var animClip = zoomClips[Mathf.Clamp(clipIndex, 0, zoomClips.Length-1)];
		anim.SetTrigger(animClip.name);
		
		var t = 0f;
		while (t < animClip.length)
		{
			t += Time.deltaTime;
			// For clips named with Idle, both sprites are hidden and the position is left
			// unchanged.
			if (!animClip.name.Contains("Idle"))
			{
				star.SetAlpha(1);
				circle.SetAlpha(1);
				var fraction = (t / animClip.length);
				// The midpoint control point from + dir bends the path sideways.
				transform.localPosition = CalculateQuadraticBezierPoint(fraction, from, from + dir, to);
				
				transform.SetRotation2D(Mathf.Lerp(0, rotate, fraction), Space.World);
				trail.startWidth = 0.25f * transform.GetScaleX();
			}
			else
			{
				star.SetAlpha(0);
				circle.SetAlpha(0);
			}
			
			yield return null;
		}
		transform.localPosition = to;
		
		yield return new WaitForSeconds(timeStandOnScene);
		
		t = 0;
		while (t < timeFadeOut)
		{
			t += Time.deltaTime;
			var fraction = (t / timeFadeOut);
			var alphaVal = Mathf.Lerp(1, 0, fraction);
			star.SetAlpha(alphaVal);
			circle.SetAlpha(alphaVal);
			yield return null;
		}
		
		if (this.onCompleted != null) {
			this.onCompleted();
		}
		
		gameObject.Recycle();
	}
	
	/// <summary>
	/// Computes the quadratic Bézier point u²p0 + 2utp1 + t²p2, e.g. t 0.5 gives 0.25p0 + 0.5p1 +
	/// 0.25p2. From t 0.95 on, it snaps to p2 if still more than 0.05 away.
	/// </summary>
	Vector3 CalculateQuadraticBezierPoint(float t, Vector3 p0, Vector3 p1, Vector3 p2) {
		float u = 1 - t;
		float tt = t*t;
		float uu = u*u;
		
		Vector3 p = uu * p0;
		p += 2 * u * t * p1;
		p += tt * p2;
		
		if (Vector3.Magnitude(p - p2) > 0.05f && t >= 0.95f) {
			p = p2;
		}
		
		return p;
	}
	
	/// <summary>
	/// Returns a random axis-aligned offset of 2.5 to 6 units, or 2.5 to 4 to the left.
	/// </summary>
	public static Vector3 RandomDir()
	{
		switch (Random.Range(0, 4))
		{
		case 0:
			return Vector3.up * Random.Range(2.5f, 6f);
		case 1:
			return Vector3.down * Random.Range(2.5f, 6f);
		case 2:
			return Vector3.right * Random.Range(2.5f, 6f);
		case 3:
			return Vector3.left * Random.Range(2.5f, 4f);
		}
		return Vector3.up;
	}
}
