/*
 * Adds one entry to a scrolling grid for each collected loot item, and hides the dialog on exit.
 */
using UnityEngine;

public class CollectLootDialogHandler : MonoBehaviour
{
    public UIGrid grid;
    public UIScrollView scrollView;
    public GameObject itemPrefab;

    public void AddItemToGrid(Loot item)
    {
        GameObject child = NGUITools.AddChild(this.grid.gameObject, this.itemPrefab);
        child.name = item.lootName;
        // The prefab needs children named Name and Icon, and the icon's sprite is looked up by the
        // loot name.
        child.transform.FindChild("Name").GetComponent<UILabel>().text = item.lootName;
        child.transform.FindChild("Icon").GetComponent<UISprite>().spriteName = item.lootName;
        this.grid.Reposition();
        this.scrollView.ResetPosition();
    }

    public void ExitDialog()
    {
        this.gameObject.SetActive(false);
    }

    private void Start()
    {
    }

    private void Update()
    {
    }
}
