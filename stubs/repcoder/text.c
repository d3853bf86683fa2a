/* Stand-in for the native report and calculation engine (repcoder64.dll): text and file helpers.
 * Not the real engine; see README.md. */
#include <stdarg.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include "repcoder.h"

char *vformat(const char *fmt, va_list ap)
{
    va_list again;
    va_copy(again, ap);
    int n = vsnprintf(NULL, 0, fmt, again);
    va_end(again);
    char *s = malloc(n + 1);
    vsnprintf(s, n + 1, fmt, ap);
    return s;
}

char *format(const char *fmt, ...)
{
    va_list ap;
    va_start(ap, fmt);
    char *s = vformat(fmt, ap);
    va_end(ap);
    return s;
}

char *utf8_from16(const wchar16 *s)
{
    size_t n = 0, k = 0;
    while (s && s[n]) n++;
    char *out = malloc(n * 3 + 1);
    for (size_t i = 0; i < n; i++) {
        uint32_t c = s[i];
        if (c >= 0xD800 && c < 0xDC00 && i + 1 < n && s[i + 1] >= 0xDC00 && s[i + 1] < 0xE000)
            c = 0x10000 + ((c - 0xD800) << 10) + (s[++i] - 0xDC00);
        if (c < 0x80) out[k++] = (char)c;
        else if (c < 0x800) { out[k++] = (char)(0xC0 | c >> 6); out[k++] = (char)(0x80 | (c & 0x3F)); }
        else if (c < 0x10000) {
            out[k++] = (char)(0xE0 | c >> 12); out[k++] = (char)(0x80 | (c >> 6 & 0x3F));
            out[k++] = (char)(0x80 | (c & 0x3F));
        } else {
            out[k++] = (char)(0xF0 | c >> 18); out[k++] = (char)(0x80 | (c >> 12 & 0x3F));
            out[k++] = (char)(0x80 | (c >> 6 & 0x3F)); out[k++] = (char)(0x80 | (c & 0x3F));
        }
    }
    out[k] = 0;
    return out;
}

/* Decodes the UTF-8 text s into UTF-16 units; writes at most max units to out when out is given.
 * Returns the number of units of the whole text. */
static int decode(const char *s, wchar16 *out, int max)
{
    int n = 0;
    const unsigned char *p = (const unsigned char *)s;
    while (p && *p) {
        uint32_t c = *p++;
        int more = c >= 0xF0 ? 3 : c >= 0xE0 ? 2 : c >= 0xC0 ? 1 : 0;
        if (more) c &= 0x3F >> more;
        for (; more && (*p & 0xC0) == 0x80; more--) c = c << 6 | (*p++ & 0x3F);
        if (c >= 0x10000) {
            if (out && n + 1 < max) { out[n] = (wchar16)(0xD800 + ((c - 0x10000) >> 10)); out[n + 1] = (wchar16)(0xDC00 + (c & 0x3FF)); }
            n += 2;
        } else {
            if (out && n < max) out[n] = (wchar16)c;
            n++;
        }
    }
    return n;
}

int utf16_len(const char *s)
{
    return decode(s, NULL, 0);
}

int copy_to16(const char *s, wchar16 *buf, int len)
{
    if (!s || !buf || len <= 0) return 0;
    int n = decode(s, buf, len - 1);
    buf[n < len - 1 ? n : len - 1] = 0;
    return 1;
}

char *file_name(const wchar16 *name)
{
    char *path = utf8_from16(name);
    for (char *p = path; *p; p++)
        if (*p == '\\') *p = '/';
    return path;
}

char *read_file(const char *path)
{
    FILE *f = *path ? fopen(path, "rb") : NULL;
    if (!f) return NULL;
    size_t cap = 4096, n = 0, got;
    char *text = malloc(cap);
    while ((got = fread(text + n, 1, cap - n - 1, f)) > 0) {
        n += got;
        if (cap - n - 1 == 0) text = realloc(text, cap *= 2);
    }
    int failed = ferror(f);
    fclose(f);
    text[n] = 0;
    if (failed) { free(text); return NULL; }
    if (n >= 3 && !memcmp(text, "\xEF\xBB\xBF", 3)) memmove(text, text + 3, n - 2);
    return text;
}
