/* Stand-in for the device's GDI and shell icons (coredll), as far as drawing an icon into memory
 * goes: SHGetFileInfo hands out a plain file icon for a file that is there, DrawIconEx draws its
 * image (indices of the stock DEFAULT_PALETTE) or its mask into the DIB section selected into a
 * DC. GetPaletteEntries gives that palette as 256 entries (the device's 20 colours, then black),
 * since Mono's Icon reads a full 8-bit colour table. Handles are small numbers: the code keeps an
 * icon handle in 32 bits. */
#include <pthread.h>
#include <stdint.h>
#include <stdlib.h>
#include <string.h>

enum { G_DC = 1, G_BITMAP, G_ICON };
#define DI_MASK 1u
#define DI_IMAGE 2u
#define SHGFI_ICON 0x100u
#define SHGFI_SMALLICON 1u
#define SHGFI_USEFILEATTRIBUTES 0x10u
#define GDI_BASE 0x6D000u
#define GDI_MAX 256u
#define PALETTE ((void *)(uintptr_t)(GDI_BASE + GDI_MAX))

struct gdi {
    int type, w, h, bpp, stride, bottom_up;
    unsigned char *bits;
    void *selected;
};

struct bitmap_info_header {
    uint32_t size;
    int32_t width, height;
    uint16_t planes, bit_count;
    uint32_t compression, size_image;
    int32_t x_ppm, y_ppm;
    uint32_t clr_used, clr_important;
};

/* DEFAULT_PALETTE as PALETTEENTRYs (red, green, blue, flags). */
#define RGB(r, g, b) ((uint32_t)(r) | (uint32_t)(g) << 8 | (uint32_t)(b) << 16)
static const uint32_t palette[256] = {
    RGB(0, 0, 0), RGB(128, 0, 0), RGB(0, 128, 0), RGB(128, 128, 0), RGB(0, 0, 128), RGB(128, 0, 128),
    RGB(0, 128, 128), RGB(192, 192, 192), RGB(192, 220, 192), RGB(166, 202, 240), RGB(255, 251, 240),
    RGB(160, 160, 164), RGB(128, 128, 128), RGB(255, 0, 0), RGB(0, 255, 0), RGB(255, 255, 0),
    RGB(0, 0, 255), RGB(255, 0, 255), RGB(0, 255, 255), RGB(255, 255, 255)
};

static struct gdi table[GDI_MAX];
static pthread_mutex_t gdi_lock = PTHREAD_MUTEX_INITIALIZER;

static void *gdi_new(int type, struct gdi **out)
{
    unsigned i;
    pthread_mutex_lock(&gdi_lock);
    for (i = 0; i < GDI_MAX && table[i].type; i++)
        ;
    if (i < GDI_MAX) {
        memset(&table[i], 0, sizeof table[i]);
        table[i].type = type;
        *out = &table[i];
    }
    pthread_mutex_unlock(&gdi_lock);
    return i < GDI_MAX ? (void *)(uintptr_t)(GDI_BASE + i) : NULL;
}

static struct gdi *gdi_get(void *h, int type)
{
    uintptr_t i = (uintptr_t)h - GDI_BASE;
    return i < GDI_MAX && table[i].type == type ? &table[i] : NULL;
}

static int gdi_free(void *h, int type)
{
    struct gdi *g = gdi_get(h, type);
    if (!g)
        return 0;
    pthread_mutex_lock(&gdi_lock);
    free(g->bits);
    memset(g, 0, sizeof *g);
    pthread_mutex_unlock(&gdi_lock);
    return 1;
}

void *GetDC(void *hwnd) { struct gdi *g; (void)hwnd; return gdi_new(G_DC, &g); }
int ReleaseDC(void *hwnd, void *dc) { (void)hwnd; return gdi_free(dc, G_DC); }
void *CreateCompatibleDC(void *dc) { struct gdi *g; (void)dc; return gdi_new(G_DC, &g); }
int DeleteDC(void *dc) { return gdi_free(dc, G_DC); }
int DeleteObject(void *o) { return gdi_free(o, G_BITMAP) || (uintptr_t)o >= (uintptr_t)PALETTE; }
int DestroyIcon(void *icon) { return gdi_free(icon, G_ICON); }
void *GetStockObject(int i) { return (void *)((uintptr_t)PALETTE + (i == 15 ? 0 : 1 + (unsigned)i)); }

