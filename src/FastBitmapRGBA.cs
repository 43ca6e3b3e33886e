/*
 * Uses the same lock-and-pointer scheme as the 24-bit wrapper, but locks the bitmap as 32-bit
 * ARGB, so each pixel is four bytes and alpha can be written. LockImage must come before every
 * pixel call and UnlockImage after the last one. Pixels are found at pBase + y * width + x * 4,
 * with no bounds checks. Only SetPixelRGBA writes the alpha byte, and the other writers leave it
 * as it was.
 */
using System.Drawing;
using System.Drawing.Imaging;

	public class FastBitmapRGBA {
	Bitmap workingBitmap;
	int width;
	BitmapData bitmapData;
	unsafe byte* pBase = null;

	/// <summary>
	/// The byte order blue, green, red, alpha matches the 32bpp ARGB memory layout, so sizeof gives
	/// 4.
	/// </summary>
	public struct PixelData {
		public byte blue;
		public byte green;
		public byte red;
		public byte alpha;
	}
	
	unsafe PixelData* pixelData = null;

	public unsafe FastBitmapRGBA(Bitmap inputBitmap) {
		workingBitmap = inputBitmap;
	}

	public unsafe void LockImage() {
		Rectangle bounds = new Rectangle(Point.Empty, workingBitmap.Size);

		// Figure out the number of bytes in a row.
		width = bounds.Width * sizeof(PixelData);
		// With four bytes per pixel the product is already a multiple of four, so this rounding
		// never changes width: 10 pixels give 40 bytes.
		if (width % 4 != 0) {
			width = 4 * (width / 4 + 1);
		}
		// Straight ARGB: colour channels are read and written as they are, apart from alpha.
		bitmapData = workingBitmap.LockBits(bounds, ImageLockMode.ReadWrite, PixelFormat.Format32bppArgb);
		pBase = (byte*)bitmapData.Scan0.ToPointer();
	}

	/// <summary>
	/// Writes colour only, and the existing alpha stays, so a fully transparent pixel remains
	/// transparent.
	/// </summary>
	public unsafe void SetPixelRGB(int x, int y, byte r, byte g, byte b) {
		PixelData* p_pixel = (PixelData*)(pBase + y * width + x * sizeof(PixelData));
		p_pixel->red = r;
		p_pixel->green = g;
		p_pixel->blue = b;
	}
	public unsafe void SetPixelRGBA(int x, int y, int r, int g, int b, int a) {
		PixelData* p_pixel = (PixelData*)(pBase + y * width + x * sizeof(PixelData));
		p_pixel->alpha = (byte)a;
		p_pixel->blue = (byte)b;
		p_pixel->green = (byte)g;
		p_pixel->red = (byte)r;
	}

	/*
	* return pixel value in RGB
	*/
	public unsafe void GetPixelRGB(int x, int y, ref int r, ref int g, ref int b) {
		pixelData = (PixelData*)(pBase + y * width + x * sizeof(PixelData));
		r = pixelData->red;
		g = pixelData->green;
		b = pixelData->blue;
	}

	public unsafe int GetBright(int x, int y) {
		pixelData = (PixelData*)(pBase + y * width + x * sizeof(PixelData));
		return (pixelData->red + pixelData->green + pixelData->blue) / 3;
	}

	/// <summary>
	/// Scales each colour channel by bright and truncates, so 200 at 0.25 becomes 50.
	/// </summary>
	public unsafe void SetPixelBright(int x, int y, double bright) {
		pixelData = (PixelData*)(pBase + y * width + x * sizeof(PixelData));
		pixelData->red = (byte)(pixelData->red * bright);
		pixelData->green = (byte)(pixelData->green * bright);
		pixelData->blue = (byte)(pixelData->blue * bright);
	}

	/// <summary>
	/// Both overloads cap the sum at 255, and the double one drops the fraction only at the final
	/// cast, so 100.7 plus 50 stores 150.
	/// </summary>
	public unsafe void AddPixelRGB(int x, int y, double r, double g, double b) {
		pixelData = (PixelData*)(pBase + y * width + x * sizeof(PixelData));

		r += pixelData->red;
		g += pixelData->green;
		b += pixelData->blue;
		if (r > 255) {
			r = 255;
		}
		if (g > 255) {
			g = 255;
		}
		if (b > 255) {
			b = 255;
		}
		pixelData->red = (byte)r;
		pixelData->green = (byte)g;
		pixelData->blue = (byte)b;
	}
	public unsafe void AddPixelRGB(int x, int y, int r, int g, int b) {
		pixelData = (PixelData*)(pBase + y * width + x * sizeof(PixelData));

		r += pixelData->red;
		g += pixelData->green;
		b += pixelData->blue;
		if (r > 255) {
			r = 255;
		}
		if (g > 255) {
			g = 255;
		}
		if (b > 255) {
			b = 255;
		}
		pixelData->red = (byte)r;
		pixelData->green = (byte)g;
		pixelData->blue = (byte)b;
	}

	/// <summary>
	/// Results are floored at 0, so blue 30 minus 40 stores 0.
	/// </summary>
	public unsafe void SubPixelRGB(int x, int y, int r, int g, int b) {
		pixelData = (PixelData*)(pBase + y * width + x * sizeof(PixelData));

		r = pixelData->red - r;
		g = pixelData->green - g;
		b = pixelData->blue - b;
		if (r < 0) {
			r = 0;
		}
		if (g < 0) {
			g = 0;
		}
		if (b < 0) {
			b = 0;
		}
		pixelData->red = (byte)r;
		pixelData->green = (byte)g;
		pixelData->blue = (byte)b;
	}

	/// <summary>
	/// Products above 255 are capped, so 200 * 2 stores 255.
	/// </summary>
	public unsafe void MultPixelRGB(int x, int y, double r, double g, double b) {
		pixelData = (PixelData*)(pBase + y * width + x * sizeof(PixelData));

		r = r * pixelData->red;
		g = g * pixelData->green;
		b = b * pixelData->blue;

		if (r > 255)
			r = 255;
		if (g > 255)
			g = 255;
		if (b > 255)
			b = 255;

		pixelData->red = (byte)r;
		pixelData->green = (byte)g;
		pixelData->blue = (byte)b;
	}

	/// <summary>
	/// Ends the lock and sets pBase to null, so pixel calls need LockImage again.
	/// </summary>
	public unsafe void UnlockImage() {
		workingBitmap.UnlockBits(bitmapData);
		bitmapData = null;
		pBase = null;
	}
}
