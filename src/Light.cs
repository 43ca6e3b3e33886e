/*
 * Keeps every light in one static pool that grows by a single slot when no inactive slot is free,
 * with counters for slots and active lights. AddLight hands out a slot and ResetLight activates
 * it, Destroy only marks it inactive for reuse, and the static Update advances each active light,
 * fading weapon-shot lights until they destroy themselves. Brightness and colour at a point are
 * sums over lights with a linear falloff to zero at the radius. GetBrightnessAt reads the pool
 * directly, while GetColorAt reads the f_light snapshot, so CreateFastLights must run first for it
 * to see current lights.
 */
using System;

//Fast light source
public struct LightProp
{
	/// <summary>
	/// A value copy of one light's position, radius and colour; radius_pow caches the radius
	/// squared for the in-range test against squared distances.
	/// </summary>
	public int x, y;
	public int radius, radius_pow;
	public int r, g, b;

	public LightProp(int x, int y, int radius, int r, int g, int b)
	{
		this.x = x;
		this.y = y;
		this.radius = radius;
		this.radius_pow = radius*radius;
		this.r = r;
		this.g = g;
		this.b = b;
	}
}

//In-game light.
public class Light
{
	//Dynamic near-surface light (effect light attached to objects, needs to be visible)
	public const int TYPE_DINAMIC_NS = 0;
	//Static near-surface light (standard light)
	public const int TYPE_STATIC_NS = 1;
	//Static light (doesn't need to be visible)
	public const int TYPE_STATIC = 2;

	/// <summary>
	/// A snapshot filled by CreateFastLights; it is null until the first call and does not follow
	/// later changes to the pool.
	/// </summary>
	public static LightProp[] f_light;

	public static int Count { get { return item_count; } }
	public static int CountActive { get { return active_items; } }

	public bool active;
	public bool enabled;
	public int x;
	public int y;

	/// <summary>
	/// These defaults keep radius_pow equal to radius squared; setting the radius through Radius
	/// preserves that.
	/// </summary>
	public int radius = 80;
	public int radius_pow = 6400;
	public int r = 192;
	public int g = 192;
	public int b = 192;

	public int type;

	//Animations are just a side effect of how we currently handle light.
	//There's no use in storing a parameter globally but we do so and try to be objective about how animations are defined.
	//...those parameters are Radius to Blue, and also anim_state.
	public const int L_CONSTANT = 0;
	public const int L_WEAP_PISTOL_SHT = 1;

	private double anim_state = 0f;

	public static Light[] item = new Light[0];
	private static int active_items = 0;
	private static int item_count = 0;
	private static double bright;
	private static int dist_x, dist_y;

	public int Radius
	{
		set { radius = value; radius_pow = value * value; }
	}

	public static void CreateFastLights()
	{
		// The array is sized by active_items, and the loop stops once that many slots with active
		// set are copied; disabled but active lights are copied too.
		f_light = new LightProp[active_items];
		int f = 0;
		for(int a = 0; a < item_count && f != active_items; a++)
		{
			Light l = item[a];
			if(l.active)
			{
				f_light[f] = new LightProp(l.x, l.y, l.radius, l.r, l.g, l.b);
				f++;
			}
		}
	}

	public static Light AddLight(int startX, int startY, int newType=TYPE_DINAMIC_NS)
	{
		int targetLight = -1;

		if(item_count > 0)
		{
			int cnt=0;
			do
			{
				// The first inactive slot wins, and the loop ends as soon as one is found.
				if(!item[cnt].active) targetLight = cnt;
				cnt++;
			}while(cnt < item_count && targetLight == -1);
		}

		if(targetLight == -1)
		{
			//There's no free slot! Create a new slot...
			Array.Resize(ref item, item_count+1);
			targetLight = item_count;
			item[targetLight] = new Light();
			item_count++;
		}

		item[targetLight].ResetLight(startX, startY, newType);
		return item[targetLight];
	}

	//logically destroy the object
	public void Destroy()
	{
		enabled = false;
		active = false;
		active_items--;
	}

