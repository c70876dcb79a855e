/*
 * Keeps the effect prefab array behind a static instance that each Awake overwrites.
 */
using UnityEngine;

public class EffectManager : MonoBehaviour
{
  static EffectManager myInstance;

  public GameObject[] effectPrefabs;

  public static EffectManager instance { get { return myInstance; } }

  void Awake()
  {
    myInstance = this ;
  }

}
