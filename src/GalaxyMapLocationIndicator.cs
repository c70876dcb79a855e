/*
 * Places an edge-of-screen icon that points toward one off-screen map location: the boss planet,
 * the player ship, a company or primordial quest planet, or the abyss. Each LateUpdate finds the
 * target's world position and projects it through the map render camera into viewport space. The
 * icon hides while the target is on screen, and is otherwise pinned near the matching edge of the
 * scroll view panel. Quest indicators of one kind share a static list, so each indicator claims a
 * different quest target. Clicking a quest or abyss indicator focuses the map on its target.
 */
using UnityEngine;
using System.Collections.Generic;

public class GalaxyMapLocationIndicator : MonoBehaviour
{

    public UI2DSprite icon;

    public Locations trackLocation;

    /// <summary>
    /// A target in one of these lists is already claimed by an indicator of that kind. Start on any
    /// indicator clears both lists.
    /// </summary>
    static List<MapTarget> trackedCompanyQuestTargets = new List<MapTarget>();
    static List<MapTarget> trackedPrimordialQuestTargets = new List<MapTarget>();

    /// <summary>
    /// The quest target this indicator has claimed, or null; only the quest cases read or write it.
    /// </summary>
    MapTarget trackedTarget;

    void Start ()
    {
        icon.enabled = false;
        trackedCompanyQuestTargets.Clear();
        trackedPrimordialQuestTargets.Clear();
    }

    void LateUpdate()
    {
        // Before the game manager exists, or inside the tutorial galaxy, the method returns
        // without toggling, so the icon keeps whatever visibility it last had.
        if (MonoSingletonMultiScene<GameManager>.instance == null)
        {
            return;
        }

        if (MonoSingletonMultiScene<GameManager>.instance.currentlyInTutorialGalaxy)
        {
            return;
        }

        Vector3 uiPos = Vector3.zero;

        switch (trackLocation)
        {
            case Locations.BossPlanet:
                if (GalaxyMap.instance.bossTarget == null)
                {
                    ToggleVisibility(false);
                    return;
                }
                MapTarget bossTarget = GalaxyMap.instance.bossTarget;
                GalaxyMapItemController bossItem = GalaxyMap.instance.GetItemController(bossTarget);
                uiPos = GalaxyMapCameraController.instance.renderCameraCam.WorldToViewportPoint(bossItem.transform.position);
                break;
            case Locations.PlayerShip:
                if (MonoSingletonMultiScene<GameManager>.instance.ship.shipGOInstance == null)
                {
                    ToggleVisibility(false);
                    return;
                }
                uiPos = GalaxyMapCameraController.instance.renderCameraCam.WorldToViewportPoint(MonoSingletonMultiScene<GameManager>.instance.ship.shipGOInstance.transform.position);
                break;
            case Locations.CompanyQuestPlanet:
            case Locations.PrimordialQuestPlanet:
                List<MapTarget> questMaps;
                List<MapTarget> trackedTargetList;
                if (trackLocation == Locations.PrimordialQuestPlanet)
                {
                    questMaps = GalaxyMap.instance.GetQuestMapTargets(QuestGiverType.primordialAgent);
                    trackedTargetList = trackedPrimordialQuestTargets;
                }
                else
                {
                    questMaps = GalaxyMap.instance.GetQuestMapTargets(QuestGiverType.theCompany);
                    trackedTargetList = trackedCompanyQuestTargets;
                }

                // Releases claims on targets that are no longer current quest targets, so finished
                // quests free their slots for other indicators.
                trackedTargetList.RemoveAll(delegate (MapTarget listedTarget)
                {
                    return !questMaps.Contains(listedTarget);
                });

                // If this indicator's own target is gone, it drops the target and picks again
                // below.
                if (trackedTarget != null && !questMaps.Contains(trackedTarget))
                {
                    trackedTargetList.Remove(trackedTarget);
                    trackedTarget = null;
                }

                if (trackedTarget == null)
                {
                    // Claims the first quest target that no indicator of this kind holds yet. If
                    // every target is already claimed, trackedTarget stays null.
                    foreach (MapTarget target in questMaps)
                    {
                        if (!trackedTargetList.Contains(target))
                        {
                            trackedTarget = target;
                            trackedTargetList.Add(target);
                            break;
                        }
                    }
                }

                GalaxyMapItemController questItem = GalaxyMap.instance.GetItemController(trackedTarget);
                // A missing map item hides the icon rather than leaving it at an old position.
                if (questItem != null)
                {
                    uiPos = GalaxyMapCameraController.instance.renderCameraCam.WorldToViewportPoint(questItem.transform.position);
                }
                else
                {
                    ToggleVisibility(false);
                    return;
                }
                break;
            case Locations.Abyss:
                MapTarget abyssTarget = Singleton<MapManager>.instance.galaxy.abyssMapTarget;
                GalaxyMapItemController abyssItem = GalaxyMap.instance.GetItemController(abyssTarget);
                if (abyssItem != null)
                {
                    uiPos = GalaxyMapCameraController.instance.renderCameraCam.WorldToViewportPoint(abyssItem.transform.position);
                }
                else
                {
                    ToggleVisibility(false);
                    return;
                }
                break;
        }

        // Viewport coordinates between 0 and 1 on both axes mean the target is on screen, so the
        // icon shows only for off-screen targets.
        if (uiPos.x >= 0 && uiPos.x <= 1 && uiPos.y >= 0 && uiPos.y <= 1)
        {
            ToggleVisibility(false);
            return;
        }

        ToggleVisibility(true);

        Vector3[] worldCorners = GalaxyMap.instance.scrollView.panel.worldCorners;
        // Maps the clamped viewport fraction onto the panel's span from its bottom-left corner (0)
        // to its top-right corner (2). For example, x = 1.5 clamps to 0.975, which puts the icon
        // 97.5% of the way across, just inside the right edge.
        float positionX = worldCorners[0].x + Mathf.Clamp(uiPos.x, 0.04f, 0.975f) * (worldCorners[2].x - worldCorners[0].x);
        float positionY = worldCorners[0].y + Mathf.Clamp(uiPos.y, 0.04f, 0.975f) * (worldCorners[2].y - worldCorners[0].y);

        Vector3 pos = new Vector3(positionX, positionY, 0);
        transform.position = pos;
    }

    void ToggleVisibility(bool visible)
    {
        // Assigns enabled only when the value actually changes, even though this runs every frame.
        if (icon.enabled != visible)
        {
            icon.enabled = visible;
        }
    }

    public void OnClick()
    {
        // Boss and ship indicators do nothing on click.
        switch (trackLocation)
        {
            case Locations.BossPlanet:
                break;
            case Locations.PlayerShip:
                break;
            case Locations.CompanyQuestPlanet:
            case Locations.PrimordialQuestPlanet:
                // Uses the target claimed during LateUpdate; nothing happens if no map item exists
                // for it.
                GalaxyMapItemController item = GalaxyMap.instance.GetItemController(trackedTarget);
                if (item != null)
                {
                    GalaxyMap.instance.FocusMapOnLocation(item.transform);
                }
                break;
            case Locations.Abyss:
                GalaxyMapItemController abyssItem = GalaxyMap.instance.GetItemController(Singleton<MapManager>.instance.galaxy.abyssMapTarget); ;
                if (abyssItem != null)
                {
                    GalaxyMap.instance.FocusMapOnLocation(abyssItem.transform);
                }
                break;
        }
    }

    public enum Locations
    {
        BossPlanet,
        PlayerShip,
        CompanyQuestPlanet,
        PrimordialQuestPlanet,
        Abyss
    }
}
