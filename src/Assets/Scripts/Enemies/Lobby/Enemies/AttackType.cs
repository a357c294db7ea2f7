/*
 * Chooses whether an enemy projectile's path gets a randomly offset midpoint.
 */
using System;
using UnityEngine;
using UnityEngine.Serialization;

namespace Lobby
{
    [Serializable]
    public enum AttackType
    {
        Straight,
        Arching,
    }
}