	public void ResetLight(int startX, int startY, int newType=TYPE_DINAMIC_NS)
	{
		x = startX;
		y = startY;
		r = 255;
		g = 255;
		b = 255;
		this.Radius = 100;
		anim_state = 0f;
		enabled = true;
		type = newType;

		// Only TYPE_STATIC_NS changes the defaults, to a warm colour and radius 8, which MoveOne
		// then fades.
		switch(type)
		{
			case TYPE_STATIC_NS:
				r = 161;
				g = 142;
				b = 102;
				this.Radius = 8;
				break;
		}

		active_items++;
		active = true;
	}

	public static void Update(double delta)
	{
		// The count is taken before the loop, so lights destroyed inside MoveOne still count
		// toward it, and the scan stops after that many active slots.
		int cnt = active_items;
		for(int a=0, pos=0; pos < item_count && a != cnt; pos++)
		{
			if(item[pos].active)
			{
				a++;
				item[pos].MoveOne(delta);
			}
		}
	}

	public static int GetBrightnessAt(int x, int y)
	{
		int cnt=0;
		double mult=0.0f;
		double bright=0.0f;
		int dist_x = 0, dist_y = 0;
		int dist=0;

		for(int a=0; a < item_count && cnt != active_items; a++)
		{
			// Only enabled lights are added; the scan ends once the number counted equals
			// active_items.
			if(item[a].enabled && item[a].radius != 0)
			{
				++cnt;
				dist_x = item[a].x - x;
				dist_y = item[a].y - y;
				dist = dist_x * dist_x + dist_y * dist_y;

				if(dist <= item[a].radius_pow)
				{
					// Linear falloff: with radius 16 and distance 8, mult is 0.5, so a light with
					// r=g=b=31 adds 31*0.5 = 15.5.
					mult = 1.0f - (Math.Sqrt(dist) / item[a].radius);
					// The colour is weighted 30/59/11 per hundred into one luminance value by
					// integer division before the falloff, so 31,31,31 gives 3100/100 = 31.
					bright += ((((item[a].r * 30 + item[a].g * 59 + item[a].b * 11)/100) * mult));
				}
			}
		}

		return (int)bright;
	}

	public static void GetColorAt(int x, int y, ref int r, ref int g, ref int b)
	{
		int mult = 0, r_temp = 0, g_temp = 0, b_temp = 0;
		int dist_x = 0, dist_y = 0;
		int dist = 0;

		int l_count = f_light.Length;
		for(int a=0; a < l_count; a++)
		{
			LightProp l = f_light[a];

			if(l.radius != 0)
			{
				dist_x = l.x - x;
				dist_y = l.y - y;
				dist = dist_x * dist_x + dist_y * dist_y;

				if(dist <= l.radius_pow)
				{
					// An integer form of the falloff: the table entry for the squared distance,
					// divided by the radius, is subtracted from 255, and each channel is then
					// scaled by mult >> 8.
					mult = 255 - (Gfx.sqrt_table_x255[dist] / l.radius);
					r_temp = (l.r * mult) >> 8;
					g_temp = (l.g * mult) >> 8;
					b_temp = (l.b * mult) >> 8;
					// Sums are added onto the values passed in, so callers supply the starting
					// colour; only the upper bound is clamped, after all lights.
					r += r_temp;
					g += g_temp;
					b += b_temp;
				}
			}
		}

		if(r > 255) r = 255;
		if(g > 255) g = 255;
		if(b > 255) b = 255;
	}

	private void MoveOne(double delta)
	{
		switch(type)
		{
			case TYPE_STATIC_NS: //standard weapon shot light
				// anim_state grows by 100 per unit of delta and the light dies once it passes 8,
				// that is, after more than 0.08 of total delta.
				anim_state += delta * 100;
				if(anim_state > 8)
				{
					Destroy();
					return;
				}
				// Example: anim_state 4 gives mult 0.5, colour 80,71,51 and radius 4.
				double mult = (8-anim_state)/8;
				r = (int)(161 * mult);
				g = (int)(142 * mult);
				b = (int)(102 * mult);
				Radius = (int)(mult * 8);
				break;
		}
	}
}
