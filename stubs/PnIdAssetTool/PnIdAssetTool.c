/* Stand-in for the plant application's native P&ID asset tool: the preview of a style is a blank
   (white) 32-bit bitmap file of the asked size, in a buffer the caller frees with free(). */
#include <stdint.h>
#include <stdlib.h>
#include <string.h>

static void put32(unsigned char *p, uint32_t v)
{
    p[0] = v & 0xff; p[1] = (v >> 8) & 0xff; p[2] = (v >> 16) & 0xff; p[3] = v >> 24;
}

int AcPpCreatePreviewImageForStyle(const uint16_t *styleName, unsigned char **data, int *len, int size)
{
    uint32_t pixels = (uint32_t)size * (uint32_t)size * 4, total = 54 + pixels;
    unsigned char *bmp;
    if (styleName == NULL || size <= 0 || (bmp = malloc(total)) == NULL)
        return 0;
    memset(bmp, 0, 54);
    memset(bmp + 54, 0xff, pixels);
    bmp[0] = 'B'; bmp[1] = 'M';
    put32(bmp + 2, total); put32(bmp + 10, 54); put32(bmp + 14, 40);
    put32(bmp + 18, size); put32(bmp + 22, size);
    bmp[26] = 1; bmp[28] = 32;
    put32(bmp + 34, pixels);
    *data = bmp;
    *len = (int)total;
    return 1;
}
