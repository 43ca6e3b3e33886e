/*
 * Gives pointer access to the pixels of a 24-bit GDI+ bitmap, to read and write colours and to
 * test bit flags kept in a pixel's first byte. LockImage must run before any pixel call, and
 * UnlockImage must run after the last one. Locking sets the base pointer pBase and the row length
 * in bytes, and every accessor finds its pixel at pBase + y * width + x * 3. No coordinate is
 * checked against the bitmap size.
 */
using System.Drawing;
using System.Drawing.Imaging;

public class FastBitmap {
	Bitmap workingBitmap;
	/// <summary>
	/// Row length in bytes, not in pixels, set by LockImage.
	/// </summary>
	int width;
	BitmapData bitmapData;
	unsafe byte* pBase = null;

	/// <summary>
	/// The fields run blue, green, red, which is the byte order of 24bpp pixels in memory, so a
	/// pointer cast reads each channel by name.
	/// </summary>
	public struct PixelData {
		public byte blue;
		public byte green;
		public byte red;
	}
	
	/// <summary>
	/// Scratch pointer shared by the readers and modifiers below, and each call overwrites it.
	/// </summary>
	unsafe PixelData* pixelData = null;

	public unsafe FastBitmap(Bitmap inputBitmap) {
		workingBitmap = inputBitmap;
	}

	public unsafe void LockImage() {
		Rectangle bounds = new Rectangle(Point.Empty, workingBitmap.Size);

		// Figure out the number of bytes in a row.
		width = bounds.Width * sizeof(PixelData);
		// Rows are padded to a multiple of four bytes: a 10-pixel row is 30 bytes and rounds up to
		// 4 * (7 + 1) = 32.
		if (width % 4 != 0) {
			width = 4 * (width / 4 + 1);
		}
		bitmapData = workingBitmap.LockBits(bounds, ImageLockMode.ReadWrite, PixelFormat.Format24bppRgb);
		pBase = (byte*)bitmapData.Scan0.ToPointer();
	}

	public unsafe void SetPixelRGB(int x, int y, int r, int g, int b) {
		PixelData* p_pixel = (PixelData*)(pBase + y * width + x * sizeof(PixelData));
		p_pixel->red = (byte)r;
		p_pixel->green = (byte)g;
		p_pixel->blue = (byte)b;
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

	/// <summary>
	/// The integer average truncates, so channels 10, 20 and 31 give 61 / 3 = 20.
	/// </summary>
	public unsafe int GetBright(int x, int y) {
		pixelData = (PixelData*)(pBase + y * width + x * sizeof(PixelData));
		return (pixelData->red + pixelData->green + pixelData->blue) / 3;
	}

	/// <summary>
	/// Scales each channel and truncates: 200 at 0.5 stores 100.
	/// </summary>
	public unsafe void SetPixelBright(int x, int y, double bright) {
		pixelData = (PixelData*)(pBase + y * width + x * sizeof(PixelData));
		pixelData->red = (byte)(pixelData->red * bright);
		pixelData->green = (byte)(pixelData->green * bright);
		pixelData->blue = (byte)(pixelData->blue * bright);
	}

	/// <summary>
	/// Each sum is capped at 255 before the byte cast, so red 200 plus 100 stores 255.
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
	/// Differences are floored at 0, so green 50 minus 80 stores 0.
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
	/// Each channel is multiplied by its own factor and capped at 255, so 100 * 1.5 stores 150 and
	/// 200 * 2 stores 255.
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
	/// The flag tests read only the blue byte of the pixel: bit 1 for isMaskBlocking, 2 for hard, 4
	/// for medium and 8 for soft. DestroyWall zeroes that byte, which clears all four flags at
	/// once.
	/// </summary>
	public unsafe bool isMaskBlocking(int x, int y)
	{
		byte b = (pBase + y*width)[x*3];
		return (b & 1) == 1;
	}	
	public unsafe bool isBlockSoft(int x, int y)
	{
		byte b = (pBase + y*width)[x*3];
		return (b & 8) == 8;
	}	
	public unsafe bool isBlockMedium(int x, int y)
	{
		byte b = (pBase + y*width)[x*3];
		return (b & 4) == 4;
	}
	public unsafe bool isBlockHard(int x, int y)
	{
		byte b = (pBase + y*width)[x*3];
		return (b & 2) == 2;
	}
	public unsafe void DestroyWall(int x, int y)
	{
		(pBase + y*width)[x*3] = 0;
	}

	/// <summary>
	/// Releases the lock taken by LockImage and sets pBase to null, so pixel calls need a new
	/// LockImage first.
	/// </summary>
	public unsafe void UnlockImage() {
		workingBitmap.UnlockBits(bitmapData);
		bitmapData = null;
		pBase = null;
	}
}
