/*
 * Abstract base for player visuals: it declares the state, direction and particle hooks each
 * character implements, shares a jumping flag and main transform, and StartGame recenters the
 * character on its parent.
 */
using System;
using UnityEngine;

public abstract class ZenCharacter : MonoBehaviour
{
	public bool isJumping;

	public Transform playerMain;

	public abstract void Update();

	public abstract void Idle();

	public abstract void Move();

	public abstract void Jump(float time, Action onCompleted);

	public abstract void Die(bool isCompleted);

	public abstract void SetDirector(float rotate);

	public abstract void SetMoveParticleCollisionEnable(bool enable);

	public virtual void StartGame()
	{
		base.transform.localPosition = Vector3.zero;
	}
}
