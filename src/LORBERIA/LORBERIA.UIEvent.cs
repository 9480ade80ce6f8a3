/*
 * Names UI lifecycle, visibility, message, pointer and drag events as one plain enum.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;


#pragma warning disable 1591

namespace LORBERIA
{
    /// <summary>
    /// Values count up from zero in declaration order, so inserting a member changes every later
    /// member's integer value.
    /// </summary>
    public enum UIEvent
    {
        OnAwake,
        OnStart,
        OnStarted,
        OnDestroy,
        OnParentChanged,
        OnMessage,
        OnAppear,
        OnDisappear,
        OnAppeared,
        OnDisappeared,
        OnPointerUp,
        OnPointerDown,
        OnPointerClick,
        OnPointerEnter,
        OnPointerExit,
        OnBeginDrag,
        OnEndDrag
    }
}
