using UnityEngine;

/// <summary>
/// Screen-edge arrow pointing at an off-screen fighter; red for NPCs, green otherwise, both at 0.6
/// alpha.
/// </summary>
public class UIAggroArrow : MonoBehaviour
{
	public UISprite arrowSprite;
	
	private GameEntity entity;
	private Transform myTransform;
	private Transform targetTransform;
	private bool visible = true;
	private UIPanel uiRootPanel;
	
	public bool isActive = true;	// tactical settings
	
	/// <summary>
	/// Parents the arrow under the object named "UI Root", which must exist and carry a UIPanel.
	/// </summary>
	public static UIAggroArrow Create(GameEntity target) {
		GameObject prefab = LandingPartyCamera.instance.aggroArrowPrefab;
		GameObject root = GameObject.Find("UI Root");
		GameObject instance = NGUITools.AddChild(root, prefab);
		UIAggroArrow arrow = instance.GetComponent<UIAggroArrow>();
		arrow.entity = target;
		// use entity transform for now, more accurate for dead character and aliens
		arrow.targetTransform = target.transform;
		arrow.arrowSprite.color = target.isNPC?new Color(1,0,0,0.6f):new Color(0,1,0,0.6f);
		arrow.uiRootPanel = root.GetComponent<UIPanel>();
		
		return arrow;
	}
	
	void Start() {
		myTransform = transform;
		// Starts hidden; Update shows it only once the target is off screen.
		Hide();
	}
	
	void Update () {
		// Disabled entities never show an arrow.
		if (entity.disabled) {
			if (visible) Hide();
			return;
		}
		
		if (visible) {
			// Hide the arrow when:
			// 1. NPC has been defeated (entity.dead)
			// 2. NPC is not aggro
			// 3. enemy is visible on screen
			if ((entity.isNPC && (entity.dead || entity.ai.state != EntityAI.State.aggro)) || entity.tintEntity.mainRenderer.isVisible) {
				Hide();
				return;
			}
			
			// Aims at the top of the entity by adding its height; the result is shifted so the
			// screen centre is the origin.
			Vector3 pos = Camera.main.WorldToScreenPoint(new Vector3(targetTransform.position.x, targetTransform.position.y+entity.entityHeight, 0));
			pos.x -= 0.5f * uiRootPanel.width;
			pos.y -= 0.5f * uiRootPanel.height;
			

			// The line to the target is drawn from a pivot a quarter of the panel height below the
			// centre; rc is its slope.
			float height = 0.25f*uiRootPanel.height;
			// pos.x of zero divides by zero; the clamp on y below keeps the result on screen.
			float rc = (pos.y+height)/pos.x;
			float x = 0;
			float y = 0;
			
			// out of sight, target is behind or on left side edge or top/bottom edge
			if (pos.x < 0) {
				// Pins the arrow 20 units inside the left or right edge, then follows the slope to
				// find y.
				x = -(0.5f*uiRootPanel.width-20);
			} else {
				x = 0.5f*uiRootPanel.width-20;
			}
			y = rc*x-height;
			// Clip y to inside aggro arrow rotation area normally, slight outside for oposite side to the target.	
			y = Mathf.Clamp(y, -0.5f*uiRootPanel.height+20, 0.5f*uiRootPanel.height-20);	// change 20 to left and right side distance in screen edges
			
			myTransform.localPosition = new Vector3(x, y, 0);
			// 57.29578 converts radians to degrees; the -90 turns the sprite, which points up,
			// along the line from the pivot.
			myTransform.rotation = Quaternion.Euler(0, 0, 57.29578f*Mathf.Atan2(y+height, x) - 90);
		} else {
			// Show the arrow when:
			// 1. enemy is not visible on screen
			// 2. ai state is aggro
			// 3. non NPC
			// Check isActive for tactical settings
			if (!entity.tintEntity.mainRenderer.isVisible) {
				if ((entity.isNPC && entity.ai.state == EntityAI.State.aggro) || !entity.isNPC) {
					Show();
				}
			}
		}
	}
	
	public void Activate(bool activate) {
		isActive = activate;
		// Toggling only changes the sprite; visibility tracking stays with Update.
		if(!isActive && visible) {
			Hide();
		} else if(isActive && !visible) {
			Show();
		}
	}
	
	private void Show() {
		// An arrow can be logically visible while hidden by the tactical setting.
		arrowSprite.enabled = isActive;
		visible = true;
	}
	
	private void Hide() {
		arrowSprite.enabled = false;
		visible = false;
	}
}
