/*
 * WeaponAnimation is a bit flag, so attack (1) combined with death (2) gives 3.
 */
using System;

[Flags]
public enum WeaponAnimation
{
    attack = 1 << 0,
    death = 1 << 1,
}
