/*
 * Defines data-only enemy and projectile types with public fields; Main is empty, so running the
 * program does nothing.
 */
using Raylib_cs;
using System.Numerics;
using static Raylib_cs.Raylib;


namespace Videogioco
{
    class Program
    {
        

        /// <summary>
        /// A new instance starts with zero vectors and floats and false flags until each field is
        /// assigned.
        /// </summary>
        class Enemy
        {
            public Vector3 Position;
            public bool Active;

            public float Health;
            public float MaxHealth;
            public float Scale;
            public bool IsFlying;
            public bool IsBoss;
            public float HeightOffset;
            public float AttackTimer;
        }
        class Projectile
{
    public Vector3 Position;
    public Vector3 Velocity;
    public bool Active;
}

        static void Main(string[] args)
        {
        }
    }
}
