/*
 * Pools short-lived explosion sprites in a shared static array: AddSprite reuses an inactive slot
 * or grows the array, and ResetSprite places the sprite with a dynamic light and a 3D explosion
 * sound. Update then steps each active sprite's animation, sizing its light from a radius table
 * and retiring sprite and light after the last frame, while Render draws the current frame. Both
 * loops stop after visiting active_items sprites, so that counter must equal the number of set
 * active flags.
 */
using System;
using IrrKlang;
using System.Drawing;

public class Sprite
{
	public const int EXP2_32=0;
	
	static Sprite[] item=new Sprite[0];
	static int active_items=0;
	static int item_count=0;
	public static int Count {
		get {
			return item_count;
		}
	}
	public static int CountActive {
		get {
			return active_items;
		}
	}
	
	static byte[] exp_bright= new byte[]{0x24,0x49,0x6d,0x92,0xb6,0xe5,0xff,0xe0,0xc0,0xa0,0x80,0x60,0x40,0x20,0,0,0,0};
	static int[] exp_radius = new int[]{4,8,12,16,20,25,28,25,21,18,14,11,7,4,0,0,0,0};

	int anim_frames=18;
	bool anim_loop=true;
	
	public bool active;
	public int x, y;
	int anim_index;
	double anim_index_dbl;
	Light light;
	ISound sound;
	public Sprite()
	{}
	public static void AddSprite(int startX, int startY, int type=0) {
		int newindex=-1;
		if (item_count>0)
		{
			int i=0;
			do
			{
				if (!item[i].active) { newindex=i; }
				i++;
			} while ((i<item_count)&&(newindex==-1));
		}
		if (newindex==-1) { // If not found any empty, then add.
			Array.Resize(ref item,item_count+1);
			newindex=item_count;
			item[newindex]=new Sprite();
			item_count++;
		}
		item[newindex].ResetSprite(startX, startY, type);
	}
	public static void Update(double delta) {
		// Snapshot the count, since MoveOne may retire sprites and lower active_items mid-loop.
		int n=active_items;
		for (int i=0, j=0; (j<item_count)&&(i!=n); j++)
			if (item[j].active) {
				i++;
				item[j].MoveOne(delta);
			}
	}
	public static void Render() {
		for (int i=0, j=0; (j<item_count)&&(i!=active_items); j++)
			if (item[j].active) {
				i++;
				item[j].RenderOne();
			}
	}
	public void ResetSprite(int startX,int startY, int type=0){
		x=startX; y=startY;
		// Type
		anim_loop=false;
		// Effects
		anim_index=-1; anim_index_dbl=0;
		// Light
		light=Light.AddLight(0,0,Light.TYPE_DINAMIC_NS);
		light.r=255; light.g=178; light.b=121;
		light.x=x; light.y=y; light.radius=0;
		// Sound
		if (Scene.snd!=null) {
			sound=Scene.snd.Play3D("sfx/weap_rocket/explode"+Gfx.rnd.Next(0,3)+".ogg",x,y,0,false,true);
			sound.PlaybackSpeed=(float)Scene.gmSpeed;
			sound.Paused=false;
		}
		// Set active
		active_items++;
		active=true;
	}
	void MoveOne(double delta) {
		// Animation
		if (anim_index==-1) { anim_index_dbl=0; anim_index=0; }
		else {
			// Advances 20 frames per second, so the 18 frames last about 0.9 seconds.
			anim_index_dbl+=delta*20;
			anim_index=(int)anim_index_dbl;
		}
		// Check if anim done
		if (anim_index>=anim_frames) {
			anim_index=0;
			// State the sprite as dead
			if (!anim_loop) {
				active_items--;
				active=false;
				light.Destroy();
			}
		}
		else {
			light.Radius=exp_radius[anim_index];
		}
	}
	void RenderOne() {
		// The sheet holds six 32-pixel frames per row and the frame is centred on x,y; frame 7
		// reads from (32,32).
		if (anim_index!=-1)	Gfx.workfield.DrawImage(Gfx.sprite_exp2,
			new Rectangle(Gfx.mapLeft+x-16,Gfx.mapTop+y-16,32,32),
			new Rectangle((anim_index % 6)*32,(anim_index/6)*32,32,32), GraphicsUnit.Pixel);
	}
}
