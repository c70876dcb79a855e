/*
 * Holds the prefab, grid, scroll view and credits label references for an upgrade screen.
 */
using UnityEngine;

public class UpgradeScreen : MetaGameScreen 
{
	public GameObject shipUpgradePrefab;
	public UIGrid grid;
	public UIScrollView scrollView;
	public UILabel credits;
}
