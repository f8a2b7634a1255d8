/*
 * A first-person shooter built on Raylib. Each level is a grid of strings in which '#' is a wall,
 * 'E' an enemy spawn and 'B' the boss, and LoadLevelData turns the chosen grid into Enemy objects
 * and places the camera. Main creates the window, the procedurally drawn textures, a shader and a
 * render target, then loops: it reads input, runs the level-1 fall, moves the player with wall
 * collision, resolves cone-shaped attacks, moves enemies and boss projectiles, and draws the 3D
 * scene into the render target before copying it to the screen through the shader with the HUD on
 * top. All state lives in static fields shared by LoadLevelData, IsWall and the loop, so
 * LoadLevelData must set currentMap before anything indexes it.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;
using Raylib_cs;

namespace Videogioco
{
    class Program
    {
        /// <summary>
        /// Both the window and the render target use this size, and every HUD position is computed
        /// from these two values.
        /// </summary>
        static readonly int screenWidth = 1280;
        static readonly int screenHeight = 720;

        // MAPPE CLASSICHE PER EPISODI 1 -> 3
        static string[] mapCopia = new string[] {
            "################################", "#........#............#........#", "#........#....#.......#........#",
            "###.######....#.......###...####", "#.............#.......#........#", "#.............#########........#",
            "#........#............#........#", "#........#............#........#", "########.#............#.########",
            "#..............................#", "#..............................#", "#......E......E................#",
            "#......E.......................#", "#.......................E......#", "#..............................#", "################################"
        };

        /// <summary>
        /// Each string is one row, indexed by z, and each character is one column, indexed by x;
        /// IsWall and the drawing loops read cells as currentMap[z][x]. Only '#' blocks movement,
        /// so after loading an 'E' cell is ordinary floor.
        /// </summary>
        static string[] mapThurii = new string[] {
            "################################", "#.#.#.#.#.#........#.#.#.#.#.#.#", "#.E...#.................#.#...E#",
            "#####.#.#.########.#.#.##.#.####", "#.#...#.#.#......#.#.#..#.#.#..#", "#.#####.###.#..#.###.##.###.#..#",
            "#........E..#..#...........E...#", "#.#.#####.###..#.###.####.#.####", "#.#.#.#.#.#......#.#..#.#.#.#..#",
            "#.#####.#.#.########.##.#.###..#", "#.....#.................#......#", "#####.###.########.######.######",
            "#......................E.......#", "#.###.#.######..######.#.#####.#", "#.E.#.#......#..#......#...E...#",
            "################################"
        };

        /// <summary>
        /// In level 3 every 'E' on this map becomes a flying enemy with 150 HP instead of a 100 HP
        /// ground enemy.
        /// </summary>
        static string[] mapSybaris = new string[] {
            "################################", "#..............................#", "#.....##................##.....#",
            "#.....##...E........E...##.....#", "#..............................#", "#.............E................#",
            "#..............................#", "#.....##................##.....#", "#.....##................##.....#",
            "#..............................#", "#..............................#", "#.........E..........E.........#",
            "#..............................#", "#..............................#", "#..............................#", "################################"
        };

        // MAPPA EPISODIO 4: L'ADE (Una sola grande stanza marcia)
        static string[] mapAde = new string[] {
            "################################",
            "#..............................#", "#..............................#", "#..............................#",
            "#..............................#", "#..............................#", "#..............................#",
            "#..............B...............#", "#..............................#", "#..............................#",
            "#..............................#", "#..............................#", "#..............................#",
            "#..............................#", "#..............................#", "#..............................#",
            "################################"
        };

        /// <summary>
        /// Ranges from 1 to 4 and selects the map, camera start, palette, HUD title and ticker
        /// text; it only moves forward when every enemy is inactive, or back to 1 on respawn.
        /// </summary>
        static int currentLevel = 1;
        /// <summary>
        /// Stays null until the first LoadLevelData call; IsWall, the spawn logic and all three
        /// grid-drawing loops index it.
        /// </summary>
        static string[] currentMap;

        /// <summary>
        /// Both lists are cleared only by LoadLevelData. Killed enemies and spent projectiles stay
        /// in them with Active false and are skipped by every loop.
        /// </summary>
        static List<Enemy> enemies = new List<Enemy>();
        static List<Projectile> projectiles = new List<Projectile>();
        /// <summary>
        /// Created once in Main, attached to the wall and floor models, and unloaded at shutdown.
        /// </summary>
        static Texture2D wallTex, floorTex;

        /// <summary>
        /// Indexed by currentWeapon (0 to 2) for the on-screen weapon; entry 2 is also the
        /// billboard drawn for boss projectiles.
        /// </summary>
        static Texture2D[] weaponTexList = new Texture2D[3];
        static Texture2D enemyTex, flyingEnemyTex, bossTex;

        /// <summary>
        /// Selects both cooldown and damage: weapon 0 gives 0.4 s and 35, weapon 1 gives 0.8 s and
        /// 60, weapon 2 gives 1.2 s and 120.
        /// </summary>
        static int currentWeapon = 0;
        /// <summary>
        /// Counts down by frame time and may dip slightly below zero. A shot is allowed only at
        /// &lt;= 0, and while it is positive the weapon sprite is pushed down as recoil.
        /// </summary>
        static float attackTimer = 0.0f;
        /// <summary>
        /// Set to 0.1 s by each shot; the yellow flash circle is drawn while it is positive.
        /// </summary>
        static float muzzleFlashTimer = 0.0f;

        /// <summary>
        /// Damage can only lower it and the loop clamps it at 0. At 0 all updates stop until R is
        /// pressed, and below 30 the screen pulses red.
        /// </summary>
        static int playerHP = 100;
        /// <summary>
        /// Compared against 30 s both for enemy respawning and for the HUD countdown. It keeps
        /// counting while the player is dead or falling.
        /// </summary>
        static float levelTimer = 0.0f; // Cronometro per la fine del livello

        /// <summary>
        /// A single class covers ground, flying and boss enemies, told apart by the two flags.
        /// Position is the base point, and HeightOffset is added to it for hit tests, billboard
        /// drawing and the health label.
        /// </summary>
        class Enemy
        {
            public Vector3 Position;
            public bool Active;
            public float Health, MaxHealth;
            public float Scale = 1.0f;
            public bool IsFlying = false;
            public bool IsBoss = false;
            /// <summary>
            /// Only flying enemies rewrite this each frame; for the others it stays 0.
            /// </summary>
            public float HeightOffset = 0f;
            /// <summary>
            /// Only the boss uses this. It starts at 0, so the boss fires on its first updated
            /// frame.
            /// </summary>
            public float AttackTimer = 0f;
        }
        /// <summary>
        /// Moved each frame by Velocity times frame time and deactivated when it comes within 1
        /// unit of the player or enters a wall cell.
        /// </summary>
        class Projectile
        {
            public Vector3 Position;
            public Vector3 Velocity;
            public bool Active;
        }

        /// <summary>
        /// Truncates world coordinates to a cell, so x = 3.7, z = 0.2 tests row 0, column 3.
        /// Positions outside the grid count as walls, and the width bound comes from row 0, which
        /// assumes all rows have equal length. C# truncation toward zero maps values in (-1, 0) to
        /// index 0.
        /// </summary>
        static bool IsWall(float x, float z)
        {
            int cellX = (int)x; int cellZ = (int)z;
            if (cellX < 0 || cellZ < 0 || cellZ >= currentMap.Length || cellX >= currentMap[0].Length) return true;
            return currentMap[cellZ][cellX] == '#';
        }

        /// <summary>
        /// Camera3D is a struct, so it is passed by ref for the new position and target to reach
        /// Main. The function resets enemies, projectiles, the level timer and HP, then scans the
        /// chosen map for spawns. A level outside 1 to 4 keeps the previous currentMap.
        /// </summary>
        static void LoadLevelData(int level, ref Camera3D camera)
        {
            enemies.Clear(); projectiles.Clear();
            levelTimer = 0.0f; // Reset timer per ogni nuovo livello

            if (level == 1)
            {
                currentMap = mapCopia;
                // Level 1 starts 50 units up so that Main's fall logic drops the camera to eye
                // height. The target is one unit ahead along +z.
                camera.Position = new Vector3(8.5f, 50.0f, 8.5f);
                camera.Target = new Vector3(8.5f, 50.0f, 9.5f);
            }
            else if (level == 2)
            {
                currentMap = mapThurii;
                // Later levels start at eye height 0.5, with the target one unit along -z.
                camera.Position = new Vector3(15.5f, 0.5f, 10.5f); camera.Target = new Vector3(15.5f, 0.5f, 9.5f);
            }
            else if (level == 3)
            {
                currentMap = mapSybaris;
                camera.Position = new Vector3(15.5f, 0.5f, 14.5f); camera.Target = new Vector3(15.5f, 0.5f, 13.5f);
            }
            else if (level == 4)
            {
                currentMap = mapAde;
                camera.Position = new Vector3(15.5f, 0.5f, 14.5f); camera.Target = new Vector3(15.5f, 0.5f, 13.5f);
            }

            // HP is refilled on every load, so advancing to a new level also heals the player.
            playerHP = 100;

            for (int z = 0; z < currentMap.Length; z++)
            {
                for (int x = 0; x < currentMap[z].Length; x++)
                {
                    if (currentMap[z][x] == 'E')
                    {
                        // Each enemy is centred in its cell at y 0.5. In level 3, isSyb makes
                        // every spawn a flyer with 150 HP; in the other levels spawns are ground
                        // enemies with 100 HP.
                        bool isSyb = (level == 3);
                        enemies.Add(new Enemy { Position = new Vector3(x + 0.5f, 0.5f, z + 0.5f), Active = true, Health = isSyb ? 150 : 100, MaxHealth = isSyb ? 150 : 100, Scale = 1.0f, IsFlying = isSyb });
                    }
                    else if (currentMap[z][x] == 'B')
                    {
                        // The boss gets 2500 HP, a billboard scale of 8 and a base y of -2.
                        // IsFlying stays false, so its HeightOffset stays 0 and it never moves.
                        enemies.Add(new Enemy { Position = new Vector3(x + 0.5f, -2.0f, z + 0.5f), Active = true, Health = 2500, MaxHealth = 2500, Scale = 8.0f, IsBoss = true });
                    }
                }
            }
        }

        static void Main(string[] args)
        {
            // Raylib reads these hints when the window is created, so they must be set before
            // InitWindow.
            Raylib.SetConfigFlags(ConfigFlags.Msaa4xHint | ConfigFlags.HighDpiWindow);
            Raylib.InitWindow(screenWidth, screenHeight, "Enea - Discesa negli Inferi");
            Raylib.SetTargetFPS(60);

            // Uploading a texture needs the GPU context that InitWindow creates, so all generators
            // run after it.
            wallTex = GenerateWallTexture(); floorTex = GenerateMudTexture();
            weaponTexList[0] = GenerateWeaponLaminetta(); weaponTexList[1] = GenerateWeaponSonda(); weaponTexList[2] = GenerateWeaponAnfora();
            enemyTex = GenerateEnemyTexture(); flyingEnemyTex = GenerateFlyingEnemyTexture(); bossTex = GenerateBossTexture();

            // The vertical field of view is 100 degrees. LoadLevelData sets Position and Target on
            // the next line.
            Camera3D camera = new Camera3D { Up = new Vector3(0.0f, 1.0f, 0.0f), FovY = 100.0f, Projection = CameraProjection.Perspective };
            LoadLevelData(currentLevel, ref camera);

            Shader shader;
            // Passing null for the vertex shader uses Raylib's default. retro_shader.fs is looked
            // up relative to the working directory; without it, the embedded fallback is compiled
            // instead.
            if (File.Exists("retro_shader.fs")) shader = Raylib.LoadShader(null, "retro_shader.fs");
            else shader = Raylib.LoadShaderFromMemory(null, GetDefaultRetroShaderPass());

            // The 3D scene, weapon sprite, crosshair and enemy health labels go into this target.
            // Only those pass through the shader; the text HUD is drawn afterwards, directly to
            // the screen.
            RenderTexture2D target = Raylib.LoadRenderTexture(screenWidth, screenHeight);

            // One unit cube serves every wall cell, drawn twice per cell, and every projectile,
            // drawn at scale 0.5.
            Model wallModel = Raylib.LoadModelFromMesh(Raylib.GenMeshCube(1.0f, 1.0f, 1.0f));
            Raylib.SetMaterialTexture(ref wallModel, 0, MaterialMapIndex.Diffuse, ref wallTex);
            // A 1x1 plane is drawn once per grid cell to tile the floor.
            Model floorModel = Raylib.LoadModelFromMesh(Raylib.GenMeshPlane(1.0f, 1.0f, 1, 1));
            Raylib.SetMaterialTexture(ref floorModel, 0, MaterialMapIndex.Diffuse, ref floorTex);

            // Hiding and locking the cursor lets UpdateCamera's first-person mode turn the view
            // from mouse movement.
            Raylib.DisableCursor();

            // VARIABILI DI CADUTA DEL LIVELLO 1
            float playerY = 50.0f;
            // Gravity adds 9.8 units/s to the fall speed each second. From y 50 to eye height 0.5
            // the drop of 49.5 units takes about sqrt(2 × 49.5 / 9.8) ≈ 3.2 s.
            float fallVelocity = 0.0f;
            // This is the phase of the sideways sway during the fall and of the extra weapon bob.
            // The respawn branch does not reset it.
            float fallTimer = 0.0f;
            // On level 1 movement and shooting are locked until this becomes true; later levels
            // set it to true when they load.
            bool landed = false;
            float normalEyeHeight = 0.5f;
            // The player is treated as a probe 0.2 units to each side on X and Z when testing
            // walls.
            float wallCollisionRadius = 0.2f;

            // BARRA DESCRITTIVA
            string[] episodeDescriptions = new string[] {
                "SITO ARCHEOLOGICO DI SIBARI: un'area unica al mondo con tre citta' antiche sovrapposte...",
                "EPISODIO 2 - THURII (444 a.C.) con un rigido piano ortogonale di Ippodamo di Mileto...",
                "EPISODIO 3 - SYBARIS (720 a.C.). L'opulenza achea sprofondata nelle acque del Crati...",
                "L'ADE - L'OMBRA DI MILONE. La mostruosita' della forza discesa nel Tartaro. Nessuna via di scampo."
            };
            // The ticker scrolls left at 100 px/s and jumps back to the right edge once its x
            // drops below -1500.
            float dynamicTickerX = screenWidth;

            // GAME LOOP
            while (!Raylib.WindowShouldClose())
            {
                // --- GESTIONE GUI MORTE (RESPAWN GLOBALE) ---
                if (playerHP <= 0)
                {
                    // Respawn always restarts from level 1, including its fall: it reloads the
                    // level, which also refills HP, and puts the player back at height 50 with
                    // zero speed.
                    if (Raylib.IsKeyPressed(KeyboardKey.R))
                    {
                        currentLevel = 1;
                        LoadLevelData(1, ref camera);
                        landed = false; playerY = 50.0f;
                        fallVelocity = 0.0f;
                    }
                }
                else
                {
                    // The Count check matters because All returns true on an empty list. On level
                    // 4 nothing further loads, and the HUD shows VITTORIA instead.
                    if (enemies.Count > 0 && enemies.All(e => !e.Active))
                    {
                        if (currentLevel < 4)
                        {
                            currentLevel++;
                            LoadLevelData(currentLevel, ref camera);
                            // Later levels skip the fall, so the player can move at once.
                            landed = true;
                        }
                    }

                    if (Raylib.IsKeyPressed(KeyboardKey.One)) currentWeapon = 0;
                    if (Raylib.IsKeyPressed(KeyboardKey.Two)) currentWeapon = 1;
                    if (Raylib.IsKeyPressed(KeyboardKey.Three)) currentWeapon = 2;
                    // The timers are decremented before this frame's checks, which use <= 0 and >
                    // 0, so a small negative remainder does no harm.
                    if (attackTimer > 0) attackTimer -= Raylib.GetFrameTime();
                    if (muzzleFlashTimer > 0) muzzleFlashTimer -= Raylib.GetFrameTime();

                    // FISICA CADUTA LIVELLO 1
                    if (!landed && currentLevel == 1)
                    {
                        // Speed is integrated before position each frame. At 60 FPS the speed
                        // gains about 0.16 units/s per frame.
                        fallVelocity += 9.8f * Raylib.GetFrameTime();
                        playerY -= fallVelocity * Raylib.GetFrameTime();

                        if (playerY <= normalEyeHeight)
                        {
                            // The camera snaps to exact eye height so that the movement branch
                            // starts from a clean Y.
                            playerY = normalEyeHeight; landed = true;
                            camera.Position = new Vector3(camera.Position.X, playerY, camera.Position.Z);
                        }
                        else
                        {
                            // The phase advances 50 rad/s, and each frame adds up to 0.05 to X and
                            // Z. The camera therefore wobbles sideways while falling, without any
                            // wall test.
                            fallTimer += 50.0f * Raylib.GetFrameTime();
                            camera.Position = new Vector3(camera.Position.X + (float)Math.Sin(fallTimer) * 0.05f, playerY, camera.Position.Z + (float)Math.Cos(fallTimer) * 0.05f);
                        }
                    }

                    if (landed || currentLevel >= 2)
                    {
                        // The pre-update position is kept so that each axis can be reverted on its
                        // own, which lets the player slide along a wall instead of stopping dead.
                        Vector3 oldPos = camera.Position;
                        Raylib.UpdateCamera(ref camera, CameraMode.FirstPerson);
                        float newX = camera.Position.X; float newZ = camera.Position.Z;
                        // Each axis is tested with the other axis at its old value. Example: from
                        // X 1.5 the camera moves to X 1.85; the probe at 2.05 falls in column 2,
                        // and if that cell is '#', X returns to 1.5 while Z can still change.
                        if (IsWall(newX + wallCollisionRadius, oldPos.Z) || IsWall(newX - wallCollisionRadius, oldPos.Z)) newX = oldPos.X;
                        if (IsWall(oldPos.X, newZ + wallCollisionRadius) || IsWall(oldPos.X, newZ - wallCollisionRadius)) newZ = oldPos.Z;
                        // UpdateCamera can change height, so Y is forced back to eye level every
                        // frame. The target moves with the corrected position, so a wall that
                        // stops the player does not turn the view.
                        camera.Target += new Vector3(newX, normalEyeHeight, newZ) - camera.Position;
                        camera.Position.X = newX; camera.Position.Z = newZ; camera.Position.Y = normalEyeHeight;

                        // IsMouseButtonPressed reports a click only on the frame it happens, so
                        // holding the button fires once and each later shot needs a new click
                        // after the cooldown.
                        if (Raylib.IsMouseButtonPressed(MouseButton.Left) && attackTimer <= 0)
                        {
                            muzzleFlashTimer = 0.1f; attackTimer = currentWeapon == 0 ? 0.4f : (currentWeapon == 1 ? 0.8f : 1.2f);
                            // The aim direction is taken after the collision fix, from the
                            // corrected position to the shifted target.
                            Vector3 viewDir = Vector3.Normalize(camera.Target - camera.Position);

                            foreach (var e in enemies)
                            {
                                if (!e.Active) continue;
                                // The aim test uses the enemy's drawn height, so flyers must be
                                // aimed at where they appear.
                                Vector3 checkPos = e.Position; checkPos.Y += e.HeightOffset;
                                Vector3 toEnemy = checkPos - camera.Position; float d = toEnemy.Length();
                                Vector3 toEnemyNorm = Vector3.Normalize(toEnemy);

                                // The hit is a cone test against the view direction: a dot product
                                // above 0.95 means within about 18 degrees, and the boss's 0.90
                                // widens that to about 26 degrees, both within 25 units. Every
                                // active enemy inside the cone takes damage from the same click,
                                // and IsWall is not consulted.
                                float hitThreshold = e.IsBoss ? 0.90f : 0.95f;
                                if (Vector3.Dot(viewDir, toEnemyNorm) > hitThreshold && d < 25.0f)
                                {
                                    // Health is a float, so damage that is not a multiple of the
                                    // health leaves values such as 100 - 35 × 2 = 30.
                                    float damage = currentWeapon == 0 ? 35 : (currentWeapon == 1 ? 60 : 120);
                                    e.Health -= damage;

                                    if (e.Health <= 0)
                                    {
                                        // During the first 30 s of a level, a killed non-boss
                                        // enemy is healed and moved instead of removed, so no
                                        // level can be cleared in that window. Example: weapon 2
                                        // (120) hits a 100 HP enemy at 12 s and it reappears; the
                                        // same hit at 31 s deactivates it.
                                        if (levelTimer <= 30.0f && !e.IsBoss)
                                        {
                                            e.Health = e.MaxHealth;
                                            int rx, rz;
                                            // Rejection sampling over interior cells.
                                            // GetRandomValue includes both bounds, so the outer
                                            // ring of the grid is never chosen, and the loop
                                            // repeats until it lands on a cell that is not '#'.
                                            do { rx = Raylib.GetRandomValue(1, currentMap[0].Length - 2); rz = Raylib.GetRandomValue(1, currentMap.Length - 2); } while (currentMap[rz][rx] == '#');
                                            // Respawned flyers get a base Y of 4.0, and their
                                            // HeightOffset is added on top of that when drawn and
                                            // aimed at.
                                            e.Position = new Vector3(rx + 0.5f, e.IsFlying ? 4.0f : 0.5f, rz + 0.5f);
                                        }
                                        else { e.Active = false; }
                                    }
                                }
                            }
                        }

                        foreach (var enemy in enemies)
                        {
                            if (!enemy.Active) continue;

                            Vector3 curPos = enemy.Position;
                            if (enemy.IsFlying)
                            {
                                // Flyers bob between 1.5 and 4.5 above their base, all in phase,
                                // with a period of π seconds.
                                enemy.HeightOffset = 3.0f + (float)Math.Sin(Raylib.GetTime() * 2.0f) * 1.5f;
                                curPos.Y += enemy.HeightOffset;
                            }

                            // Distance is measured in 3D, including height, before Y is zeroed, so
                            // chasing stays horizontal while range checks include vertical
                            // separation.
                            Vector3 dir = camera.Position - curPos; float dist = dir.Length(); dir.Y = 0;
                            if (dist > 0) dir = Vector3.Normalize(dir);

                            // COMPORTAMENTO DIVERSO PER IL BOSS (SPARA E RIMANE FERMO)
                            if (enemy.IsBoss)
                            {
                                // The boss does not move; it only counts down and fires.
                                enemy.AttackTimer -= Raylib.GetFrameTime();
                                if (enemy.AttackTimer <= 0)
                                {
                                    enemy.AttackTimer = 2.0f; // Spara un proiettile ogni 2 secondi
                                    // The shot spawns 3 units above the boss base and is aimed
                                    // from there at the player, at 15 units/s.
                                    projectiles.Add(new Projectile
                                    {
                                        Active = true,
                                        Position = enemy.Position + new Vector3(0, 3f, 0),
                                        Velocity = Vector3.Normalize(camera.Position - (enemy.Position + new Vector3(0, 3f, 0))) * 15f
                                    });
                                }
                            }
                            else
                            {
                                // I nemici classici e volanti si spostano e ATTACCANO IN PRECAUZIONE AL CONTATTO
                                if (dist > 1.0f && dist < 12.0f)
                                {
                                    // Enemies chase only between 1 and 12 units away: ground
                                    // enemies at 1.5 units/s, flyers at 2.5. The step does not
                                    // consult IsWall.
                                    enemy.Position += dir * (enemy.IsFlying ? 2.5f : 1.5f) * Raylib.GetFrameTime();
                                }
                                else if (dist <= 1.0f)
                                {
                                    // Contact damage is 1 HP per frame per enemy, so it scales
                                    // with frame rate: about 60 HP per second at 60 FPS.
                                    playerHP -= 1; // Morde leggermente se si tocca
                                }
                            }
                        }

                        // A projectile within 1 unit of the camera deals 15 damage. The wall test
                        // checks only X and Z, so a shot also stops on leaving the grid.
                        foreach (var proj in projectiles)
                        {
                            if (!proj.Active) continue; proj.Position += proj.Velocity * Raylib.GetFrameTime();
                            if (Vector3.Distance(proj.Position, camera.Position) < 1.0f) { playerHP -= 15; proj.Active = false; }
                            if (IsWall(proj.Position.X, proj.Position.Z)) proj.Active = false;
                        }
                        // The clamp keeps the HUD from showing negative HP and makes the <= 0
                        // death test line up with exactly 0.
                        if (playerHP < 0) playerHP = 0;
                    }
                    else { camera.Target = camera.Position + new Vector3(0, -0.2f, 1.0f); }
                }

                // Clamps the index into episodeDescriptions to 0–3.
                int textIdx = Math.Min(currentLevel - 1, 3);
                // Advances every frame, also during the fall and while dead, so on level 1 part of
                // the 30 s respawn window passes in the air.
                levelTimer += Raylib.GetFrameTime();
                dynamicTickerX -= 100.0f * Raylib.GetFrameTime();
                if (dynamicTickerX < -1500) dynamicTickerX = screenWidth;

                // SELEZIONE COLORI
                Color bgSky, cWside, cWcap, cFloor;
                // These colours tint the textured models in DrawModel, so each level reuses the
                // same wall and floor textures with a different palette.
                if (currentLevel == 1) { bgSky = new Color(135, 206, 235, 255); cWside = new Color(200, 150, 150, 255); cWcap = new Color(255, 200, 200, 255); cFloor = new Color(150, 150, 150, 255); }
                else if (currentLevel == 2) { bgSky = new Color(10, 10, 50, 255); cWside = new Color(50, 70, 90, 255); cWcap = new Color(40, 60, 80, 255); cFloor = new Color(30, 30, 40, 255); }
                else if (currentLevel == 3) { bgSky = new Color(80, 100, 50, 255); cWside = new Color(250, 250, 230, 255); cWcap = new Color(210, 190, 100, 255); cFloor = new Color(50, 180, 50, 255); }
                else { bgSky = new Color(5, 5, 5, 255); cWside = new Color(10, 0, 20, 255); cWcap = new Color(5, 0, 10, 255); cFloor = new Color(30, 0, 50, 255); } // TEMA ADE

                // Everything up to EndTextureMode is drawn off-screen into target, not to the
                // window.
                Raylib.BeginTextureMode(target); Raylib.ClearBackground(bgSky); Raylib.BeginMode3D(camera);

                for (int z = 0; z < currentMap.Length; z++)
                {
                    for (int x = 0; x < currentMap[z].Length; x++)
                    {
                        if (currentMap[z][x] == '#')
                        {
                            // Each wall cell is two stacked unit cubes, making walls 2 units tall:
                            // the side colour for the lower cube and the cap colour for the upper
                            // one.
                            Raylib.DrawModel(wallModel, new Vector3(x + 0.5f, 0.5f, z + 0.5f), 1.0f, cWside);
                            Raylib.DrawModel(wallModel, new Vector3(x + 0.5f, 1.5f, z + 0.5f), 1.0f, cWcap);
                        }
                    }
                }
                // A floor plane is drawn under every cell, including those covered by walls.
                for (int z = 0; z < currentMap.Length; z++)
                {
                    for (int x = 0; x < currentMap[z].Length; x++)
                        Raylib.DrawModel(floorModel, new Vector3(x + 0.5f, 0.0f, z + 0.5f), 1.0f, cFloor);
                }

                foreach (var e in enemies)
                {
                    if (e.Active)
                    {
                        Vector3 drawPos = e.Position; drawPos.Y += e.HeightOffset;
                        // The boss flag is checked first, so a boss always gets bossTex.
                        Texture2D currentTex = e.IsBoss ? bossTex : (e.IsFlying ? flyingEnemyTex : enemyTex);
                        Raylib.DrawBillboard(camera, currentTex, drawPos, e.Scale, Color.White);
                    }
                }

                foreach (var proj in projectiles)
                {
                    // A projectile is a small translucent cube with the amphora texture drawn on a
                    // cyan-tinted billboard at the same spot.
                    if (proj.Active) { Raylib.DrawModel(wallModel, proj.Position, 0.5f, new Color(100, 0, 255, 200)); Raylib.DrawBillboard(camera, weaponTexList[2], proj.Position, 1.0f, new Color(0, 255, 255, 200)); }
                }
                Raylib.EndMode3D();

                // ARMA GUI
                Texture2D currentWeaponTex = weaponTexList[currentWeapon];
                // The weapon bobs ±10 px around a 20 px downward shift at 8 rad/s. During the
                // level-1 fall, the fall phase adds another ±15 px.
                float bobbingY = (float)Math.Sin(Raylib.GetTime() * 8.0f) * 10.0f + 20.0f;
                // The recoil lasts for the whole cooldown, not only the flash.
                float recoilOffset = attackTimer > 0 ? 30.0f : 0.0f;
                if (!landed && currentLevel == 1) bobbingY += (float)Math.Sin(fallTimer) * 15.0f;

                var wSrcRect = new Rectangle(0, 0, currentWeaponTex.Width, currentWeaponTex.Height);
                // A 400×400 sprite placed right of centre. Example: at rest with no recoil its top
                // edge is 720 - 400 + 20 = 340 px.
                var wDestRect = new Rectangle(screenWidth / 2 + 50, screenHeight - 400 + bobbingY + recoilOffset, 400, 400);
                Raylib.DrawTexturePro(currentWeaponTex, wSrcRect, wDestRect, Vector2.Zero, 0.0f, Color.White);

                if (muzzleFlashTimer > 0) Raylib.DrawCircle(screenWidth / 2, screenHeight / 2, 40.0f, new Color(255, 200, 0, 150));
                // The small red crosshair at screen centre marks the view direction that the cone
                // hit test uses.
                Raylib.DrawCircle(screenWidth / 2, screenHeight / 2, 3.0f, new Color(255, 0, 0, 150));

                // BARRE DELLA VITA DINAMICA
                foreach (var e in enemies)
                {
                    if (e.Active)
                    {
                        Vector3 hbPos = e.Position;
                        // The label sits 0.5 above the sprite's top. Example: a ground enemy at
                        // base 0.5 with scale 1 gets 0.5 + 0 + 0.5 + 0.5 = 1.5.
                        hbPos.Y += e.HeightOffset + (e.Scale / 2.0f) + 0.5f;

                        Vector3 dirToScreen = hbPos - camera.Position;
                        // Points behind the camera are skipped before projecting, so only labels
                        // in the forward half-space can be drawn.
                        if (Vector3.Dot(Vector3.Normalize(camera.Target - camera.Position), Vector3.Normalize(dirToScreen)) > 0.0f)
                        {
                            Vector2 scPos = Raylib.GetWorldToScreen(hbPos, camera);
                            if (scPos.X > 0 && scPos.X < screenWidth && scPos.Y > 0 && scPos.Y < screenHeight)
                            {
                                // The label goes into the render target, so it passes through the
                                // shader and shows health as float values.
                                Raylib.DrawText($"[{e.Health}/{e.MaxHealth}]", (int)scPos.X - 30, (int)scPos.Y, 20, Color.Red);
                            }
                        }
                    }
                }

                Raylib.EndTextureMode();

                Raylib.BeginDrawing(); Raylib.ClearBackground(Color.Black);
                Raylib.BeginShaderMode(shader);

                // The negative source height flips the image vertically, the usual Raylib step for
                // OpenGL render textures stored upside down.
                var src = new Rectangle(0, 0, target.Texture.Width, -target.Texture.Height);
                Raylib.DrawTextureRec(target.Texture, src, Vector2.Zero, Color.White);
                Raylib.EndShaderMode();

                // GUI Testo
                string levelTxt = currentLevel == 1 ? "EP 1: COPIA" : (currentLevel == 2 ? "EP 2: THURII" : (currentLevel == 3 ? "EP 3: SYBARIS" : "EP 4: L'ADE"));
                Raylib.DrawText(levelTxt, 10, 10, 20, Color.Red);
                // Shown only before the level-1 landing.
                if (!landed && currentLevel == 1) Raylib.DrawText("PRECIPITANDO...", 10, 40, 20, Color.Orange);

                // Timer
                if (levelTimer <= 30.0f && currentLevel < 4)
                {
                    // (int) truncates the remaining time, so 12.7 s elapsed shows 17s. Level 4
                    // never shows it; its boss is excluded from respawning anyway.
                    Raylib.DrawText($"ORDA DI FANGO: {(int)(30 - levelTimer)}s ALLA FINE DEI RESPAWN", screenWidth / 2 - 250, 20, 20, Color.Yellow);
                }

                // Barra Salute
                Raylib.DrawText($"HP: {playerHP}%", 10, screenHeight - 40, 30, playerHP < 30 ? Color.Red : Color.Green);

                int aliveCount = enemies.Count(e => e.Active);
                // Victory text appears only on level 4 once nothing is active; elsewhere the count
                // of active enemies is shown.
                if (currentLevel == 4 && aliveCount == 0) Raylib.DrawText("VITTORIA", 10, screenHeight - 75, 40, Color.Yellow);
                else Raylib.DrawText($"Nemici: {aliveCount}", 10, screenHeight - 75, 20, Color.White);

                // The active weapon is yellow and marked with '<'.
                Raylib.DrawText($"[1] Laminetta {(currentWeapon == 0 ? "<" : "")}", 200, screenHeight - 80, 20, currentWeapon == 0 ? Color.Yellow : Color.Gray);
                Raylib.DrawText($"[2] Sonda {(currentWeapon == 1 ? "<" : "")}", 200, screenHeight - 55, 20, currentWeapon == 1 ? Color.Yellow : Color.Gray);
                Raylib.DrawText($"[3] Anfora {(currentWeapon == 2 ? "<" : "")}", 200, screenHeight - 30, 20, currentWeapon == 2 ? Color.Yellow : Color.Gray);

                // MAPPA 2D
                int miniGrid = 5, mmX = 10, mmY = screenHeight - 220;
                // The backdrop is sized from the map plus a 2 px border: 32 × 5 + 4 = 164 px wide,
                // and 84 px tall for 16 rows or 89 px for the 17-row Ade map.
                Raylib.DrawRectangle(mmX - 2, mmY - 2, currentMap[0].Length * miniGrid + 4, currentMap.Length * miniGrid + 4, new Color(0, 0, 0, 150));
                for (int z = 0; z < currentMap.Length; z++)
                {
                    for (int x = 0; x < currentMap[z].Length; x++)
                        if (currentMap[z][x] == '#') Raylib.DrawRectangle(mmX + x * miniGrid, mmY + z * miniGrid, miniGrid, miniGrid, Color.Gray);
                }
                // Enemies appear as 3 px dots at the corner of their truncated cell, ignoring
                // height.
                foreach (var e in enemies) { if (e.Active) Raylib.DrawRectangle(mmX + (int)e.Position.X * miniGrid, mmY + (int)e.Position.Z * miniGrid, 3, 3, Color.Orange); }
                // The player is a full 5 px red square at the camera's cell.
                Raylib.DrawRectangle(mmX + (int)camera.Position.X * miniGrid, mmY + (int)camera.Position.Z * miniGrid, miniGrid, miniGrid, Color.Red);

                // BARRA DESCRITTIVA
                Raylib.DrawRectangle(0, screenHeight - 120, screenWidth, 30, new Color(0, 0, 0, 200));
                // The ticker uses the clamped textIdx and the scroll position updated earlier in
                // the frame.
                Raylib.DrawText(episodeDescriptions[textIdx], (int)dynamicTickerX, screenHeight - 114, 20, Color.LightGray);

                // OVERLAY MORTE TEMPORANEA
                if (playerHP <= 0)
                {
                    // Drawn last so that it covers the whole HUD while the game waits for R.
                    Raylib.DrawRectangle(0, 0, screenWidth, screenHeight, new Color(150, 0, 0, 150));
                    Raylib.DrawText("IL FANGO TI HA INGHIOTTITO...", screenWidth / 2 - 250, screenHeight / 2 - 50, 40, Color.Black);
                    Raylib.DrawText("Premi [ R ] pronti per rinascere.", screenWidth / 2 - 180, screenHeight / 2 + 20, 20, Color.White);
                }
                else if (playerHP < 30) { Raylib.DrawRectangle(0, 0, screenWidth, screenHeight, new Color(255, 0, 0, (int)(30 + Math.Sin(Raylib.GetTime() * 10) * 20))); }

                Raylib.EndDrawing();
            }

            // GPU resources are released before CloseWindow, while the context created by
            // InitWindow still exists.
            Raylib.UnloadRenderTexture(target); Raylib.UnloadShader(shader); Raylib.UnloadModel(wallModel); Raylib.UnloadModel(floorModel);
            Raylib.UnloadTexture(wallTex); Raylib.UnloadTexture(floorTex);
            Raylib.UnloadTexture(weaponTexList[0]); Raylib.UnloadTexture(weaponTexList[1]); Raylib.UnloadTexture(weaponTexList[2]);
            Raylib.UnloadTexture(enemyTex); Raylib.UnloadTexture(flyingEnemyTex); Raylib.UnloadTexture(bossTex);
            Raylib.CloseWindow();
        }

        // GENERAZIONE TEXTURE
        static Texture2D GenerateWallTexture()
        {
            // Builds a 64×64 brick pattern. Mortar rows fall every 16 px, and vertical joints sit
            // at x = 0 and 32 in the upper half of each 32 px band and at x = 16 and 48 in the
            // lower half, staggering the bricks. Example: y = 20 gives y % 32 = 20, so joints fall
            // at x = 16 and 48. Other pixels are grey 200 ± 20.
            Image im = Raylib.GenImageColor(64, 64, new Color(200, 200, 200, 255));
            for (int y = 0; y < 64; y++) {
                for (int x = 0; x < 64; x++) {
                    if (y % 16 == 0 || y % 32 < 16 && x % 32 == 0 || y % 32 >= 16 && (x + 16) % 32 == 0)
                        Raylib.ImageDrawPixel(ref im, x, y, new Color(100, 100, 100, 255));
                    else
                    { int b = Raylib.GetRandomValue(-20, 20); Raylib.ImageDrawPixel(ref im, x, y, new Color(Math.Clamp(200 + b, 0, 255), Math.Clamp(200 + b, 0, 255), Math.Clamp(200 + b, 0, 255), 255)); }
                }
            }
            // The CPU image is freed once uploaded; the returned texture is unloaded at the end of
            // Main.
            Texture2D t = Raylib.LoadTextureFromImage(im); Raylib.UnloadImage(im); return t;
        }
        static Texture2D GenerateMudTexture()
        {
            Image im = Raylib.GenImageColor(64, 64, new Color(20, 20, 20, 255));
            // Each pixel gets a random grey from 10 to 35, giving dark noise that the level
            // palette then tints.
            for (int y = 0; y < 64; y++) { for (int x = 0; x < 64; x++) { int n = 20 + Raylib.GetRandomValue(-10, 15); Raylib.ImageDrawPixel(ref im, x, y, new Color(n, n, n, 255)); } }
            Texture2D t = Raylib.LoadTextureFromImage(im); Raylib.UnloadImage(im); return t;
        }
        static Texture2D GenerateWeaponLaminetta()
        {
            // A dark grip, a gold blade and 30 translucent sparkle pixels scattered around it on a
            // transparent background.
            Image im = Raylib.GenImageColor(64, 64, Color.Blank); Raylib.ImageDrawRectangle(ref im, 10, 40, 44, 24, new Color(50, 50, 50, 255));
            Raylib.ImageDrawRectangle(ref im, 20, 10, 24, 40, new Color(255, 215, 0, 255));
            for (int i = 0; i < 30; i++) Raylib.ImageDrawPixel(ref im, 20 + Raylib.GetRandomValue(-10, 34), 10 + Raylib.GetRandomValue(-10, 40), new Color(255, 255, 100, 200));
            Texture2D t = Raylib.LoadTextureFromImage(im); Raylib.UnloadImage(im); return t;
        }
        static Texture2D GenerateWeaponSonda()
        {
            // A dark handle, a grey shaft and an orange band between them.
            Image im = Raylib.GenImageColor(64, 64, Color.Blank); Raylib.ImageDrawRectangle(ref im, 20, 30, 24, 34, new Color(40, 40, 40, 255));
            Raylib.ImageDrawRectangle(ref im, 26, 10, 12, 20, new Color(100, 100, 100, 255)); Raylib.ImageDrawRectangle(ref im, 24, 25, 16, 5, new Color(200, 100, 0, 255));
            Texture2D t = Raylib.LoadTextureFromImage(im); Raylib.UnloadImage(im); return t;
        }
        static Texture2D GenerateWeaponAnfora()
        {
            // A brown body circle and neck, a darker rim and an orange glow at the mouth. Boss
            // projectiles reuse this texture.
            Image im = Raylib.GenImageColor(64, 64, Color.Blank); Raylib.ImageDrawCircle(ref im, 32, 40, 20, new Color(139, 69, 19, 255)); Raylib.ImageDrawRectangle(ref im, 22, 10, 20, 20, new Color(139, 69, 19, 255));
            Raylib.ImageDrawRectangle(ref im, 18, 5, 28, 5, new Color(100, 50, 10, 255)); Raylib.ImageDrawCircle(ref im, 32, 10, 8, new Color(255, 100, 0, 200));
            Texture2D t = Raylib.LoadTextureFromImage(im); Raylib.UnloadImage(im); return t;
        }
        static Texture2D GenerateEnemyTexture()
        {
            // A dark figure: head, torso, arms and legs, two red eye pixels and 20 random dark
            // specks on the body.
            Image im = Raylib.GenImageColor(64, 64, Color.Blank); Raylib.ImageDrawCircle(ref im, 32, 16, 12, new Color(30, 30, 30, 255));
            Raylib.ImageDrawRectangle(ref im, 20, 28, 24, 20, new Color(25, 25, 25, 255)); Raylib.ImageDrawRectangle(ref im, 12, 28, 8, 16, new Color(20, 20, 20, 255));
            Raylib.ImageDrawRectangle(ref im, 44, 28, 8, 16, new Color(20, 20, 20, 255)); Raylib.ImageDrawRectangle(ref im, 22, 48, 8, 16, new Color(15, 15, 15, 255));
            Raylib.ImageDrawRectangle(ref im, 34, 48, 8, 16, new Color(15, 15, 15, 255)); Raylib.ImageDrawPixel(ref im, 28, 14, Color.Red); Raylib.ImageDrawPixel(ref im, 36, 14, Color.Red);
            for (int i = 0; i < 20; i++) Raylib.ImageDrawPixel(ref im, Raylib.GetRandomValue(20, 44), Raylib.GetRandomValue(30, 64), new Color(10, 10, 10, 255));
            Texture2D t = Raylib.LoadTextureFromImage(im); Raylib.UnloadImage(im); return t;
        }
        static Texture2D GenerateFlyingEnemyTexture()
        {
            // A magenta body, two green eyes and two translucent blue wing triangles.
            Image im = Raylib.GenImageColor(64, 64, Color.Blank);
            Raylib.ImageDrawCircle(ref im, 32, 32, 20, new Color(200, 50, 150, 255));
            Raylib.ImageDrawCircle(ref im, 22, 28, 6, new Color(0, 255, 100, 255));
            Raylib.ImageDrawCircle(ref im, 42, 28, 6, new Color(0, 255, 100, 255));
            Raylib.ImageDrawTriangle(ref im, new Vector2(10, 32), new Vector2(0, 10), new Vector2(20, 40), new Color(100, 200, 255, 200));
            Raylib.ImageDrawTriangle(ref im, new Vector2(54, 32), new Vector2(64, 10), new Vector2(44, 40), new Color(100, 200, 255, 200));
            Texture2D t = Raylib.LoadTextureFromImage(im); Raylib.UnloadImage(im); return t;
        }
        static Texture2D GenerateBossTexture()
        {
            // The boss texture is 128×128, double the size of the other sprites, but the billboard
            // scale alone sets its size in the world.
            Image im = Raylib.GenImageColor(128, 128, Color.Blank);
            Raylib.ImageDrawRectangle(ref im, 30, 20, 68, 80, new Color(10, 5, 20, 255));
            Raylib.ImageDrawCircle(ref im, 64, 30, 25, new Color(20, 10, 30, 255));
            Raylib.ImageDrawRectangle(ref im, 10, 40, 20, 60, new Color(5, 0, 10, 255));
            Raylib.ImageDrawRectangle(ref im, 98, 40, 20, 60, new Color(5, 0, 10, 255));
            Raylib.ImageDrawLine(ref im, 64, 50, 40, 80, new Color(150, 0, 255, 255));
            Raylib.ImageDrawLine(ref im, 64, 50, 88, 80, new Color(150, 0, 255, 255));
            Raylib.ImageDrawCircle(ref im, 50, 25, 8, Color.Red); Raylib.ImageDrawCircle(ref im, 78, 25, 8, Color.Red);
            Raylib.ImageDrawCircle(ref im, 50, 25, 3, Color.Yellow); Raylib.ImageDrawCircle(ref im, 78, 25, 3, Color.Yellow);
            Texture2D t = Raylib.LoadTextureFromImage(im); Raylib.UnloadImage(im); return t;
        }

        static string GetDefaultRetroShaderPass()
        {
            // This fallback fragment shader multiplies the sampled texel by the diffuse colour and
            // the vertex colour, so without retro_shader.fs the full-screen pass shows the render
            // target unchanged.
            return @"
            #version 330
            in vec2 fragTexCoord;
            in vec4 fragColor;
            uniform sampler2D texture0;
            uniform vec4 colDiffuse;
            out vec4 finalColor;
            void main() { 
                vec4 texelColor = texture(texture0, fragTexCoord);
                finalColor = texelColor * colDiffuse * fragColor;
            }";
        }
    }
}
