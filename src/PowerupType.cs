/*
 * Lists three powerup kinds: Beam is 0, Health is 1, Shield is 2.
 */
using UnityEngine;

public enum PowerupType {

    Beam,
    Health,
    Shield,
}
