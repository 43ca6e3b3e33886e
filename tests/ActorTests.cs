using System;
using System.Collections.Generic;
using System.Drawing;
using CodenameZ;
using Xunit;

namespace CodenameZ.Tests
{
    /// <summary>
    /// The turret and pickup actors on the shipped map, made by Actor.AddActor as Map.Load does.
    /// </summary>
    public class ActorTests
    {
        [Fact]
        public void PickupOverThePlayerGivesAmmoAndLeaves()
        {
            var player = Game.Load();
            Weapon.item[Weapon.WEAP_MACHINEGUN].ammo = 0;
            Actor pickup = Actor.AddActor("item_pickup(mg)", player.x + 3, player.y);
            Actor farPickup = Actor.AddActor("item_pickup(pistol)", player.x + 40, player.y);
            int pistolAmmo = Weapon.item[Weapon.WEAP_PISTOL].ammo;

            pickup.MoveOne(0.01);
            farPickup.MoveOne(0.01);

            Assert.Equal(30, Weapon.item[Weapon.WEAP_MACHINEGUN].ammo);
            Assert.DoesNotContain(pickup, Actor.item);
            Assert.Equal(pistolAmmo, Weapon.item[Weapon.WEAP_PISTOL].ammo);
            farPickup.Destroy();
        }

        [Fact]
        public void HealthPackHealsAHurtPlayerAndKeepsTheRest()
        {
            var player = Game.Load();
            Actor pack = Actor.AddActor("item_pickup(healthpack)", player.x, player.y);

            player.Health = player.HealthLimit;
            pack.MoveOne(0.01);
            Assert.Contains(pack, Actor.item);

            player.Health = 90;
            pack.MoveOne(0.01);
            Assert.Equal(100, player.Health);
            Assert.Contains(pack, Actor.item);

            player.Health = 50;
            pack.MoveOne(0.01);
            Assert.Equal(65, player.Health);
            Assert.DoesNotContain(pack, Actor.item);
        }

        [Fact]
        public void ZombieBesideThePlayerBitesItOncePerAttackDelay()
        {
            var player = Game.Load();
            player.Health = 100;
            Actor zombie = Actor.AddActor("npc_zombie", player.x + 10, player.y);
            try
            {
                Game.Locked(() =>
                {
                    zombie.MoveOne(0.01);
                    Assert.Equal(95, player.Health);
                    zombie.MoveOne(0.01);
                    Assert.Equal(95, player.Health);
                });
            }
            finally
            {
                zombie.Destroy();
            }
        }

        [Fact]
        public void ExplosiveBarrelsGoOffInAChainAndPlainOnesBreakOnAHardHit()
        {
            Game.Load();
            // An open spot far from the map's own actors.
            Actor barrel = Actor.AddActor("obj_barrel(exp)", 200, 296);
            Actor neighbour = Actor.AddActor("obj_barrel(exp)", 216, 296);
            Actor plain = Actor.AddActor("obj_barrel", 264, 296);
            Game.Locked(() =>
            {
                Assert.True(barrel.DealDamage(30));
                barrel.MoveOne(0.05);
                Assert.Contains(barrel, Actor.item);
                barrel.MoveOne(0.06);
                Assert.DoesNotContain(barrel, Actor.item);

                Assert.Equal(0, neighbour.Health);
                neighbour.MoveOne(0.1);
                Assert.DoesNotContain(neighbour, Actor.item);
            });

            Assert.False(plain.DealDamage(30));
            Assert.Contains(plain, Actor.item);
            plain.DealDamage(31);
            Assert.DoesNotContain(plain, Actor.item);

            // A blast that kills an actor still reaches the last live actor after it.
            Actor first = Actor.AddActor("npc_zombie", 200, 296);
            var fillers = new List<Actor>();
            while (Array.IndexOf(Actor.item, null) >= 0) fillers.Add(Actor.AddActor("obj_barrel", 264, 296));
            Actor last = Actor.AddActor("npc_zombie", 212, 296);
            int health = last.Health;
            Actor.HurtCircle(200, 296, 16, 200);
            fillers.ForEach(f => f.Destroy());
            last.Destroy();
            Assert.DoesNotContain(first, Actor.item);
            Assert.Equal(health - 50, last.Health);
        }

        [Fact]
        public void PlayerSidestepsRoundACornerButNeverIntoAWall()
        {
            var player = Game.Load();
            player.Teleport(3, 7);
            int x = player.x, y = player.y;
            // A blasted wall's ragged edge: blocked ahead on both axes, and one pixel up-left.
            var wall = new[] { new Point(x + 5, y + 4), new Point(x + 4, y + 5), new Point(x - 5, y - 5) };
            Game.Locked(() =>
            {
                foreach (Point p in wall) Gfx.mapMask_fast.SetPixelRGB(p.X, p.Y, 0, 0, 9);
                try
                {
                    player.InputMove(2.0 / player.MoveSpeed, Math.PI / 4);
                    Assert.Equal(new Point(x + 1, y - 1), new Point(player.x, player.y));
                }
                finally
                {
                    foreach (Point p in wall) Gfx.mapMask_fast.SetPixelRGB(p.X, p.Y, 0, 0, 0);
                    player.Teleport(1, 7);
                }
            });
        }

        [Fact]
        public void DeathRespawnsAtTheSpawnPointUntilNoLivesAreLeft()
        {
            var player = Game.Load();
            player.Lives = 1;
            player.Health = 10;
            player.Teleport(10, 10);
            try
            {
                player.DealDamage(10);
                Assert.Equal(Scene.SCREEN_GAMEOVER, Scene.gmCurrentScreen);
                Assert.Equal(new Point(24, 120), new Point(player.x, player.y));
                Assert.Equal(100, player.Health);
                Assert.Equal(0, player.Lives);
                Assert.False(player.GameOver);

                player.DealDamage(100);
                Assert.True(player.GameOver);
            }
            finally
            {
                player.Lives = 5;
                player.GameOver = false;
            }
        }

        [Fact]
        public void TurretShootsThePlayerInSightOnly()
        {
            var player = Game.Load();
            player.Health = 100;
            // Tile column 33 is a wall here: the player stands west of the turret, then east of
            // the wall.
            Actor turret = Actor.AddActor("npc_turret", 30 * 16 + 8, 16 * 16 + 8);
            try
            {
                Game.Locked(() =>
                {
                    player.Teleport(36, 16);
                    int shots = Projectile.CountActive;
                    turret.MoveOne(0.01);
                    Assert.Equal(shots, Projectile.CountActive);

                    player.Teleport(27, 16);
                    turret.MoveOne(0.01);
                    Assert.Equal(shots + 1, Projectile.CountActive);
                    // The bullet leaves the turret and hits the player, not its owner.
                    for (int i = 0; i < 5 && Projectile.CountActive > shots; i++) Projectile.Update(0.02);
                    Assert.Equal(shots, Projectile.CountActive);
                    Assert.Equal(90, player.Health);
                    Assert.Equal(100, turret.Health);

                    // It fires again only after its delay.
                    turret.MoveOne(0.01);
                    Assert.Equal(shots, Projectile.CountActive);
                });
            }
            finally
            {
                player.Teleport(1, 7);
            }

            Assert.True(turret.DealDamage(turret.Health));
            Assert.DoesNotContain(turret, Actor.item);
        }
    }
}