void *SelectObject(void *dc, void *o)
{
    struct gdi *g = gdi_get(dc, G_DC);
    void *old = g ? g->selected : NULL;
    if (g)
        g->selected = o;
    return old;
}

void *CreateDIBSection(void *dc, const struct bitmap_info_header *bi, unsigned usage, void **bits, void *section, unsigned offset)
{
    struct gdi *g = NULL;
    void *h = bi ? gdi_new(G_BITMAP, &g) : NULL;
    (void)dc; (void)usage; (void)section; (void)offset;
    if (!h)
        return NULL;
    g->w = bi->width;
    g->h = abs(bi->height);
    g->bottom_up = bi->height > 0;
    g->bpp = bi->bit_count;
    g->stride = ((g->w * g->bpp + 31) & ~31) / 8;
    g->bits = calloc((size_t)g->stride * g->h + 1, 1);
    if (bits)
        *bits = g->bits;
    return h;
}

unsigned GetPaletteEntries(void *pal, unsigned start, unsigned count, uint32_t *entries)
{
    unsigned n = 0;
    if (pal != PALETTE)
        return 0;
    if (!entries)
        return 256;
    for (; start < 256 && n < count; start++)
        entries[n++] = palette[start];
    return n;
}

unsigned GetFileAttributes(const char *name);   /* files.c */

/* As on the device, a path that is not there fails, unless SHGFI_USEFILEATTRIBUTES says to
 * pretend that it is. */
unsigned SHGetFileInfo(const char *path, unsigned attributes, unsigned char *info, unsigned size, unsigned flags)
{
    struct gdi *g = NULL;
    uint32_t icon;
    (void)attributes;
    if (info)
        memset(info, 0, size);
    if (!(flags & SHGFI_USEFILEATTRIBUTES) && GetFileAttributes(path) == 0xFFFFFFFFu)
        return 0;
    if (!(flags & SHGFI_ICON))
        return 1;
    icon = (uint32_t)(uintptr_t)gdi_new(G_ICON, &g);
    if (!icon || !info || size < 4)
        return 0;
    g->w = g->h = (flags & SHGFI_SMALLICON) ? 16 : 32;
    memcpy(info, &icon, 4);   /* SHFILEINFO.hIcon */
    return 1;
}

/* The plain file icon on a 16 x 16 grid: a page with a folded corner and three lines of text. */
static int page(int u, int v) { return u >= 3 && u < 13 && v >= 1 && v < 15 && u - v <= 8; }

static int icon_colour(int u, int v)
{
    if (!page(u, v))
        return 0;
    if (!page(u - 1, v) || !page(u + 1, v) || !page(u, v - 1) || !page(u, v + 1) || (u >= 9 && v <= 5 && (u == 9 || v == 5)))
        return 0;            /* black outline and fold */
    if (u >= 9 && v <= 5)
        return 7;            /* light grey fold */
    if ((v == 8 || v == 10 || v == 12) && u >= 5 && u < 11)
        return 12;           /* grey text */
    return 19;               /* white */
}

static void put(struct gdi *b, int x, int y, int value)
{
    unsigned char *row;
    if (x < 0 || y < 0 || x >= b->w || y >= b->h)
        return;
    row = b->bits + (size_t)(b->bottom_up ? b->h - 1 - y : y) * b->stride;
    if (b->bpp == 8)
        row[x] = (unsigned char)value;
    else if (b->bpp == 1)
        row[x >> 3] = value ? row[x >> 3] | (0x80 >> (x & 7)) : row[x >> 3] & ~(0x80 >> (x & 7));
}

int DrawIconEx(void *dc, int x, int y, void *icon, int cx, int cy, unsigned step, int brush, unsigned flags)
{
    struct gdi *d = gdi_get(dc, G_DC), *ic = gdi_get(icon, G_ICON), *b = d ? gdi_get(d->selected, G_BITMAP) : NULL;
    int row, col, u, v;
    (void)step; (void)brush;
    if (!ic || !b)
        return 0;
    cx = cx ? cx : ic->w;
    cy = cy ? cy : ic->h;
    for (row = 0; row < cy; row++)
        for (col = 0; col < cx; col++) {
            u = col * 16 / cx;
            v = row * 16 / cy;
            /* the mask: 1 where the background shows through */
            put(b, x + col, y + row, (flags & DI_IMAGE) ? icon_colour(u, v) : !page(u, v));
        }
    return 1;
}
