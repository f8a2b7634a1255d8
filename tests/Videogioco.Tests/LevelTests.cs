/*
 * Loads each episode through the game's private static LoadLevelData and checks the resulting
 * state by reflection, since the tests reach Program only by its type name. Get, Set and Of read
 * or write private statics and public enemy fields by name, and Load returns the camera the call
 * produced. Each theory row pins one episode's map, camera height, enemy count and enemy stats.
 * The wall test loads episode 1 and probes IsWall inside and outside the map grid.
 */
using System.Collections;
using System.Linq;
using System.Reflection;
using Raylib_cs;
using Xunit;

namespace Videogioco.Tests
{
    // Episodes and walls share the game's statics, so they live in one class and never run at once.
    public class LevelTests
    {
        static readonly System.Type Game = System.Type.GetType("Videogioco.Program, 004_Videogioco");
        const BindingFlags Private = BindingFlags.NonPublic | BindingFlags.Static;

        static object Get(string name) => Game.GetField(name, Private).GetValue(null);
        static void Set(string name, object value) => Game.GetField(name, Private).SetValue(null, value);
        static object Of(object enemy, string field) => enemy.GetType().GetField(field).GetValue(enemy);

        static Camera3D Load(int level)
        {
            var args = new object[] { level, new Camera3D() };
            // If the camera parameter is passed by reference, Invoke writes it back into args, so
            // args[1] is returned rather than the local camera.
            Game.GetMethod("LoadLevelData", Private).Invoke(null, args);
            return (Camera3D)args[1];
        }

        static bool IsWall(float x, float z) => (bool)Game.GetMethod("IsWall", Private).Invoke(null, new object[] { x, z });

        [Theory]
        [InlineData(1, "mapCopia", 4, 100f, false, false, 1f, 0.5f, 50f)]
        [InlineData(2, "mapThurii", 7, 100f, false, false, 1f, 0.5f, 0.5f)]
        [InlineData(3, "mapSybaris", 5, 150f, true, false, 1f, 0.5f, 0.5f)]
        [InlineData(4, "mapAde", 1, 2500f, false, true, 8f, -2f, 0.5f)]
        public void EpisodeLoadsItsMapAndSpawnsItsLetters(int level, string map, int count, float hp, bool flying, bool boss, float scale, float y, float cameraY)
        {
            // Starting from 7 means the 100 checked below can only come from the load resetting
            // health.
            Set("playerHP", 7);
            var camera = Load(level);

            Assert.Same(Get(map), Get("currentMap"));
            Assert.Equal(cameraY, camera.Position.Y);
            Assert.Equal(100, Get("playerHP"));
            // The enemy type is not visible to the tests, so the list is walked as plain objects
            // and each field is read through Of.
            var enemies = ((IEnumerable)Get("enemies")).Cast<object>().ToList();
            Assert.Equal(count, enemies.Count);
            foreach (var e in enemies)
            {
                Assert.True((bool)Of(e, "Active"));
                Assert.Equal(hp, Of(e, "Health"));
                Assert.Equal(hp, Of(e, "MaxHealth"));
                Assert.Equal(flying, Of(e, "IsFlying"));
                Assert.Equal(boss, Of(e, "IsBoss"));
                Assert.Equal(scale, Of(e, "Scale"));
                Assert.Equal(y, ((System.Numerics.Vector3)Of(e, "Position")).Y);
            }
        }

        [Fact]
        public void WallsAreHashCellsAndEverythingOutsideTheMap()
        {
            Load(1);
            // Probes sit at cell centres: (0.5, 0.5) is the corner cell and (1.5, 1.5) the open
            // cell beside it, while the last four points lie past each edge of the map and must
            // count as walls.
            Assert.True(IsWall(0.5f, 0.5f));
            Assert.False(IsWall(1.5f, 1.5f));
            Assert.True(IsWall(-1.5f, 5.5f));
            Assert.True(IsWall(5.5f, -1.5f));
            Assert.True(IsWall(5.5f, 16.5f));
            Assert.True(IsWall(32.5f, 5.5f));
        }
    }
}
