/*
 * Holds an enemy's 3D position, active flag and health; Main performs no work.
 */
using System.Numerics;

namespace Videogioco
{
    class Program
    {
        struct Enemy
        {
            public Vector3 Position;
            public bool Active;
            public float Health;
        }

        static void Main(string[] args)
        {
        }
    }
}
