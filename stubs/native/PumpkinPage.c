// Stand-in for the native PumpkinPage library: builds a wrapped grid mesh (UVs, seams) from the image and mask it is given.
#include <math.h>
#include <stdlib.h>
#include <string.h>

typedef void (*ModelCreatedCallback)(void);

static float *vertices, *uvs;
static int *triangles, *seams;
static int vertexCount, uvCount, triangleCount, seamCount;
static int finished;

void DeleteModel(void)
{
	free(vertices);
	free(uvs);
	free(triangles);
	free(seams);
	vertices = uvs = NULL;
	triangles = seams = NULL;
	vertexCount = uvCount = triangleCount = seamCount = 0;
}

static const unsigned char *Pixel(const unsigned char *rgba, int w, int h, float u, float v)
{
	int x = (int)(u * (w - 1) + 0.5f), y = (int)(v * (h - 1) + 0.5f);
	return rgba + 4 * ((size_t)y * w + x);
}

// A body of revolution around the y axis: one grid column per step round, the last column meeting
// the first at the seam. Where the mask is set, darker image pixels push the surface inwards.
static void BuildModel(const unsigned char *image, int iw, int ih, const unsigned char *mask, int mw, int mh,
	int totalW, int totalH, int resX, int resY)
{
	DeleteModel();
	if (resX < 1) resX = 1;
	if (resY < 1) resY = 1;
	int cols = resX + 1, rows = resY + 1, n = cols * rows;
	float radius = totalW / (2.0f * (float)M_PI);
	vertices = malloc(sizeof(float) * 3 * n);
	uvs = malloc(sizeof(float) * 2 * n);
	triangles = malloc(sizeof(int) * 6 * resX * resY);
	seams = malloc(sizeof(int) * 2 * rows);
	for (int j = 0; j < rows; j++)
	{
		float v = (float)j / resY;
		for (int i = 0; i < cols; i++)
		{
			float u = (float)i / resX, a = 2.0f * (float)M_PI * u;
			float r = radius * (0.35f + 0.65f * sinf((float)M_PI * v));
			if (image && mask && iw > 0 && ih > 0 && mw > 0 && mh > 0)
			{
				const unsigned char *m = Pixel(mask, mw, mh, u, v), *p = Pixel(image, iw, ih, u, v);
				float maskOn = (m[0] + m[1] + m[2]) / 765.0f * (m[3] / 255.0f);
				float dark = 1.0f - (0.299f * p[0] + 0.587f * p[1] + 0.114f * p[2]) / 255.0f;
				r *= 1.0f - 0.15f * maskOn * dark;
			}
			int k = j * cols + i;
			vertices[3 * k] = r * cosf(a);
			vertices[3 * k + 1] = totalH * (v - 0.5f);
			vertices[3 * k + 2] = r * sinf(a);
			uvs[2 * k] = u;
			uvs[2 * k + 1] = v;
		}
		seams[2 * j] = j * cols;
		seams[2 * j + 1] = j * cols + resX;
	}
	int t = 0;
	for (int j = 0; j < resY; j++)
	{
		for (int i = 0; i < resX; i++)
		{
			int a = j * cols + i, b = a + cols, c = a + 1, d = b + 1;
			int tri[6] = { a, b, c, b, d, c };
			memcpy(triangles + t, tri, sizeof tri);
			t += 6;
		}
	}
	vertexCount = 3 * n;
	uvCount = 2 * n;
	triangleCount = t;
	seamCount = 2 * rows;
}

static void Finish(ModelCreatedCallback callback)
{
	finished = 1;
	if (callback)
		callback();
}

void CreateModels_NoAlign(const unsigned char *image, int imageWidth, int imageHeight, const unsigned char *mask, int maskWidth, int maskHeight,
	int imageMeshWidth, int imageMeshHeight, int totalMeshWidth, int totalMeshHeight, int meshResolutionX, int meshResolutionY,
	ModelCreatedCallback callback, int debug)
{
	BuildModel(image, imageWidth, imageHeight, mask, maskWidth, maskHeight, totalMeshWidth, totalMeshHeight, meshResolutionX, meshResolutionY);
	Finish(callback);
}

// No alignment is computed: the alignment image and scale are accepted and the model is built as without them.
void CreateModels_Align(const unsigned char *image, int imageWidth, int imageHeight, const unsigned char *alignImage, int alignImageWidth, int alignImageHeight,
	const unsigned char *mask, int maskWidth, int maskHeight, int imageMeshWidth, int imageMeshHeight, int totalMeshWidth, int totalMeshHeight,
	int meshResolutionX, int meshResolutionY, float alignmentScale, ModelCreatedCallback callback, int debug)
{
	BuildModel(image, imageWidth, imageHeight, mask, maskWidth, maskHeight, totalMeshWidth, totalMeshHeight, meshResolutionX, meshResolutionY);
	Finish(callback);
}

int isFinishedProcessing(void) { return finished; }
void resetFinishedProcessing(void) { finished = 0; }
int getVertexCount(void) { return vertexCount; }
int getTriangleCount(void) { return triangleCount; }
int getUVCount(void) { return uvCount; }
int getSeamCount(void) { return seamCount; }
void GetVertices(float *out) { memcpy(out, vertices, sizeof(float) * vertexCount); }
void GetUV(float *out) { memcpy(out, uvs, sizeof(float) * uvCount); }
void GetTriangles(int *out) { memcpy(out, triangles, sizeof(int) * triangleCount); }
void GetSeams(int *out) { memcpy(out, seams, sizeof(int) * seamCount); }

