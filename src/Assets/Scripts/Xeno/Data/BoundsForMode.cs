/*
 * Serializable pairing of a camera mode with the camera bounds used in it.
 */
using UnityEngine;

[System.Serializable]
public struct BoundsForMode {
    public CameraMode mode;
    public CameraBounds bounds;
}
