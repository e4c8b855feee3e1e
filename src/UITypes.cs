using UnityEngine;

public enum UIAnimationType {
	ScaleUp,
	FadeIn,
	FromLeft,
	FromRight,
	FromTop,
	FromBottom
}

/// <summary>
/// One tween of a UIAnimator. originalValue is the rest value the animator captures: the
/// localScale or position (a Vector3) or the Graphic's Color, by animation type.
/// </summary>
[System.Serializable]
public class UIAnimation {

	public UIAnimationType animation;
	public RectTransform transform;
	public float duration;
	public object originalValue;
}
