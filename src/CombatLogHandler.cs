/*
 * Shows and hides a draggable combat log panel with the L key, and builds a fixed pool of logSize
 * text rows at start. Each row's label and its starting text are stored under the row's
 * GameObject. The panel starts hidden.
 */
using System.Collections.Generic;
using UnityEngine;

public class CombatLogHandler : MonoBehaviour
{
    public UIDragObject dragObject;
    public GameObject combatLogParentGO;
    public GameObject textTable;
    public GameObject textElementPrefab;
    public UILabel textElement;
    public UIScrollView scrollView;
    public UITable table;
    public int logSize = 100;
    private List<GameObject> emptyMessageObjects;
    private Dictionary<GameObject, string> messageStrings;
    private Dictionary<GameObject, UILabel> messageLabels;
    private List<GameObject> actualMessages;
    private bool logActive;
    private bool lastState;
    private int numElements;
    private static CombatLogHandler myInstance;

    public static CombatLogHandler instance
    {
        get
        {
            return CombatLogHandler.myInstance;
        }
    }

    private void Awake()
    {
        // Creates the collections here so they exist before Start fills them.
        CombatLogHandler.myInstance = this;
        this.emptyMessageObjects = new List<GameObject>();
        this.messageStrings = new Dictionary<GameObject, string>();
        this.messageLabels = new Dictionary<GameObject, UILabel>();
        this.actualMessages = new List<GameObject>();
    }

    public void AddNewMessage(string message)
    {
    }

    private void Start()
    {
        this.dragObject.restrictWithinPanel = true;
        // With the default logSize of 100, a hundred rows are added under textTable. The prefab
        // must carry a LabelTextContainer.
        for (int index = 0; index < this.logSize; ++index)
        {
            GameObject child = NGUITools.AddChild(this.textTable, this.textElementPrefab);
            this.emptyMessageObjects.Add(child);
            this.messageStrings.Add(child, child.GetComponent<LabelTextContainer>().label.text);
            this.messageLabels.Add(child, child.GetComponent<LabelTextContainer>().label);
        }
        NGUITools.SetActive(this.combatLogParentGO, false);
    }

    public void CloseCombatLog()
    {
        NGUITools.SetActive(this.combatLogParentGO, false);
        // Resets both flags so the next L press opens the log again.
        this.logActive = this.lastState = false;
    }

    private void Update()
    {
        // Ignores L while any input box is active, so typing an L into chat does not toggle the
        // log.
        if (Input.GetKeyUp(KeyCode.L) && !Singleton<InputManager>.instance.IsAnyInputBoxActive())
            this.logActive = !this.logActive;
        // lastState holds the state last applied, so SetActive runs only on frames where logActive
        // changed.
        if (this.logActive == this.lastState)
            return;
        NGUITools.SetActive(this.combatLogParentGO, this.logActive);
        this.lastState = this.logActive;
    }
}
