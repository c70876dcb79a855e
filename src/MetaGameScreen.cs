/*
 * Base class for meta-game panels. It records that Start has run, which MetaGameHandler waits for
 * before loading. Display and Hide toggle the object and the visible flag; subclasses may override
 * them.
 */
using UnityEngine;

public class MetaGameScreen : MonoBehaviour {
	public enum Screen {
		main,
		worldMap,
		crew,
		scienceLab,
		itemResearch,
		market,
		cloningLab,
		replicator,
		shipyard,
		numScreens
	};

	[HideInInspector]
	public Screen screen;

	public string title;

	public bool hasStarted { get { return hasScreenStarted; } }
	private bool hasScreenStarted;

    public bool visible { get { return isVisible; } }
    protected bool isVisible;

	protected virtual void Start() {
		hasScreenStarted = true;
	}

	protected virtual void Update() {
	}

	public virtual void Display() {
		gameObject.SetActive(true);
        isVisible = true;
	}

	public virtual void Hide() {
		gameObject.SetActive(false);
        isVisible = false;
    }
}
