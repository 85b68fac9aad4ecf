/*
 * PlayerTrail subclass with no members of its own.
 */
using DG.Tweening;

public class DefaultTrail : PlayerTrail
{
}
