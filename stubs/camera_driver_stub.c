/*
 * Stand-in for the camera driver's native library; no device or renderer is rebuilt here.
 * Each open makes a new simulated camera with its own state: a colour mode, which is only stored,
 * image memory that the stand-in allocates zeroed, with each line padded to 4 bytes, and the
 * overlay of a simulated display, whose surface is a GDI+ bitmap made through libgdiplus.
 * stub.targets builds it with gcc next to the test and example binaries.
 */
#include <iconv.h>
#include <malloc.h>
#include <pthread.h>
#include <stdint.h>
#include <stdlib.h>
#include <string.h>
#include <sys/mman.h>

#define SUCCESS 0
#define NO_SUCCESS -1
#define NO_IMAGE_MEM 1

#define MAX_CAMERAS 1024
#define MAX_MEMORIES 64

#define MAX_OVERLAY_WIDTH 1920
#define MAX_OVERLAY_HEIGHT 1080
#define PIXEL_FORMAT_32BPP_ARGB 0x26200A
/* GetDC keeps only the low 32 bits of a DC, so each camera's DC is placed below 2 GiB. */
#define DC_BASE 0x10000000UL
#define DC_SPACING 0x100000UL
#define DC_LIMIT 0x80000000UL

/* Numbered as DirectRendererOverlay's Command enum sends them; only the handled ones are named. */
enum command
{
    DR_GET_OVERLAY_DC = 1,
    DR_GET_MAX_OVERLAY_SIZE,
    DR_GET_OVERLAY_KEY_COLOR,
    DR_RELEASE_OVERLAY_DC,
    DR_SHOW_OVERLAY,
    DR_HIDE_OVERLAY,
    DR_SET_OVERLAY_SIZE,
    DR_SET_OVERLAY_POSITION,
    DR_SET_OVERLAY_KEY_COLOR,
    DR_CLEAR_OVERLAY = 13,
    DR_ENABLE_SEMI_TRANSPARENT_OVERLAY,
    DR_DISABLE_SEMI_TRANSPARENT_OVERLAY,
    DR_LOAD_OVERLAY_FROM_FILE = 21,
    DR_GET_OVERLAY_SIZE = 26
};

/* The few calls of libgdiplus used here; it ships no header. */
struct GdiplusStartupInput
{
    uint32_t GdiplusVersion;
    void *DebugEventCallback;
    int32_t SuppressBackgroundThread;
    int32_t SuppressExternalCodecs;
};
int GdiplusStartup(uintptr_t *token, const struct GdiplusStartupInput *input, void *output);
int GdipCreateBitmapFromScan0(int32_t width, int32_t height, int32_t stride, int32_t format, uint8_t *scan0, void **bitmap);
int GdipLoadImageFromFile(const uint16_t *filename, void **image);
int GdipDisposeImage(void *image);
int GdipGetImageGraphicsContext(void *image, void **graphics);
int GdipDeleteGraphics(void *graphics);
int GdipGraphicsClear(void *graphics, uint32_t color);
int GdipDrawImageI(void *graphics, void *image, int32_t x, int32_t y);

struct memory
{
    char *data;
    int32_t width, height, bits, pitch;
};

struct camera
{
    int32_t colorMode;
    int32_t memoryCount;
    struct memory memories[MAX_MEMORIES];
    uint32_t overlaySize[2], overlayPosition[2];
    int32_t keyColor[3];
    int visible, semiTransparent;
    void *surface, *graphics, *dc;
};

static struct camera *cameras[MAX_CAMERAS];
static int32_t cameraCount;

static struct camera *find_camera(int32_t hCam)
{
    return (hCam > 0 && hCam <= MAX_CAMERAS) ? cameras[hCam - 1] : NULL;
}

/* NO_SUCCESS for an unknown camera, NO_IMAGE_MEM for a memory id it never allocated. */
static int find_memory(int32_t hCam, int32_t memId, struct memory **ppMem)
{
    struct camera *cam = find_camera(hCam);

    if (cam == NULL)
    {
        return NO_SUCCESS;
    }
    if (memId <= 0 || memId > cam->memoryCount)
    {
        return NO_IMAGE_MEM;
    }
    *ppMem = &cam->memories[memId - 1];
    return SUCCESS;
}

int is_InitCamera(int32_t *phCam)
{
    struct camera *cam = calloc(1, sizeof(struct camera));
    int32_t hCam = __atomic_add_fetch(&cameraCount, 1, __ATOMIC_SEQ_CST);

    if (cam == NULL || hCam > MAX_CAMERAS)
    {
        free(cam);
        return NO_SUCCESS;
    }
    cam->overlaySize[0] = MAX_OVERLAY_WIDTH;
    cam->overlaySize[1] = MAX_OVERLAY_HEIGHT;
    cameras[hCam - 1] = cam;
    *phCam = hCam;
    return SUCCESS;
}

