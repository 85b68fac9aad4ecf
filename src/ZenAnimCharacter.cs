/*
 * ZenCharacter that plays states through an Animator. Awake swaps each configured clip into an
 * override controller built from baseController and maps each CharacterState to its entry. The
 * state methods fire the trigger whose name equals that entry's clipNamed, so clip names must
 * match trigger parameters, and the trigger is skipped for states without an entry. Jump and Die
 * hand their timing to coroutines, with DoDeath left to subclasses.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public abstract class ZenAnimCharacter : ZenCharacter
{
    public RuntimeAnimatorController baseController;

    public AnimationClipOverride[] clipOverrides;

    private Animator currAnimator;

    private AnimatorOverrideController animatorOverrideController;

    private Dictionary<CharacterState, AnimationClipOverride> allTrigger;

    public void Awake()
    {
        currAnimator = GetComponent<Animator>();
        animatorOverrideController = new AnimatorOverrideController(baseController);
        allTrigger = new Dictionary<CharacterState, AnimationClipOverride>();
        foreach (AnimationClipOverride animationClipOverride in clipOverrides)
        {
            animatorOverrideController[animationClipOverride.clipNamed] = animationClipOverride.overrideWith;
            // Dictionary.Add throws on a second entry for the same state, so each state may appear
            // only once.
            allTrigger.Add(animationClipOverride.state, animationClipOverride);
        }
        currAnimator.runtimeAnimatorController = animatorOverrideController;
    }

    public override void Idle()
    {
        if (allTrigger.ContainsKey(CharacterState.IDLE))
        {
            currAnimator.SetTrigger(allTrigger[CharacterState.IDLE].clipNamed);
        }
    }

    public override void Move()
    {
        if (allTrigger.ContainsKey(CharacterState.MOVE))
        {
            currAnimator.SetTrigger(allTrigger[CharacterState.MOVE].clipNamed);
        }
    }

    public override void Jump(float time, Action onCompleted)
    {
        if (allTrigger.ContainsKey(CharacterState.JUMP))
        {
            AnimationClipOverride animationClipOverride = allTrigger[CharacterState.JUMP];
            // A speed of 1/time fits a one-second clip to the jump, so time 0.5 gives speed 2.
            currAnimator.speed = 1f / time;
            currAnimator.SetTrigger(animationClipOverride.clipNamed);
        }
        isJumping = true;
        StartCoroutine(DoJumping(time, onCompleted));
    }

    public virtual IEnumerator DoJumping(float time, Action onCompleted)
    {
        // Normal animator speed comes back only after the jump time has passed.
        yield return new WaitForSeconds(time);
        currAnimator.speed = 1f;
    }

    public override void Die(bool isCompleted)
    {
        float time = 0f;
        if (allTrigger.ContainsKey(CharacterState.DIE))
        {
            AnimationClipOverride animationClipOverride = allTrigger[CharacterState.DIE];
            currAnimator.SetTrigger(animationClipOverride.clipNamed);
            // The death wait equals the override clip's length, or 0 when no DIE entry exists.
            time = animationClipOverride.overrideWith.length;
        }
        UIManager.instance.PlaySound("sfx_bombexplode");
        if (isCompleted)
        {
            MapChild end = MapRegenaration.instance.GetEnd();
            if (end)
            {
                base.transform.position = end.transform.position;
            }
        }
        StartCoroutine(DoDeath(time, isCompleted));
    }

    public abstract IEnumerator DoDeath(float time, bool isCompleted);
}
