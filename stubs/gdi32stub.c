/*
 * Stand-in for the Windows display calls of DisplayableImageControl, which exist only on
 * Windows: StretchDIBits and SetStretchBltMode (gdi32.dll) and DrawDibOpen and DrawDibDraw
 * (Msvfw32.dll). ZaltaNix.dll.config maps both DLL names to this library for
 * ZaltaNix.dll under Mono.
 *
 * Under Mono the HDC that Graphics.GetHdc() hands out is the libgdiplus Graphics itself, held
 * busy. Each call frees it (GdipReleaseDC), stretches the asked-for rectangle of the 24-bit DIB
 * into a 32-bit ARGB bitmap of the destination's size (libgdiplus blurs a stretched picture
 * whatever its interpolation mode, but draws one at its own size exactly), draws that, and makes
 * the Graphics busy again (GdipGetDC) for the caller's ReleaseHdc. libgdiplus is already loaded
 * by System.Drawing; its functions are looked up at run time.
 */
#include <dlfcn.h>
#include <stdint.h>
#include <stdlib.h>

typedef int GpStatus;
typedef void GpGraphics;
typedef void GpImage;

#define PIXELFORMAT_32BPP_ARGB 0x26200A
#define UNIT_PIXEL 2
#define STRETCH_ANDSCANS 1
#define STRETCH_HALFTONE 4

/* The Windows BITMAPINFOHEADER. */
typedef struct
{
    uint32_t biSize;
    int32_t biWidth;
    int32_t biHeight;
    uint16_t biPlanes;
    uint16_t biBitCount;
    uint32_t biCompression;
    uint32_t biSizeImage;
    int32_t biXPelsPerMeter;
    int32_t biYPelsPerMeter;
    uint32_t biClrUsed;
    uint32_t biClrImportant;
} BITMAPINFOHEADER;

static GpStatus (*pGdipReleaseDC)(GpGraphics *, void *);
static GpStatus (*pGdipGetDC)(GpGraphics *, void **);
static GpStatus (*pGdipCreateBitmapFromScan0)(int, int, int, int, uint8_t *, GpImage **);
static GpStatus (*pGdipDisposeImage)(GpImage *);
static GpStatus (*pGdipDrawImageRectRectI)(GpGraphics *, GpImage *, int, int, int, int, int, int, int, int,
                                           int, void *, void *, void *);

static int stretchMode = STRETCH_ANDSCANS;

static int load_gdiplus(void)
{
    static int loaded = 0;
    void *lib;

    if (loaded)
        return loaded > 0;
    lib = dlopen("libgdiplus.so.0", RTLD_LAZY);
    if (lib == NULL)
        lib = dlopen("libgdiplus.so", RTLD_LAZY);
    loaded = -1;
    if (lib == NULL)
        return 0;

    pGdipReleaseDC = dlsym(lib, "GdipReleaseDC");
    pGdipGetDC = dlsym(lib, "GdipGetDC");
    pGdipCreateBitmapFromScan0 = dlsym(lib, "GdipCreateBitmapFromScan0");
    pGdipDisposeImage = dlsym(lib, "GdipDisposeImage");
    pGdipDrawImageRectRectI = dlsym(lib, "GdipDrawImageRectRectI");
    if (pGdipReleaseDC && pGdipGetDC && pGdipCreateBitmapFromScan0 && pGdipDisposeImage && pGdipDrawImageRectRectI)
        loaded = 1;
    return loaded > 0;
}

/*
 * Draws the rectangle (srcX, srcTop, srcWidth, srcHeight) of the DIB, srcTop counted from the
 * top row of the picture, into (x, y, width, height) of the Graphics hdc. The source rectangle
 * is clipped to the DIB, and the destination shrunk in the same proportion. With average set,
 * each destination pixel is the average of the source pixels it covers; otherwise it is the
 * source pixel under its centre. Returns the number of source rows drawn, 0 when nothing was.
 */
