using UnityEngine;

/// <summary>
/// Base class for Paperdolls that gives each model the ability to update mesh textures
/// </summary>
public class Paperdoll : MonoBehaviour {
	
	public virtual void SetPaperdollTextures(Texture[,] texts) {}
	public virtual void ApplyTextures() {}

	protected virtual void Start () {}
	protected virtual void Update () {}
}
