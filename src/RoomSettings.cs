/*
 * Per-room editor settings: window flag, light cookie, allowed room size, and light colour,
 * intensity and offset.
 */
using UnityEngine;

public class RoomSettings : MonoBehaviour
{
	public bool isWindowed;
	
	public Texture cookie;
	
	public RoomSize allowedRoomSize;
	
	public Color lightColor = new Color(1.0f, 0.45490196f, 0.2901961f, 1.0f);

	public float lightIntensity = 0.42f;

	public Vector3 lightOffset = Vector3.zero;
}
