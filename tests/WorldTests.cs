/*
 * Fires weapons, moves projectiles and runs frame logic on the loaded map, then checks the effects
 * on ammo, actors, sounds, health and the current screen. Shots go through the selected weapon's
 * Shoot, as the Shoot helper calls it. Projectiles are advanced with Projectile.Update in short
 * fixed steps, inside Game.Locked as the main loop runs them, until none is active or a step limit
 * is reached. Actors that a test adds are destroyed, and Scene.snd and the player's position are
 * put back, so later tests see the map as loaded.
 */
using System;
using System.Reflection;
using CodenameZ;
using IrrKlang;
using Xunit;

namespace CodenameZ.Tests
{
    /// <summary>
    /// Weapons and the world: firing, hits and the finish, as the game loop runs them.
    /// </summary>
    public class WorldTests
    {
        static void Shoot(Player player)
        {
            // Fires the selected weapon from the player's position, facing and gun offset.
            Weapon.item[Weapon.Selected].Shoot(player.x, player.y, player.Dir, player.GunOffset);
        }

        [Fact]
        public void ShotsSpendAmmoAfterTheWeaponDelay()
        {
            var player = Game.Load();
            Weapon.PickUpWeapon(Weapon.WEAP_PISTOL, 0);
            Weapon.ChangeWeapon(Weapon.WEAP_PISTOL, true);
            Weapon pistol = Weapon.item[Weapon.WEAP_PISTOL];
            pistol.ammo = 2;
            // Clearing the timer lets the first shot fire at once.
            pistol.delay_timer = 0;
            // West of the spawn point is the map's edge wall.
            player.Dir = Math.PI;
            int shots = Projectile.CountActive;

            Shoot(player);
            Assert.Equal(1, pistol.ammo);
            Assert.Equal(shots + 1, Projectile.CountActive);
            // Straight after a shot the delay is still running, so this shot fires nothing and
            // spends no ammo.
            Shoot(player);
            Assert.Equal(1, pistol.ammo);
            // Running the timer down by the full delay allows the next shot.
            Weapon.DecrementDelay(pistol.delay);
            Shoot(player);
            Assert.Equal(0, pistol.ammo);
            Weapon.DecrementDelay(pistol.delay);
            // With no ammo left this shot fires nothing, so only two projectiles were added in
            // all.
            Shoot(player);
            Assert.Equal(0, pistol.ammo);
            Assert.Equal(shots + 2, Projectile.CountActive);
            Game.Locked(() =>
            {
                // Up to five steps of 0.02 let the two shots reach the wall west of the spawn, so
                // they are gone before the next part.
                for (int i = 0; i < 5 && Projectile.CountActive > shots; i++) Projectile.Update(0.02);
            });

            // The time bomb is thrown as an actor.
            Weapon.PickUpWeapon(Weapon.WEAP_DETPACK, 0);
            Weapon.ChangeWeapon(Weapon.WEAP_DETPACK, true);
            Weapon.item[Weapon.WEAP_DETPACK].ammo = 1;
            Weapon.item[Weapon.WEAP_DETPACK].delay_timer = 0;
            Shoot(player);
            // The detpack leaves exactly one time bomb among the actors; destroying it keeps the
            // bomb out of later tests.
            Actor bomb = Assert.Single(Actor.item, a => a is exp_time_bomb);
            bomb.Destroy();
            Assert.Equal(0, Weapon.item[Weapon.WEAP_DETPACK].ammo);
        }

        [Fact]
        public void EachShotKeepsItsOwnSound()
        {
            var player = Game.Load();
            SoundEngine.Init();
            Scene.snd = new ISoundEngine();
            Scene.snd.AddFileFactory(new MyIrrKlangFileFactory());
            // The projectile slots and each projectile's sound are private, so they are read by
            // reflection. soundOfTheShot returns the sound of the first active slot, which is the
            // only shot in flight at each use.
            FieldInfo slots = typeof(Projectile).GetField("item", BindingFlags.NonPublic | BindingFlags.Static);
            FieldInfo sound = typeof(Projectile).GetField("sound", BindingFlags.NonPublic | BindingFlags.Instance);
            Func<ISound> soundOfTheShot = () => (ISound)sound.GetValue(Array.Find((Projectile[])slots.GetValue(null), p => p.active));
            // land steps up to 20 times until no projectile is active; its first call clears shots
            // left over from other tests.
            Action land = () => { for (int i = 0; i < 20 && Projectile.CountActive > 0; i++) Projectile.Update(0.02); };
            try
            {
                Game.Locked(() =>
                {
                    land();
                    // A rocket flies with a looped sound, into a barrel on open floor.
                    Actor barrel = Actor.AddActor("obj_barrel", 200, 296);
                    Projectile.AddProjectile(168, 296, 0, player, Projectile.ROCKET);
                    ISound flight = soundOfTheShot();
                    Assert.True(flight.Looped && !flight.Paused);
                    land();
                    // Once the rocket has landed, the barrel is no longer among the actors.
                    Assert.DoesNotContain(barrel, Actor.item);

                    // A pistol shot's impact sound stays where it hit while the next shot flies.
                    Projectile.AddProjectile(player.x, player.y, Math.PI, player, Projectile.DESERT);
                    // After one step the shot's sound is taken and its position noted.
                    Projectile.Update(0.02);
                    ISound impact = soundOfTheShot();
                    Vector3D where = impact.Position;
                    land();
                    Projectile.AddProjectile(player.x + 64, player.y, Math.PI, player, Projectile.DESERT);
                    Projectile.Update(0.01);
                    // A second shot fired 64 pixels further east does not move the first shot's
                    // sound.
                    Assert.Equal(where, impact.Position);
                    land();
                    Assert.Equal(0, Projectile.CountActive);
                });
            }
            finally
            {
                // Drops the engine built here, so later tests run without it.
                Scene.snd = null;
            }
        }

        [Fact]
        public void PistolShotHurtsAZombieInItsPath()
        {
            var player = Game.Load();
            Weapon.PickUpWeapon(Weapon.WEAP_PISTOL, 9);
            Weapon.ChangeWeapon(Weapon.WEAP_PISTOL, true);
            Weapon.item[Weapon.WEAP_PISTOL].delay_timer = 0;
            player.Dir = 0;
            Actor zombie = Actor.AddActor("npc_zombie", player.x + 48, player.y);
            int shots = Projectile.CountActive;
            try
            {
                Game.Locked(() =>
                {
                    Shoot(player);
                    for (int i = 0; i < 5 && Projectile.CountActive > shots; i++) Projectile.Update(0.02);
                });
                // One pistol hit from 48 pixels away leaves the zombie at 66 health.
                Assert.Equal(66, zombie.Health);
            }
            finally
            {
                // Removes the zombie even when the assertion fails, so later shots cannot hit it.
                zombie.Destroy();
            }
        }

        [Fact]
        public void AFrameInTheFinishAreaShowsTheEndScreen()
        {
            var player = Game.Load();
            try
            {
                // Just north of the area, then inside it.
                player.Teleport(70, 72);
                Scene.RenderScreen(0.01);
                Assert.Equal(Scene.SCREEN_GAME, Scene.gmCurrentScreen);
                player.Teleport(70, 75);
                Scene.RenderScreen(0.01);
                Assert.Equal(Scene.SCREEN_ENDGAME, Scene.gmCurrentScreen);
            }
            finally
            {
                // Moves the player away from the finish, and Game.Load sets the game screen again
                // for the next test.
                player.Teleport(1, 7);
            }
        }
    }
}
