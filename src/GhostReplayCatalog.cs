using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Находит ассеты по имени для воспроизведения сохранённых записей.
/// </summary>
[CreateAssetMenu(fileName = "GhostReplayCatalog", menuName = "Game/Ghost Replay Catalog")]
public class GhostReplayCatalog : ScriptableObject
{
    [SerializeField] private WeaponData[] weapons;
    [SerializeField] private PerkPool perkPool;
    [SerializeField] private AudioClip[] audioClips;

    private Dictionary<string, WeaponData> weaponLookup;
    private Dictionary<string, PerkData> perkLookup;
    private Dictionary<string, AudioClip> audioLookup;

    /// <summary>
    /// Собирает индекс из ScriptableObject-ассетов в рантайм-словари.
    /// </summary>
    public void EnsureBuilt()
    {
        // Built once, on first lookup; assets added to the arrays afterwards are not indexed.
        if (weaponLookup != null) return;

        weaponLookup = new Dictionary<string, WeaponData>();
        perkLookup = new Dictionary<string, PerkData>();
        audioLookup = new Dictionary<string, AudioClip>();

        if (weapons != null)
        {
            for (int i = 0; i < weapons.Length; i++) RegisterWeapon(weapons[i]);
        }
        if (perkPool != null)
        {
            IReadOnlyList<PerkData> perks = perkPool.Perks;
            for (int i = 0; i < perks.Count; i++) RegisterPerk(perks[i]);
        }
        if (audioClips != null)
        {
            for (int i = 0; i < audioClips.Length; i++) RegisterAudio(audioClips[i]);
        }
    }

    /// <summary>
    /// Возвращает оружие по имени ассета.
    /// </summary>
    public WeaponData FindWeapon(string assetName)
    {
        EnsureBuilt();
        // Null or empty names return null without touching the dictionary.
        if (string.IsNullOrEmpty(assetName)) return null;
        weaponLookup.TryGetValue(assetName, out WeaponData weapon);
        return weapon;
    }

    /// <summary>
    /// Возвращает perk по имени ассета.
    /// </summary>
    public PerkData FindPerk(string assetName)
    {
        EnsureBuilt();
        if (string.IsNullOrEmpty(assetName)) return null;
        perkLookup.TryGetValue(assetName, out PerkData perk);
        return perk;
    }

    /// <summary>
    /// Возвращает звук по имени без расширения.
    /// </summary>
    public AudioClip FindAudio(string assetName)
    {
        EnsureBuilt();
        if (string.IsNullOrEmpty(assetName)) return null;
        audioLookup.TryGetValue(assetName, out AudioClip clip);
        return clip;
    }

    /// <summary>
    /// Добавляет оружие в словарь, если имя ещё не занято.
    /// </summary>
    private void RegisterWeapon(WeaponData weapon)
    {
        // On a duplicate asset name the first array entry wins and later ones are ignored.
        if (weapon == null || weaponLookup.ContainsKey(weapon.name)) return;
        weaponLookup.Add(weapon.name, weapon);
    }

    /// <summary>
    /// Добавляет perk в словарь, если имя ещё не занято.
    /// </summary>
    private void RegisterPerk(PerkData perk)
    {
        // On a duplicate perk name the first perk in the pool wins.
        if (perk == null || perkLookup.ContainsKey(perk.name)) return;
        perkLookup.Add(perk.name, perk);
    }

    /// <summary>
    /// Добавляет звук в словарь, если имя ещё не занято.
    /// </summary>
    private void RegisterAudio(AudioClip clip)
    {
        // Keyed by clip.name, which has no file extension, so recorded names must be stored the
        // same way.
        if (clip == null || audioLookup.ContainsKey(clip.name)) return;
        audioLookup.Add(clip.name, clip);
    }
}
