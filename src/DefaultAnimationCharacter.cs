/*
 * Drives a character's visuals on top of ZenAnimCharacter. SetDirector starts a timed turn of
 * playerDir, and Update interpolates it each frame while the character is not jumping. The game
 * start, jump completion and death hooks reset state and emit particles. SetDirector, Update and
 * StartGame share the turn state.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(Animator))]
public class DefaultAnimationCharacter : ZenAnimCharacter
{
    public Transform playerDir;
    public Transform playerEfx;

    [Space(10)]
    public ParticleSystem moveParticle;
    public int moveParticleMaxEmit = 3;
    [Space(10)]
    public ParticleSystem jumpParticle;
    public int jumpParticleMaxEmit = 10;
    [Space(10)]
    public ParticleSystem deadParticle;
    public int deadParticleMaxEmit = 128;
    [Space(10)]
    public float totalTimeRotate = 1.0f;
    /// <summary>
    /// Counts the time since the current turn began; once it reaches totalTimeRotate, Update holds
    /// playerDir at newRotate.
    /// </summary>
    private float elapsedTimeRotate;
    private float newRotate;
    private float currRotate;

    public override void Update()
    {
        if (!isJumping)
        {
            if (elapsedTimeRotate < totalTimeRotate)
            {
                elapsedTimeRotate += Time.deltaTime;
                // For example, with totalTimeRotate 1, a turn from 0 to 90 is at 22.5 after 0.25
                // s. t can pass 1 on the last step, but Mathf.Lerp clamps it.
                float t = elapsedTimeRotate / totalTimeRotate;
                float rotation = Mathf.Lerp(currRotate, newRotate, t);
                playerDir.SetRotation2D(rotation, Space.Self);
            }
            else
            {
                playerDir.SetRotation2D(newRotate, Space.Self);
            }
        }
    }

    public override void StartGame()
    {
        base.StartGame();

        playerDir.SetRotation2D(0, Space.Self);

        moveParticle.Emit(moveParticleMaxEmit);
        moveParticle.gameObject.SetActive(true);

        isJumping = false;
        newRotate = 0f;
        currRotate = 0f;
        elapsedTimeRotate = 0f;

        Idle();
    }

    public override IEnumerator DoJumping(float time, System.Action onCompleted)
    {
        yield return base.DoJumping(time, onCompleted);
        isJumping = false;
        jumpParticle.Emit(0);
        onCompleted();
    }

    public override IEnumerator DoDeath(float time, bool isCompleted)
    {
        // Particles burst only if the death did not complete, after waiting time seconds.
        yield return new WaitForSeconds(time);
        if (!isCompleted)
        {
            deadParticle.Emit(deadParticleMaxEmit);
        }
    }

    public override void SetDirector(float rotate)
    {
        // Snapping to the previous target first finishes an unfinished turn, so the next turn
        // starts from that angle.
        playerDir.SetRotation2D(newRotate, Space.Self);
        currRotate = playerDir.GetRotation2D(Space.Self);
        newRotate = rotate;
        elapsedTimeRotate = 0f;
    }

    public override void SetMoveParticleCollisionEnable(bool enable)
    {
        var col = moveParticle.collision;
        col.enabled = enable;
    }
}

[System.Serializable]
public class AnimationClipOverride
{
    public CharacterState state;
    public string clipNamed;
    public AnimationClip overrideWith;
}
