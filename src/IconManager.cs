/*
 * Keeps a single IconManager alive across scene loads and looks up Sprites from its inspector list
 * by sprite name; Awake must build the table before GetSprite is called.
 */
using UnityEngine;
using System.Collections.Generic;

public class IconManager : MonoBehaviour
{

  #region Singleton

  public static IconManager instance
  {
    get
    {
      return myInstance;
    }
  }

  public Sprite defaultSprite;
  private static IconManager myInstance;

  #endregion


  public List<Sprite> icons;

  private Dictionary<string, Sprite> sprites;



  void Awake()
  {

    // A second instance destroys its own GameObject, so the first one stays in place.
    if (myInstance != null)
    {
      Destroy(gameObject);
      return;
    }
    myInstance = this;

    if (Application.loadedLevelName != "testmainmenu")
    {
      DontDestroyOnLoad(gameObject);
    }

    sprites = new Dictionary<string, Sprite>();

    //Create sprite lookup
    foreach (Sprite icon in icons)
    {
      // Null entries are skipped, and for repeated names the first sprite wins.
      if (icon != null && !sprites.ContainsKey(icon.name))
        sprites.Add(icon.name, icon);
    }

  }

  public Sprite GetSprite(string iconName)
  {
    // A null or empty name returns null silently; an unknown name logs a warning.
    if (!string.IsNullOrEmpty(iconName))
    {
      if (sprites.ContainsKey(iconName))
      {
        return sprites[iconName];
      }
      else
      {
        Debug.LogWarning("[IconManager] Cannot find sprite '" + iconName + "'");
        return null;
      }
    }

    return null;
  }

  [HideInInspector]
  public Texture2D[] cursors;

}
