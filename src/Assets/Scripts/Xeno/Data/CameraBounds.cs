using System;

/// <summary>
/// Serializable so Unity can save it and show it in the inspector.
/// </summary>
[Serializable]
public class CameraBounds
{
    public float x;       // Horizontal position.
    public float maxZ;    // Forward limit.
    public float minZ;    // Backward limit.
}
