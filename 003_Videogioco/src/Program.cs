/*
 * Declares an empty entry point and two nested data classes, one for enemies and one for
 * projectiles, which hold their positions and velocities as System.Numerics 3D vectors.
 */
using System.Numerics;

namespace Videogioco;

class Program
{
    static void Main(string[] args) { }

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
}
