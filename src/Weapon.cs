/*
 * Holds the player's weapon table as a static array indexed by the WEAP_ constants, filled by
 * InitClasses with names, ammo capacities and fire delays. Pickups and cheats set owned and refill
 * ammo, ChangeWeapon moves the static Selected index, and DecrementDelay counts down each active
 * weapon's cooldown every tick. Shoot turns one trigger pull into sound, light, projectile or
 * actor, spends a round and restarts the cooldown, so it only fires once delay_timer has reached
 * zero.
 */
using System;
public class Weapon
{
	public const int WEAP_HOLSTER=0;
	public const int WEAP_PISTOL=1;
	public const int WEAP_MACHINEGUN=2;
	public const int WEAP_ROCKETL=3;
	public const int WEAP_DETPACK=4;
	public const int WEAP_SHOCK_RIFLE=5;
	public const int WEAP_OVERKILLER=6;
	
	/// <summary>
	/// Eight slots, but InitClasses configures only indices 0 to 6; slot 7 keeps defaults, so it is
	/// never active and pickups or cheats skip it.
	/// </summary>
	public static Weapon[] item=new Weapon[8];
	
	public static int Selected=0;
	
	public static void InitClasses() {
		for (int i=0;i<item.Length; i++) {
			item[i]=new Weapon(i);
		}
		item[WEAP_HOLSTER].disp_name="Empty hands";
		// Empty hands start owned with zero capacity, so shooting with them always takes the
		// empty-click path.
		item[WEAP_HOLSTER].active=true;
		item[WEAP_HOLSTER].owned=true;
		item[WEAP_HOLSTER].ammo_capacity=0;
		item[WEAP_HOLSTER].delay=0.8;
		item[WEAP_PISTOL].disp_name="Desert Eagle";
		item[WEAP_PISTOL].active=true;
		item[WEAP_PISTOL].ammo_capacity=90;
		item[WEAP_PISTOL].delay=0.4;
		item[WEAP_ROCKETL].disp_name="Rocket Launcher";
		item[WEAP_ROCKETL].active=true;
		item[WEAP_ROCKETL].ammo_capacity=30;
		item[WEAP_ROCKETL].delay=1.0/3.0;
		item[WEAP_MACHINEGUN].disp_name="Assault rifle";
		item[WEAP_MACHINEGUN].active=true;
		item[WEAP_MACHINEGUN].ammo_capacity=120;
		// 1/9 second between shots gives about nine rounds per second.
		item[WEAP_MACHINEGUN].delay=1.0/9.0;
		item[WEAP_DETPACK].disp_name="Time Bomb";
		item[WEAP_DETPACK].active=true;
		item[WEAP_DETPACK].ammo_capacity=10;
		item[WEAP_DETPACK].delay=0.4;
		item[WEAP_SHOCK_RIFLE].disp_name="Beam gun";
		item[WEAP_SHOCK_RIFLE].active=true;
		item[WEAP_SHOCK_RIFLE].ammo_capacity=60; // Rail gun
		item[WEAP_SHOCK_RIFLE].delay=0.6;
		item[WEAP_OVERKILLER].disp_name="Overkiller";
		item[WEAP_OVERKILLER].active=true;
		item[WEAP_OVERKILLER].ammo_capacity=999;
		item[WEAP_OVERKILLER].delay=0.05;
		Weapon.Selected = WEAP_HOLSTER;
	}
	public static void PickUpWeapon(int id, int ammo) {
		// Only configured (active) weapons can be picked up; surplus ammo beyond capacity is
		// discarded here.
		if ((0 <= id)&&(id < item.Length)&&(item[id].active)) {
			item[id].owned=true;
			item[id].AddAmmo(ammo);
		}
	}
	public static void GiveAllWeapons() {
		for (int i=0; i<item.Length; i++) {
			if (item[i].active) item[i].owned=true;
		}
	}
	public static void GiveAllAmmo() {
		for (int i=0; i<item.Length; i++) {
			if (item[i].owned) item[i].ammo=item[i].ammo_capacity;
		}
	}
	public static void ChangeWeapon(int id, bool silent=false) {
		if ((0 <= id)&&(id < item.Length)&&(item[id].owned)) {
			Weapon.Selected = id;
			if (!silent) if (Scene.snd!=null) {
				IrrKlang.ISound newsound=Scene.snd.Play2D("sfx/Change_Weapon.wav",false,true);
				newsound.Volume=0.4f;
				newsound.Paused=false;
			}
		}
	}
	/// <summary>
	/// The timer is allowed to go below zero; Shoot only tests for &lt;= 0 and then overwrites it
	/// with delay.
	/// </summary>
	public static void DecrementDelay(double delta) {
		for (int i=0; i<item.Length; i++) {
			if ( (item[i].active) && (item[i].delay_timer>0) ) {
				item[i].delay_timer-=delta;
			}
		}
	}
	int id;
	public int Id {
		get { return id; }
	}
	public bool active;
	public bool owned;
	public string disp_name="";
	public int ammo_capacity;
	public int ammo;
	public double delay; // Unit delay in seconds
	public double delay_timer;
	
