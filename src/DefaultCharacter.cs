/*
 * ZenCharacter built from transforms and particle systems instead of animations. While not
 * jumping, Update eases the direction pointer toward the angle set by SetDirector, and it spins
 * the effect transform every frame. Jump runs DOTween scale and rotation tweens and reports back
 * through a callback. Die and StartGame hide and restore the visual parts.
 */
using System;
using DG.Tweening;
using UnityEngine;

public class DefaultCharacter : ZenCharacter
{
    public Transform playerDir;

    public Transform playerEfx;

    [Space(10f)]
    public ParticleSystem moveParticle;

    [Space(10f)]
    public ParticleSystem jumpParticle;

    [Space(10f)]
    public ParticleSystem deadParticle;

    private float elapsedTimeRotate;

    private float newRotate;

    private float currRotate;

    public int moveParticleMaxEmit = 3;

    public int jumpParticleMaxEmit = 10;

    public int deadParticleMaxEmit = 128;

    [Space(10f)]
    public float totalTimeRotate = 1f;

    public override void Update()
    {
        // The direction pointer is left alone during a jump because the jump's own rotation tween
        // drives it.
        if (!isJumping)
        {
            if (elapsedTimeRotate < totalTimeRotate)
            {
                elapsedTimeRotate += Time.deltaTime;
                float rotation = Mathf.Lerp(currRotate, newRotate, elapsedTimeRotate / totalTimeRotate);
                playerDir.SetRotation2D(rotation, Space.Self);
            }
            else
            {
                playerDir.SetRotation2D(newRotate, Space.Self);
            }
        }
        Move();
    }

    public override void StartGame()
    {
        base.StartGame();
        playerDir.localPosition = Vector3.zero;
        playerMain.localPosition = Vector3.zero;
        playerEfx.localPosition = Vector3.zero;
        moveParticle.Emit(moveParticleMaxEmit);
        moveParticle.gameObject.SetActive(true);
        playerDir.gameObject.SetActive(true);
        playerEfx.gameObject.SetActive(true);
        playerEfx.DOKill();
        playerEfx.SetRotation2D(0f);
        isJumping = false;
        newRotate = 0f;
        elapsedTimeRotate = 0f;
    }

    public override void Idle()
    {
    }

    public override void Move()
    {
        // Adds 10 degrees of world rotation each frame, not scaled by frame time.
        playerEfx.SetRotation2D(playerEfx.GetRotation2D() + 10f);
    }

    public override void Jump(float time, Action onCompleted)
    {
        isJumping = true;
        // Adds one full turn to the current angle, clockwise or counter-clockwise at random.
        // FastBeyond360 makes the tween actually spin 360 degrees instead of treating the equal
        // end angle as no change.
        float endRotation = playerDir.GetRotation2D(Space.Self) + 360 * (UnityEngine.Random.Range(0, 2) == 0 ? 1 : -1);
        float scaleTime = time * 0.4f;
        base.transform.DOScale(2f, scaleTime).SetEase(Ease.Linear);
        // The shrink starts at time minus 0.52 time: with time 1, growth runs from 0 to 0.4 s and
        // shrinking from 0.48 to 0.88 s.
        base.transform.DOScale(1f, scaleTime).SetDelay(time - scaleTime * 1.3f).SetEase(Ease.Linear);
        playerDir.DOKill();
        playerDir.DOLocalRotate(Vector3.forward * endRotation, time, RotateMode.FastBeyond360).OnComplete(delegate
        {
            isJumping = false;
            jumpParticle.Emit(0);
            onCompleted();
        });
        jumpParticle.Emit(jumpParticleMaxEmit);
    }

    public override void Die(bool isCompleted)
    {
        UIManager.instance.PlaySound("sfx_bombexplode");
        // When the scale is already 1, this tween works as a one-second delay before the dead
        // particles and hiding.
        base.transform.DOScale(1f, 1f).OnComplete(delegate
        {
            if (!isCompleted)
            {
                deadParticle.Emit(deadParticleMaxEmit);
            }
            playerDir.gameObject.SetActive(false);
            moveParticle.gameObject.SetActive(false);
            playerEfx.gameObject.SetActive(false);
        });
        if (isCompleted)
        {
            MapChild end = MapRegenaration.instance.GetEnd();
            if (end)
            {
                base.transform.position = end.transform.position;
            }
        }
    }

    public override void SetDirector(float rotate)
    {
        // Snaps to the previous target first, so the new ease starts from a settled angle even if
        // the last one had not finished.
        playerDir.SetRotation2D(newRotate, Space.Self);
        currRotate = playerDir.GetRotation2D(Space.Self);
        newRotate = rotate;
        elapsedTimeRotate = 0f;
    }

    public override void SetMoveParticleCollisionEnable(bool enable)
    {
        ParticleSystem.CollisionModule collision = moveParticle.collision;
        collision.enabled = enable;
    }
}
