/*
 * Holds one meter row's fill sprite and its two labels.
 */
using UnityEngine;

public class DamageMeterBar : MonoBehaviour
{
	public UISprite bar;


	public UILabel nameLabel;


	public UILabel infoLabel;
}
