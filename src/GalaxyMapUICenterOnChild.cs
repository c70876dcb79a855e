using UnityEngine;

/// <summary>
/// Centres the galaxy map's scroll view on a given object at once, moving the view only along the
/// axes it may scroll.
/// </summary>
public class GalaxyMapUICenterOnChild : MonoBehaviour
{
	public void CenterOn(Transform target)
	{
		UIScrollView scrollView = NGUITools.FindInParents<UIScrollView>(transform);
		if (scrollView == null || target == null)
		{
			return;
		}

		Vector3[] corners = scrollView.panel.worldCorners;
		Vector3 panelCenter = (corners[0] + corners[2]) * 0.5f;

		// The offset from the panel's centre to the target, in the panel's own space.
		Transform panelTransform = scrollView.panel.cachedTransform;
		Vector3 offset = panelTransform.InverseTransformPoint(target.position) - panelTransform.InverseTransformPoint(panelCenter);
		if (!scrollView.canMoveHorizontally) offset.x = 0f;
		if (!scrollView.canMoveVertically) offset.y = 0f;
		offset.z = 0f;

		scrollView.MoveRelative(-offset);
	}
}
