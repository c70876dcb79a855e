using UnityEngine;

/// <summary>
/// Contract for hoverable objects: a type tag, a collider to test against, and an integer priority.
/// </summary>
public interface IHoverable
{
    HoveredObjectType hoverObjectType { get; }

    Collider hoverCollider { get; }

	int hoverPriority { get; }
}
