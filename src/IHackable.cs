using UnityEngine;

/// <summary>
/// Contract for objects that hacking can target: they report position, room and type, give a
/// per-entity success chance and hack time, and take callbacks on start, hack, failure and cancel.
/// </summary>
public interface IHackable
{
	Vector3 hackablePosition { get; }

	Room hackableRoom { get; }

	HackableType hackableType { get; }

	T GetHackedObject<T>() where T : MonoBehaviour;

	bool IsHackable();

	float GetHackSuccessChance(GameEntity entity);

	float GetHackTime(GameEntity entity);
	void OnHackStart(GameEntity entity);
	void OnHack(GameEntity entity);
	void OnHackFailed(GameEntity entity);
	void OnHackCancelled(GameEntity entity);
}
