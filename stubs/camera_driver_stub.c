/*
 * Stand-in for the camera driver's native library; no device or renderer is rebuilt here.
 * Each open makes a new simulated camera with its own state: a colour mode, which is only stored,
 * and image memory that the stand-in allocates zeroed, with each line padded to 4 bytes.
 * stub.targets builds it with gcc next to the test and example binaries.
 */
#include <stdint.h>
#include <stdlib.h>

#define SUCCESS 0
#define NO_SUCCESS -1
#define NO_IMAGE_MEM 1

#define MAX_CAMERAS 1024
#define MAX_MEMORIES 64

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
