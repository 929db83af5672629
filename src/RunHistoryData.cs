/*
 * Serializable records of a ghost's run: timed perk, shoot and audio events plus per-frame pose
 * samples, each stamped with a time value.
 */
using UnityEngine;

[System.Serializable]
public struct GhostPerkEvent
{
	public float time;

	public PerkData perk;
}
[System.Serializable]
public struct GhostShootEvent
{
	public float time;
	public Vector2 firePosition;

	public Vector2 direction;

	public WeaponData weaponData;
}
[System.Serializable]
public struct GhostAudioEvent
{
	public float time;

	public AudioClip clip;

	public float volume;

	public float pitch;
}
[System.Serializable]
public struct GhostFrame
{
	public float time;

	public Vector2 position;

	public float weaponAngle;

	/// <summary>
	/// Stored apart from weaponAngle, so each frame records both the weapon's rotation and whether
	/// it is flipped vertically.
	/// </summary>
	public bool weaponFlipY;

	/// <summary>
	/// The GhostMovementAnimator.Facing value (0 to 3), stored as an int.
	/// </summary>
	public int facing;

	public bool isMoving;

	public float animationSpeed;
}
