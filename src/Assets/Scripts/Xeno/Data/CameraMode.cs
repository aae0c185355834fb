/// <summary>
/// Serializable set of the three camera modes that BoundsForMode pairs with bounds.
/// </summary>
[System.Serializable]
public enum CameraMode
{
	TOP,
	ISO,
	LANE
}
