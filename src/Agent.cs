/*
 * Holds the state of one game agent: name, type code, team code, health and ammo with their
 * previous values, an objective flag, and public position, velocity and heading vectors. All
 * members are plain stored values, and only isDead derives anything from them.
 */
using System;
using UnityEngine;

public class Agent
{
    // Class maintaing the existance of each agent in the game, as well as
    // its health and ammo status.

    public const int MEDIC = 2;
    public const int SOLDIER = 1;
    public const int FIELDOPS = 4;

    /// <summary>
    /// Values for Team.
    /// </summary>
    public const int ALLIED = 100;
    public const int AXIS = 200;

    string name;
    int type;
    int team;
    /// <summary>
    /// The Prev fields are separate storage; setting Health or Ammo does not update them, so a
    /// caller that wants the old value must copy it in before writing the new one.
    /// </summary>
    int healthPrev;
    int health;
    int ammoPrev;
    int ammo;
    bool isObjectiveCarried;

    public Vector3 Position;
    public Vector3 Velocity;
    public Vector3 Heading;
    public bool hasStone;


    public Agent ()
    {
    }

    //accessor
    public string Name
    {
        get
        {
            return name;
        }
        set
        {
            name = value;
        }
    }
    public int  Type
    {
        get
        {
            return type;
        }
        set
        {
            type = value;
        }
    }
    public int Team
    {
        get
        {
            return team;
        }
        set
        {
            team = value;
        }
    }
    public int  Health
    {
        get
        {
            return health;
        }
        set
        {
            health = value;
        }
    }
    public int HealthPrev
    {
        get
        {
            return healthPrev;
        }
        set
        {
            healthPrev = value;
        }
    }
    public int  Ammo
    {
        get
        {
            return ammo;
        }
        set
        {
            ammo = value;
        }
    }
    public int AmmoPrev
    {
        get
        {
            return ammoPrev;
        }
        set
        {
            ammoPrev = value;
        }
    }
    public bool IsObjectiveCarried
    {
        get
        {
            return isObjectiveCarried;
        }
        set
        {
            isObjectiveCarried = value;
        }
    }

    /// <summary>
    /// Any health of zero or below counts as dead, so damage that drives health negative still
    /// reads as dead.
    /// </summary>
    public bool isDead ()
    {
        return (this.Health <= 0);
    }
}
