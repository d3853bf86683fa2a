/* Stand-in for the native report and calculation engine (repcoder64.dll): helpers shared by its parts.
 * Not the real engine; see README.md. */
#ifndef REPCODER_STUB_H
#define REPCODER_STUB_H

#include <stdarg.h>
#include <stdint.h>

#define EXPORT __attribute__((visibility("default")))

typedef uint16_t wchar16;   /* a UTF-16 unit, as .NET marshals CharSet.Unicode strings */

char *format(const char *fmt, ...);                  /* malloc'd printf text */
char *vformat(const char *fmt, va_list ap);
char *utf8_from16(const wchar16 *s);                 /* malloc'd UTF-8 copy; NULL gives "" */
int utf16_len(const char *s);                        /* UTF-16 units of a UTF-8 text; NULL gives 0 */
int copy_to16(const char *s, wchar16 *buf, int len); /* copies with a terminating 0; 1 on success */
char *file_name(const wchar16 *name);                /* UTF-8 file name with '\' read as '/' */
char *read_file(const char *path);                   /* the whole file, BOM dropped; NULL when unreadable */

#endif
