/*
 * Holds the prefabs Projectile.Spawn picks by casting ProjectileModel to an index.
 */
using UnityEngine;

public class ProjectileContainer : MonoSingleton<ProjectileContainer>
{
    public GameObject[] projectilePrefabs;
}
