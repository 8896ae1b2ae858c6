/*
 * Links a scene object to its UnitEntity; it has no behaviour of its own.
 */
using UnityEngine;

public class Vehicle : MonoBehaviour
{
    public UnitEntity unit;
}
