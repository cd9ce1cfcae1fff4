// Stand-in for the native NeuralStyleTransfer library: paints the input as a posterized, smoothed image, one result per octave.
#include <stdlib.h>
#include <string.h>

typedef void (*PrintCallback)(const char *s);
typedef void (*StyleTransferCallback)(int index, int width, int height);

typedef struct { unsigned char *pixels; int width, height; } Painting;

static Painting *paintings;
static int paintingCount, running, cancelled;

void SetPrintCallback(PrintCallback callback)
{
	if (callback)
		callback("stand-in painter ready");
}

static unsigned char *Resize(const unsigned char *src, int sw, int sh, int dw, int dh)
{
	unsigned char *dst = malloc((size_t)dw * dh * 4);
	for (int y = 0; y < dh; y++)
	{
		int y0 = y * sh / dh, y1 = (y + 1) * sh / dh;
		if (y1 <= y0) y1 = y0 + 1;
		for (int x = 0; x < dw; x++)
		{
			int x0 = x * sw / dw, x1 = (x + 1) * sw / dw;
			if (x1 <= x0) x1 = x0 + 1;
			unsigned sum[4] = { 0 }, count = 0;
			for (int yy = y0; yy < y1; yy++)
				for (int xx = x0; xx < x1; xx++, count++)
					for (int c = 0; c < 4; c++)
						sum[c] += src[4 * ((size_t)yy * sw + xx) + c];
			for (int c = 0; c < 4; c++)
				dst[4 * ((size_t)y * dw + x) + c] = (unsigned char)(sum[c] / count);
		}
	}
	return dst;
}

// A 3x3 smoothing pass, then each colour channel is cut to the given number of levels.
static void Paint(unsigned char *px, int w, int h, int levels)
{
	unsigned char *copy = malloc((size_t)w * h * 4);
	memcpy(copy, px, (size_t)w * h * 4);
	for (int y = 0; y < h; y++)
		for (int x = 0; x < w; x++)
			for (int c = 0; c < 3; c++)
			{
				unsigned sum = 0, count = 0;
				for (int dy = -1; dy <= 1; dy++)
					for (int dx = -1; dx <= 1; dx++)
					{
						int xx = x + dx, yy = y + dy;
						if (xx < 0 || yy < 0 || xx >= w || yy >= h) continue;
						sum += copy[4 * ((size_t)yy * w + xx) + c];
						count++;
					}
				int step = 255 / (levels - 1), value = (int)(sum / count);
				px[4 * ((size_t)y * w + x) + c] = (unsigned char)((value + step / 2) / step * step);
			}
	free(copy);
}

static int Store(unsigned char *pixels, int width, int height)
{
	int index = 0;
	while (index < paintingCount && paintings[index].pixels)
		index++;
	if (index == paintingCount)
		paintings = realloc(paintings, sizeof(Painting) * ++paintingCount);
	paintings[index] = (Painting){ pixels, width, height };
	return index;
}

// Runs to the end before returning: the caller keeps neither the pixels nor the callback alive afterwards.
void StyleTransfer_MT(const unsigned char *image, int imageWidth, int imageHeight, int processingMaxDimension, int numberOfOctaves,
	const char *modelPath, StyleTransferCallback callback)
{
	if (running || !image || imageWidth <= 0 || imageHeight <= 0)
		return;
	running = 1;
	cancelled = 0;
	int w = imageWidth, h = imageHeight, longest = w > h ? w : h;
	if (processingMaxDimension > 0 && longest > processingMaxDimension)
	{
		w = (int)((long)w * processingMaxDimension / longest);
		h = (int)((long)h * processingMaxDimension / longest);
		if (w < 1) w = 1;
		if (h < 1) h = 1;
	}
	if (numberOfOctaves < 1)
		numberOfOctaves = 1;
	for (int octave = 0; octave < numberOfOctaves && !cancelled; octave++)
	{
		int shift = numberOfOctaves - 1 - octave, ow = w >> shift, oh = h >> shift;
		if (ow < 1) ow = 1;
		if (oh < 1) oh = 1;
		unsigned char *px = Resize(image, imageWidth, imageHeight, ow, oh);
		Paint(px, ow, oh, 3 + 2 * octave);
		int index = Store(px, ow, oh);
		if (callback)
			callback(index, ow, oh);
	}
	running = 0;
}

void GetProcessedImage(int imageIndex, unsigned char *image)
{
	if (imageIndex >= 0 && imageIndex < paintingCount && paintings[imageIndex].pixels)
		memcpy(image, paintings[imageIndex].pixels, (size_t)paintings[imageIndex].width * paintings[imageIndex].height * 4);
}

void FreeProcessedImage(int imageIndex)
{
	if (imageIndex >= 0 && imageIndex < paintingCount)
	{
		free(paintings[imageIndex].pixels);
		paintings[imageIndex].pixels = NULL;
	}
}

int isRunning(void) { return running; }
void cancelPainting(void) { cancelled = 1; }
