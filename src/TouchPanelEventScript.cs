using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using MapCreation;

/// <summary>
/// Script for Touch panel in the scene.
/// </summary>
public class TouchPanelEventScript : EventTrigger
{
    public override void OnPointerDown(PointerEventData data)
    {
        MapRegenaration.instance.player.TouchHandle();
    }

}
