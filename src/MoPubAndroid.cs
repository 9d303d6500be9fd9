/*
 * MoPub location-awareness levels and screen positions for placing ads.
 */
using UnityEngine;

public enum MoPubLocationAwareness {
    TRUNCATED, DISABLED, NORMAL
}

public enum MoPubAdPosition {

	TopLeft, TopCenter, TopRight,
	Centered, 
	BottomLeft, BottomCenter, BottomRight
}
