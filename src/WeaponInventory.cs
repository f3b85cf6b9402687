/*
 * Keeps the weapons in order with one selected index, which is -1 when nothing is selected. Adding
 * a weapon selects it, and next/previous wrap around the list.
 */
using System.Collections.Generic;
using UnityEngine;

public class WeaponInventory : MonoBehaviour
{
    private readonly List<Weapon> weapons = new List<Weapon>();

    public int SelectedIndex { get; private set; } = -1;

    public int Count => weapons.Count;

    public Weapon SelectedWeapon => SelectedIndex >= 0 && SelectedIndex < weapons.Count
        ? weapons[SelectedIndex]
        : null;

    public void AddWeapon(Weapon weapon)
    {
        weapons.Add(weapon);
        SelectedIndex = weapons.Count - 1;
    }

    public void RemoveWeapon(Weapon weapon)
    {
        int index = weapons.IndexOf(weapon);

        if (index < 0)
        {
            return;
        }

        weapons.RemoveAt(index);

        // The same weapon stays selected when an earlier one is removed, and selection falls back
        // one slot when the last slot is removed. For example, with A, B, C and C selected,
        // removing C selects B, and removing the only weapon leaves -1.
        if (index < SelectedIndex || SelectedIndex >= weapons.Count)
        {
            SelectedIndex--;
        }
    }

    public void SelectNext()
    {
        if (weapons.Count == 0)
        {
            return;
        }

        SelectedIndex = (SelectedIndex + 1) % weapons.Count;
    }

    public void SelectPrevious()
    {
        if (weapons.Count == 0)
        {
            return;
        }

        SelectedIndex = (SelectedIndex - 1 + weapons.Count) % weapons.Count;
    }
}