int is_SetColorMode(int32_t hCam, int32_t mode)
{
    struct camera *cam = find_camera(hCam);

    if (cam == NULL)
    {
        return NO_SUCCESS;
    }
    cam->colorMode = mode;
    return SUCCESS;
}

int is_GetColorMode(int32_t hCam, int32_t *pMode)
{
    struct camera *cam = find_camera(hCam);

    if (cam == NULL)
    {
        return NO_SUCCESS;
    }
    *pMode = cam->colorMode;
    return SUCCESS;
}

int is_AllocateMemory(int32_t hCam, int32_t width, int32_t height, int32_t bits, int32_t *pMemId)
{
    struct camera *cam = find_camera(hCam);
    struct memory *mem;

    if (cam == NULL || width <= 0 || height <= 0 || bits <= 0 || bits % 8 != 0 || cam->memoryCount == MAX_MEMORIES)
    {
        return NO_SUCCESS;
    }
    mem = &cam->memories[cam->memoryCount];
    mem->pitch = (width * (bits / 8) + 3) & ~3;
    mem->data = calloc(height, mem->pitch);
    if (mem->data == NULL)
    {
        return NO_SUCCESS;
    }
    mem->width = width;
    mem->height = height;
    mem->bits = bits;
    *pMemId = ++cam->memoryCount;
    return SUCCESS;
}

int is_GetMemoryPointer(int32_t hCam, int32_t memId, void **ppMem)
{
    struct memory *mem;
    int status = find_memory(hCam, memId, &mem);

    if (status == SUCCESS)
    {
        *ppMem = mem->data;
    }
    return status;
}

/* pData takes width, height, bits per pixel and pitch. */
int is_InquireMemory(int32_t hCam, int32_t memId, int32_t *pData)
{
    struct memory *mem;
    int status = find_memory(hCam, memId, &mem);

    if (status == SUCCESS)
    {
        pData[0] = mem->width;
        pData[1] = mem->height;
        pData[2] = mem->bits;
        pData[3] = mem->pitch;
    }
    return status;
}

static pthread_once_t gdiplusOnce = PTHREAD_ONCE_INIT;

static void start_gdiplus(void)
{
    struct GdiplusStartupInput input = { 1, NULL, 0, 0 };
    uintptr_t token;

    GdiplusStartup(&token, &input, NULL);
}

/* The overlay surface, made at its first use after each change of size. */
static void *surface(struct camera *cam)
{
    pthread_once(&gdiplusOnce, start_gdiplus);
    if (cam->surface == NULL)
    {
        GdipCreateBitmapFromScan0(cam->overlaySize[0], cam->overlaySize[1], 0, PIXEL_FORMAT_32BPP_ARGB, NULL, &cam->surface);
    }
    return cam->surface;
}

static void release_dc(struct camera *cam)
{
    if (cam->graphics != NULL)
    {
        GdipDeleteGraphics(cam->graphics);
        cam->graphics = NULL;
    }
}

/*
 * The DC is a copy of a graphics object of the surface, placed below 2 GiB: libgdiplus's
 * GdipCreateFromHDC reads from it only its type and its image.
 */
static int get_dc(int32_t hCam, struct camera *cam, void **ppDC)
{
    size_t size;

    if (cam->graphics == NULL && (surface(cam) == NULL || GdipGetImageGraphicsContext(cam->surface, &cam->graphics) != 0))
    {
        return NO_SUCCESS;
    }
    size = malloc_usable_size(cam->graphics);
    if (cam->dc == NULL)
    {
        void *page = mmap((void *)(DC_BASE + (uintptr_t)hCam * DC_SPACING), size, PROT_READ | PROT_WRITE, MAP_PRIVATE | MAP_ANONYMOUS, -1, 0);

        if (page == MAP_FAILED)
        {
            return NO_SUCCESS;
        }
        if ((uintptr_t)page + size > DC_LIMIT)
        {
            munmap(page, size);
            return NO_SUCCESS;
        }
        cam->dc = page;
    }
    memcpy(cam->dc, cam->graphics, size);
    *ppDC = cam->dc;
    return SUCCESS;
}

