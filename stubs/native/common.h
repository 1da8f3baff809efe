/* Shared helpers of the native stand-ins: UTF-16 strings as the callers pass them. */
#ifndef STUB_COMMON_H
#define STUB_COMMON_H
#include <stdint.h>
#include <stddef.h>

/* Writes the UTF-16 string s as UTF-8 into out (size n); returns out. */
static inline char *u16_to_utf8(const uint16_t *s, char *out, size_t n)
{
    size_t o = 0;
    if (!out || n == 0) return out;
    for (; s && *s && o + 4 < n; s++) {
        uint32_t c = *s;
        if (c >= 0xD800 && c <= 0xDBFF && s[1] >= 0xDC00 && s[1] <= 0xDFFF) {
            c = 0x10000 + ((c - 0xD800) << 10) + (s[1] - 0xDC00);
            s++;
        }
        if (c < 0x80) out[o++] = (char)c;
        else if (c < 0x800) { out[o++] = 0xC0 | (c >> 6); out[o++] = 0x80 | (c & 0x3F); }
        else if (c < 0x10000) { out[o++] = 0xE0 | (c >> 12); out[o++] = 0x80 | ((c >> 6) & 0x3F); out[o++] = 0x80 | (c & 0x3F); }
        else { out[o++] = 0xF0 | (c >> 18); out[o++] = 0x80 | ((c >> 12) & 0x3F); out[o++] = 0x80 | ((c >> 6) & 0x3F); out[o++] = 0x80 | (c & 0x3F); }
    }
    out[o] = 0;
    return out;
}

static inline size_t u16_len(const uint16_t *s)
{
    size_t n = 0;
    while (s && s[n]) n++;
    return n;
}
#endif
