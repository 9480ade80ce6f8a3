/*
 * Declares read-only camera aspect and width values that implementing types must supply.
 */
using UnityEngine;

namespace LORBERIA
{
    public interface ICameraSize
    {
        float CameraAspect { get; }
        float CameraWidth { get; }
    }
}