	public Weapon(int newID){
		id=newID;
	}

	
	/// <summary>
	/// Clamps to capacity and returns the overflow: 80 of 90 plus 25 leaves 90 and returns 15.
	/// </summary>
	public int AddAmmo(int amount){
		int i=ammo+amount;
		if (i>ammo_capacity) {
			ammo=ammo_capacity;
			return i-ammo_capacity;
		} else {
			ammo=i;
			return 0;
		}
	}
	public void Shoot(int startX, int startY, double direction, BasicStructs.Vect2 GunOffset) {
		// Ownership is checked on the currently selected slot, while cooldown, ammo and weapon
		// kind come from this instance.
		if (item[Selected].owned) {
			// Rotate the gun offset into world space: its x part runs along the aim direction and
			// its y part along the angle shifted by Fn.PIx50.
			startX+=(int)(Math.Cos(direction)*GunOffset.x+Math.Cos(direction+Fn.PIx50)*GunOffset.y);
			startY+=(int)(Math.Sin(direction)*GunOffset.x+Math.Sin(direction+Fn.PIx50)*GunOffset.y);
			// While cooling down the call does nothing beyond the offset math; an empty click also
			// restarts the cooldown below.
			if (delay_timer<=0) {
				if (ammo==0) {
					if (Scene.snd!=null) {
						IrrKlang.ISound newsound=Scene.snd.Play2D("sfx/pistol_empty.wav",false,true);
						newsound.Volume=0.4f;
						newsound.Paused=false;
					}
				} else {
					switch (id){
						case Weapon.WEAP_PISTOL:
							if (Scene.snd!=null) {
								IrrKlang.ISound s=Scene.snd.Play2D("sfx/weap_pistol/ge_attack2.ogg",false,true);
								s.Volume=0.4f;
								s.PlaybackSpeed=(float)Scene.gmSpeed;
								s.Paused=false;
							}
							Light.AddLight(startX,startY,Light.TYPE_STATIC_NS);
							Projectile.AddProjectile(startX,startY,direction,Scene.player,Projectile.DESERT);
							DrawBulletShell(4,0.2,215,200,60);
							break;
						case Weapon.WEAP_ROCKETL:
							if (Scene.snd!=null) {
								IrrKlang.ISound s=Scene.snd.Play2D("sfx/weap_rocket/rocket_fire1.ogg",false,true);
								s.Volume=0.3f;
								s.PlaybackSpeed=(float)Scene.gmSpeed;
								s.Paused=false;
							}
							Projectile.AddProjectile(startX,startY,direction,Scene.player,Projectile.ROCKET);
							DrawBulletShell(4,0.4,190,0,0);
							break;
						case Weapon.WEAP_OVERKILLER:
							if (Scene.snd!=null) {
								IrrKlang.ISound s=Scene.snd.Play2D("sfx/weap_rocket/rocket_fire1.ogg",false,true);
								s.Volume=0.3f;
								s.PlaybackSpeed=(float)Scene.gmSpeed;
								s.Paused=false;
							}
							Projectile.AddProjectile(startX,startY,direction,Scene.player,Projectile.ROCKET);
							DrawBulletShell(4,0.1,190,0,0);
							break;
						
						case Weapon.WEAP_MACHINEGUN:
							if (Scene.snd!=null) {
								// Next(1,6) picks one of five fire sounds, numbered 1 to 5.
								IrrKlang.ISound s=Scene.snd.Play2D("sfx/weap_assault_rifle/fire"+Gfx.rnd.Next(1,6)+".wav",false,true);
								s.Volume=0.3f;
								s.PlaybackSpeed=(float)Scene.gmSpeed;
								s.Paused=false;
							}
							Light.AddLight(startX,startY,Light.TYPE_STATIC_NS);
							// Rifle rounds get a small random spread around the aim direction.
							Projectile.AddProjectile(startX,startY,Fn.RandomScatterAngle(direction,Math.PI*0.01),Scene.player,Projectile.MINIGUN);
							DrawBulletShell(8,0.18,201,178,116);
							break;
						case Weapon.WEAP_DETPACK:
							// The time bomb spawns an actor facing the player's direction instead
							// of a projectile, and plays no sound here.
							Actor.AddActor("exp_time_bomb",startX,startY,Scene.player.Dir);
							break;
						case Weapon.WEAP_SHOCK_RIFLE:
							if (Scene.snd!=null) {
								IrrKlang.ISound s=Scene.snd.Play2D("sfx/weap_railgun/fire01.ogg",false,true);
								s.Volume=0.4f;
								s.PlaybackSpeed=(float)Scene.gmSpeed;
								s.Paused=false;
							}
							Projectile.AddProjectile(startX,startY,direction,Scene.player,Projectile.RAIL_BEAM);
							DrawBulletShell(3,0.7,90,128,204);
							break;
					}
					ammo--;
				}
				delay_timer=delay;
			}
		}
	}
	public static void DrawBulletShell(double radius,double alpha,int r,int g,int b){
		// Scatters a shell pixel at a random angle and random distance up to radius from the
		// player's position, not from the muzzle.
		double d=Gfx.rnd.NextDouble()*Math.PI*2;
		radius*=Gfx.rnd.NextDouble();
		int x=Scene.player.x+(int)(Math.Cos(d)*radius);
		int y=Scene.player.y+(int)(Math.Sin(d)*radius);
		Gfx.DrawTransparentPixel(x,y,alpha,r,g,b);
	}
}
