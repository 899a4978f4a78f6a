/* Stand-in, on Linux only, for the one kernel32 function ConvertPath's constructor reaches:
 * GetPrivateProfileString (ANSI, which is UTF-8 on Linux). It reads the INI file: the value of
 * `key` in `[section]` (names matched without regard to case, spaces trimmed, one pair of quotes
 * removed), else `def` (empty when null), copied into `retVal` (at most size - 1 bytes). Returns the
 * number of bytes copied. On Windows the real kernel32 is used. */
#include <ctype.h>
#include <stdio.h>
#include <string.h>
#include <strings.h>

static char *trim(char *s)
{
    char *e;
    while (isspace((unsigned char)*s)) s++;
    e = s + strlen(s);
    while (e > s && isspace((unsigned char)e[-1])) *--e = 0;
    return s;
}

static int copy_out(const char *value, char *retVal, int size)
{
    int n;
    if (!retVal || size <= 0) return 0;
    n = (int)strlen(value);
    if (n > size - 1) n = size - 1;
    memcpy(retVal, value, n);
    retVal[n] = 0;
    return n;
}

__attribute__((visibility("default")))
int GetPrivateProfileString(const char *section, const char *key, const char *def,
                            char *retVal, int size, const char *path)
{
    char line[4096];
    int inSection = 0;
    FILE *f = (section && key && path) ? fopen(path, "r") : NULL;
    if (f) {
        while (fgets(line, sizeof line, f)) {
            char *s = trim(line), *eq;
            if (*s == '[') {
                char *end = strchr(s, ']');
                if (end) *end = 0;
                inSection = strcasecmp(trim(s + 1), section) == 0;
            } else if (inSection && *s != ';' && (eq = strchr(s, '=')) != NULL) {
                *eq = 0;
                if (strcasecmp(trim(s), key) == 0) {
                    char *v = trim(eq + 1);
                    size_t n = strlen(v);
                    if (n >= 2 && (v[0] == '"' || v[0] == '\'') && v[n - 1] == v[0]) {
                        v[n - 1] = 0;
                        v++;
                    }
                    fclose(f);
                    return copy_out(v, retVal, size);
                }
            }
        }
        fclose(f);
    }
    return copy_out(def ? def : "", retVal, size);
}
