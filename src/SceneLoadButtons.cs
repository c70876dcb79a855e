/*
 * Button handlers that clear Haxx.LoadEmptyScene and load the metagame or combat scene through
 * GameManager, or only log a message when no GameManager exists.
 */
using UnityEngine;

public class SceneLoadButtons : MonoBehaviour 
{
	public void OnClickMetagameButton()
	{	
		if(GameManager.instance != null)
		{
			Debug.Log("Loading metagame scene");
			Haxx.LoadEmptyScene = false;
			GameManager.instance.LoadScene(GameManager.Scene.metaGame, false);
		}
		else
		{
			Debug.Log("GameManager not present!");
		}
	}
	
	public void OnClickCombatButton()
	{
		if(GameManager.instance != null)
		{
			Debug.Log("Loading combat scene");
			Haxx.LoadEmptyScene = false;
			GameManager.instance.LoadScene(GameManager.Scene.combatMode, false);
		}
		else
		{
			Debug.Log("GameManager not present!");
		}
	}
}
