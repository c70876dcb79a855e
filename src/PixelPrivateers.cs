/*
 * Static build and version constants, readable anywhere without an instance.
 */
using System;
using UnityEngine;

public class PixelPrivateers {
	public static readonly string Version = "1.0.0";
	/// <summary>
	/// The numeric parts repeat Version as separate fields.
	/// </summary>
	public static readonly int VersionMajor = 1;
	public static readonly int VersionMinor = 0;
	public static readonly int VersionPatch = 0;
	public static readonly string Build = "22e29d";
	public static readonly uint BuildHash = 0xd891398a;
	public static readonly string BuildDate = "20/2/2017";
	public static readonly string BuildTime = "16:31";
	public static readonly uint SteamAppID = 0;
}