static int draw_dib(void *hdc, int x, int y, int width, int height, const BITMAPINFOHEADER *header,
                    const uint8_t *bits, int srcX, int srcTop, int srcWidth, int srcHeight, int average)
{
    int dibWidth, dibHeight, bottomUp, bytesPerPixel, dibStride, row, col;
    uint32_t *argb;
    GpImage *image = NULL;
    void *newHdc = NULL;

    if (hdc == NULL || header == NULL || bits == NULL || !load_gdiplus())
        return 0;
    if (header->biCompression != 0 || (header->biBitCount != 24 && header->biBitCount != 32))
        return 0;

    dibWidth = header->biWidth;
    bottomUp = header->biHeight > 0;
    dibHeight = bottomUp ? header->biHeight : -header->biHeight;
    bytesPerPixel = header->biBitCount / 8;
    dibStride = ((dibWidth * header->biBitCount + 31) / 32) * 4;

    if (srcWidth <= 0 || srcHeight <= 0)
        return 0;
    if (srcX < 0)
    {
        x -= srcX * width / srcWidth;
        width += srcX * width / srcWidth;
        srcWidth += srcX;
        srcX = 0;
    }
    if (srcTop < 0)
    {
        y -= srcTop * height / srcHeight;
        height += srcTop * height / srcHeight;
        srcHeight += srcTop;
        srcTop = 0;
    }
    if (srcX + srcWidth > dibWidth)
    {
        width = width * (dibWidth - srcX) / srcWidth;
        srcWidth = dibWidth - srcX;
    }
    if (srcTop + srcHeight > dibHeight)
    {
        height = height * (dibHeight - srcTop) / srcHeight;
        srcHeight = dibHeight - srcTop;
    }
    if (srcWidth <= 0 || srcHeight <= 0 || width <= 0 || height <= 0)
        return 0;

    argb = malloc((size_t)width * height * 4);
    if (argb == NULL)
        return 0;
    for (row = 0; row < height; row++)
    {
        int y0 = srcTop + (int)((int64_t)row * srcHeight / height);
        int y1 = srcTop + (int)((int64_t)(row + 1) * srcHeight / height);
        uint32_t *dst = argb + (size_t)row * width;
        if (!average || y1 <= y0)
            y0 = srcTop + (int)(((int64_t)2 * row + 1) * srcHeight / (2 * height)), y1 = y0 + 1;

        for (col = 0; col < width; col++)
        {
            int x0 = srcX + (int)((int64_t)col * srcWidth / width);
            int x1 = srcX + (int)((int64_t)(col + 1) * srcWidth / width);
            uint32_t sum[3] = { 0, 0, 0 }, count = 0;
            int sy, sx;
            if (!average || x1 <= x0)
                x0 = srcX + (int)(((int64_t)2 * col + 1) * srcWidth / (2 * width)), x1 = x0 + 1;

            for (sy = y0; sy < y1; sy++)
            {
                const uint8_t *src = bits + (size_t)(bottomUp ? dibHeight - 1 - sy : sy) * dibStride
                                     + (size_t)x0 * bytesPerPixel;
                for (sx = x0; sx < x1; sx++, src += bytesPerPixel, count++)
                {
                    sum[0] += src[0];
                    sum[1] += src[1];
                    sum[2] += src[2];
                }
            }
            dst[col] = 0xFF000000u | ((sum[2] + count / 2) / count << 16) | ((sum[1] + count / 2) / count << 8)
                       | ((sum[0] + count / 2) / count);
        }
    }

    pGdipReleaseDC(hdc, hdc);
    if (pGdipCreateBitmapFromScan0(width, height, width * 4, PIXELFORMAT_32BPP_ARGB, (uint8_t *)argb, &image) == 0)
    {
        pGdipDrawImageRectRectI(hdc, image, x, y, width, height, 0, 0, width, height, UNIT_PIXEL, NULL, NULL, NULL);
        pGdipDisposeImage(image);
    }
    pGdipGetDC(hdc, &newHdc);
    free(argb);
    return srcHeight;
}

/* Windows: returns the previous stretch mode. The mode is kept for the process, not per DC. */
int SetStretchBltMode(void *hdc, int mode)
{
    int previous = stretchMode;
    (void)hdc;
    stretchMode = mode;
    return previous;
}

/*
 * Windows: ySrc counts from the bottom row of a bottom-up DIB (positive biHeight), from the top
 * of a top-down one. HALFTONE averages the pixels that it shrinks; the other modes drop or repeat
 * pixels.
 * Only SRCCOPY from 24 or 32-bit colour DIBs is drawn.
 */
int StretchDIBits(void *hdc, int xDest, int yDest, int destWidth, int destHeight, int xSrc, int ySrc,
                  int srcWidth, int srcHeight, const void *bits, const void *bitsInfo, unsigned int usage,
                  unsigned int rop)
{
    const BITMAPINFOHEADER *header = bitsInfo;
    int srcTop;
    (void)usage;
    (void)rop;

    if (header == NULL)
        return 0;
    srcTop = header->biHeight > 0 ? header->biHeight - ySrc - srcHeight : ySrc;
    return draw_dib(hdc, xDest, yDest, destWidth, destHeight, header, bits, xSrc, srcTop, srcWidth, srcHeight,
                    stretchMode == STRETCH_HALFTONE);
}

/* A DrawDib handle holds nothing here; any non-null value will do. */
void *DrawDibOpen(void)
{
    static int handle;
    return &handle;
}

/*
 * Windows: the source rectangle counts from the top-left of the picture; -1 as a destination or
 * source size means the DIB's own. DrawDib stretches by repeating or dropping pixels.
 */
int DrawDibDraw(void *hdd, void *hdc, int xDst, int yDst, int dxDst, int dyDst, const void *lpbi,
                const void *lpBits, int xSrc, int ySrc, int dxSrc, int dySrc, unsigned int flags)
{
    const BITMAPINFOHEADER *header = lpbi;
    int dibHeight;
    (void)flags;

    if (hdd == NULL || header == NULL)
        return 0;
    dibHeight = header->biHeight > 0 ? header->biHeight : -header->biHeight;
    if (dxSrc == -1)
        dxSrc = header->biWidth;
    if (dySrc == -1)
        dySrc = dibHeight;
    if (dxDst == -1)
        dxDst = dxSrc;
    if (dyDst == -1)
        dyDst = dySrc;
    return draw_dib(hdc, xDst, yDst, dxDst, dyDst, header, lpBits, xSrc, ySrc, dxSrc, dySrc, 0) > 0;
}
