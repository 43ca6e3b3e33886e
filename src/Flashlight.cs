/*
 * Casts a flashlight cone as nine rays of six small lights each, all taken from the shared Light
 * pool when it is constructed. Update stores the origin and direction and re-places every ray only
 * while enabled. Each ray walks outward from the origin and stops lighting further points once
 * Gfx.SweepFastAnyWall returns true, or after three points while shrouded. Switching on only sets
 * the flag, so the lights appear on the next Update, while switching off disables them all at
 * once. Shrouding swaps the colour between dim red and white.
 */
using System;

//Class that control the flashlight
public class Flashlight
{
	//Lights (54 lights, 9 rays)
	private Light[] light;

	//Origin
	private int x, y;

	//Direction
	public double dir;

	//Enabled/Disabled
	public bool enabled;
	public bool shrouded;

	//Constructor
	public Flashlight(int x, int y, double dir)
	{
		//Create (and disable) lights
		this.light = new Light[9*6];
		for(int a=0; a < light.Length; a++)
		{
			// Each slot comes from the Light pool and counts as active there from now on; radius
			// 16 matches the 16-pixel step between points of a ray.
			light[a] = Light.AddLight(0, 0, Light.TYPE_DINAMIC_NS);
			light[a].Radius = 16;
			light[a].enabled = false;
		}
		SetLights(255, false);
		enabled = false;

		// Enabled is still false here, so this call only stores the position and direction.
		Update(x, y, dir);
	}

	private void SetLights(int brightness, bool redOnly)
	{
		int temp=0;
		for(int a=0; a < light.Length; a++)
		{
			Light l = light[a];
			// Each channel gets brightness/8 by integer division, so 255 gives 31; with redOnly
			// set, green and blue are zero.
			temp = brightness / 8;
			l.r = temp;
			l.g = (redOnly) ? 0 : temp;
			l.b = (redOnly) ? 0 : temp;
		}
	}

	public void SetLights(int r, int g, int b)
	{
		for(int a=0; a < light.Length; a++)
		{
			Light l = light[a];
			l.r = r / 8;
			l.g = g / 8;
			l.b = b / 8;
		}
	}

	public void ShroudWithHandSwitch()
	{
		if(shrouded)
		{
			ShroudWithHand(false);
			return;
		}
		else
		{
			ShroudWithHand(true);
		}
	}

	public void ShroudWithHand(bool shroud)
	{
		if(shroud && !shrouded) //On (wasn't on)
		{
			shrouded = true;
			SetLights(100, true); //100/8 = 12
		}
		else if(!shroud && shrouded) //Off (wasn't off)
		{
			shrouded = false;
			for(int a=0; a < light.Length; a++)
			{
				SetLights(255, false);
			}
		}
	}

	public void Switch(bool so)
	{
		if(enabled)
		{
			if(Scene.snd != null)
			{
				// The sound is created paused so its volume can be set before it starts.
				IrrKlang.ISound s = Scene.snd.Play2D("sfx/flashlight_switch_2_win32.wav", false, true);
				s.Volume = 0.4f;
				s.Paused = false;
			}
			SwitchTo(false);
		}
		else
		{
			if(Scene.snd != null)
			{
				IrrKlang.ISound s = Scene.snd.Play2D("sfx/flashlight_switch_3_win32.wav", false, true);
				s.Volume = 0.4f;
				s.Paused = false;
			}
			SwitchTo(true);
		}
	}

	public void SwitchTo(bool on)
	{
		// Turning on only sets the flag, and the next Update call places and enables the lights;
		// turning off disables all 54 immediately.
		if(on)
		{
			if(!enabled)
			{
				enabled = true;
			}
		}
		else
		{
			if(enabled)
			{
				enabled = false;
				for(int a=0; a < light.Length; a++)
				{
					light[a].enabled = false;
				}
			}
		}
	}

	//Update flashlight
	public void Update(int x, int y, double dir)
	{
		//Update coordinates
		this.x = x;
		this.y = y;
		this.dir = dir;

		if(enabled)
		{
			// Nine rays from dir-π/5 to dir+π/5 in steps of π/20 (36° to either side, 9° apart);
			// ray k uses lights 6k to 6k+5, so the blocks tile the 54-light array.
			UpdateRay(dir - (Math.PI / 5), 0, 6);
			UpdateRay(dir - (Math.PI * 3 / 20), 6, 6);
			UpdateRay(dir - (Math.PI / 10), 12, 6);
			UpdateRay(dir - (Math.PI / 20), 18, 6);
			UpdateRay(dir, 24, 6);
			UpdateRay(dir + (Math.PI / 20), 30, 6);
			UpdateRay(dir + (Math.PI / 10), 36, 6);
			UpdateRay(dir + (Math.PI * 3 / 20), 42, 6);
			UpdateRay(dir + (Math.PI / 5), 48, 6);
		}
	}

	//Update one ray
	private void UpdateRay(double ray_dir, int index, int length)
	{
		//Compute direction
		double ray_dir_x = Math.Cos(ray_dir) * 16;
		double ray_dir_y = Math.Sin(ray_dir) * 16;

		//Sweep
		int x = this.x;
		int y = this.y;
		bool enabled = true; //light is enabled, we sweep the entire scene. When this is set to false, we just lazy-iterate to increase performance

		for(int a = 1; a <= length; a++)
		{
			//Enable light and set coordinates
			light[index].enabled = enabled;
			if(enabled)
			{
				Light l = light[index];

				//Compute sweep
				l.x = this.x + (int)(ray_dir_x * a);
				l.y = this.y + (int)(ray_dir_y * a);

				// While shrouded the ray ends before its fourth point, so only three points stay
				// lit.
				if(shrouded && a == 4)
				{
					l.enabled = false;
					enabled = false;
				}
				else if(Gfx.SweepFastAnyWall(x, y, ref l.x, ref l.y))
				{
					// When the sweep from the previous point returns true, this point stays lit at
					// the position the call wrote back unless shrouded, and every later point of
					// the ray is disabled.
					enabled = false;
					if(shrouded)
					{
						light[index].enabled = false;
					}
				}
				// The next segment is swept from this point, not from the origin.
				x = l.x;
				y = l.y;
			}
			index++;
		}
	}

	//Destroy
	public void Destroy()
	{
	}
}