/* Draws the named image file onto the surface, or without a name fills it with the key colour. */
static int draw(struct camera *cam, const char *fileName)
{
    void *graphics, *image = NULL;
    uint16_t wideName[4096];
    char *in = (char *)fileName, *out = (char *)wideName;
    size_t inLeft, outLeft = sizeof(wideName) - sizeof(uint16_t);
    iconv_t utf8ToWide;
    int status;

    if (surface(cam) == NULL)
    {
        return NO_SUCCESS;
    }
    if (fileName != NULL)
    {
        /* The name comes as UTF-8; libgdiplus takes it as UTF-16. */
        inLeft = strlen(fileName);
        utf8ToWide = iconv_open("UTF-16LE", "UTF-8");
        status = (iconv(utf8ToWide, &in, &inLeft, &out, &outLeft) == (size_t)-1);
        iconv_close(utf8ToWide);
        *(uint16_t *)out = 0;
        if (status != 0 || GdipLoadImageFromFile(wideName, &image) != 0)
        {
            return NO_SUCCESS;
        }
    }
    if (GdipGetImageGraphicsContext(cam->surface, &graphics) != 0)
    {
        GdipDisposeImage(image);
        return NO_SUCCESS;
    }
    if (image != NULL)
    {
        status = GdipDrawImageI(graphics, image, 0, 0);
        GdipDisposeImage(image);
    }
    else
    {
        status = GdipGraphicsClear(graphics, 0xFF000000u | (uint32_t)cam->keyColor[0] << 16 | (uint32_t)cam->keyColor[1] << 8 | (uint32_t)cam->keyColor[2]);
    }
    GdipDeleteGraphics(graphics);
    return (status == 0) ? SUCCESS : NO_SUCCESS;
}

/* The size of the parameter block that a handled command carries; -1 for any other command. */
static int64_t param_size(uint32_t command)
{
    switch (command)
    {
    case DR_GET_OVERLAY_DC:
        return sizeof(void *);
    case DR_GET_MAX_OVERLAY_SIZE:
    case DR_GET_OVERLAY_SIZE:
    case DR_SET_OVERLAY_SIZE:
    case DR_SET_OVERLAY_POSITION:
        return 2 * sizeof(uint32_t);
    case DR_GET_OVERLAY_KEY_COLOR:
    case DR_SET_OVERLAY_KEY_COLOR:
        return 3 * sizeof(int32_t);
    case DR_RELEASE_OVERLAY_DC:
    case DR_SHOW_OVERLAY:
    case DR_HIDE_OVERLAY:
    case DR_CLEAR_OVERLAY:
    case DR_ENABLE_SEMI_TRANSPARENT_OVERLAY:
    case DR_DISABLE_SEMI_TRANSPARENT_OVERLAY:
    case DR_LOAD_OVERLAY_FROM_FILE:
        return 0;
    default:
        return -1;
    }
}

int is_DirectRenderer(int32_t hCam, uint32_t command, void *pParam, uint32_t sizeOfParam)
{
    struct camera *cam = find_camera(hCam);
    uint32_t *pu32 = pParam;

    if (cam == NULL || param_size(command) != sizeOfParam)
    {
        return NO_SUCCESS;
    }
    switch (command)
    {
    case DR_GET_OVERLAY_DC:
        return get_dc(hCam, cam, pParam);
    case DR_RELEASE_OVERLAY_DC:
        release_dc(cam);
        return SUCCESS;
    case DR_GET_MAX_OVERLAY_SIZE:
        pu32[0] = MAX_OVERLAY_WIDTH;
        pu32[1] = MAX_OVERLAY_HEIGHT;
        return SUCCESS;
    case DR_GET_OVERLAY_SIZE:
        memcpy(pParam, cam->overlaySize, sizeOfParam);
        return SUCCESS;
    case DR_SET_OVERLAY_SIZE:
        if (pu32[0] > MAX_OVERLAY_WIDTH || pu32[1] > MAX_OVERLAY_HEIGHT)
        {
            return NO_SUCCESS;
        }
        release_dc(cam);
        GdipDisposeImage(cam->surface);
        cam->surface = NULL;
        memcpy(cam->overlaySize, pParam, sizeOfParam);
        return SUCCESS;
    case DR_SET_OVERLAY_POSITION:
        memcpy(cam->overlayPosition, pParam, sizeOfParam);
        return SUCCESS;
    case DR_GET_OVERLAY_KEY_COLOR:
        memcpy(pParam, cam->keyColor, sizeOfParam);
        return SUCCESS;
    case DR_SET_OVERLAY_KEY_COLOR:
        memcpy(cam->keyColor, pParam, sizeOfParam);
        return SUCCESS;
    case DR_SHOW_OVERLAY:
    case DR_HIDE_OVERLAY:
        cam->visible = (command == DR_SHOW_OVERLAY);
        return SUCCESS;
    case DR_ENABLE_SEMI_TRANSPARENT_OVERLAY:
    case DR_DISABLE_SEMI_TRANSPARENT_OVERLAY:
        cam->semiTransparent = (command == DR_ENABLE_SEMI_TRANSPARENT_OVERLAY);
        return SUCCESS;
    case DR_CLEAR_OVERLAY:
        return draw(cam, NULL);
    default: /* DR_LOAD_OVERLAY_FROM_FILE, the only command left */
        return draw(cam, pParam);
    }
}
