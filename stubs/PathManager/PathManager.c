/* Stand-in for PathManager.dll, the product's native path service, which cannot be had here.
 * Exports the four functions ConvertPath.cs declares. Each PathType id that ConvertPath asks for
 * resolves to a path under one root folder: the cfgPath argument when given, else the
 * PPCONVERT_ROOT environment variable, else the current folder. Layout under the root:
 *   Users\<user>\...   per-user data (FOLDER_ALL_USER_DATA holds one folder per user, the
 *                      current user's folder holds AI, learning and phrase files)
 *   App\...            shared files (default phrase databases)
 *   EZGO_USER\...      the older version's data (ROOT_72 and the ROOT_7x_* files)
 *   Temp, UsersTemp, Restore   the folders of the same names
 * Strings are UTF-16 (CharSet.Unicode); the 260-character buffer is always written, an unknown
 * id gives an empty string. */
#include <stdint.h>
#include <stdlib.h>
#include <string.h>
#ifdef _WIN32
#include <windows.h>
#define EXPORT __declspec(dllexport)
#define CALL __stdcall
#define SEP '\\'
#else
#include <pwd.h>
#include <unistd.h>
#define EXPORT __attribute__((visibility("default")))
#define CALL
#define SEP '/'
#endif

typedef uint16_t u16;
#define MAXPATH 260
#define VERSION "8.0.0.1"

typedef struct { u16 *s; int n; } Buf;

static void put(Buf *b, uint32_t c)
{
    if (c >= 0x10000) {
        put(b, 0xD800 + ((c - 0x10000) >> 10));
        put(b, 0xDC00 + ((c - 0x10000) & 0x3FF));
    } else if (b->n < MAXPATH - 1) {
        b->s[b->n++] = (u16)c;
    }
}

static void put_utf8(Buf *b, const char *s)
{
    const unsigned char *p = (const unsigned char *)s;
    while (*p) {
        uint32_t c = *p++;
        int more = c >= 0xF0 ? 3 : c >= 0xE0 ? 2 : c >= 0xC0 ? 1 : 0;
        if (more) c &= 0x3F >> more;
        while (more-- > 0 && (*p & 0xC0) == 0x80) c = (c << 6) | (*p++ & 0x3F);
        put(b, c);
    }
}

static void put_u16(Buf *b, const u16 *s)
{
    while (*s) put(b, *s++);
}

static void put_part(Buf *b, const char *part)
{
    put(b, SEP);
    put_utf8(b, part);
}

static void put_env(Buf *b, const char *name, const char *fallback)
{
#ifdef _WIN32
    wchar_t w[MAXPATH];
    wchar_t wname[64];
    int i;
    for (i = 0; name[i] && i < 63; i++) wname[i] = (wchar_t)name[i];
    wname[i] = 0;
    DWORD n = GetEnvironmentVariableW(wname, w, MAXPATH);
    if (n > 0 && n < MAXPATH) put_u16(b, (const u16 *)w);
    else put_utf8(b, fallback);
#else
    const char *v = getenv(name);
    put_utf8(b, v && *v ? v : fallback);
#endif
}

static void put_user(Buf *b)
{
#ifdef _WIN32
    put_env(b, "USERNAME", "user");
#else
    struct passwd *pw = getpwuid(geteuid());
    if (pw && pw->pw_name && *pw->pw_name) put_utf8(b, pw->pw_name);
    else put_env(b, "USER", "user");
#endif
}

enum { ROOT, USER, APP, OLD };

static const struct { int id; int where; const char *name; } table[] = {
    {103, ROOT, "Temp"}, {106, ROOT, "Users"}, {107, ROOT, "Restore"}, {108, ROOT, "UsersTemp"},
    {200, USER, "AI_CHT.rec"}, {201, USER, "AI_CHS.rec"},
    {300, USER, "Learn_CHT.lrn"}, {301, USER, "LearnInk_CHT.ink"}, {302, USER, "Learn_CHS.lrn"},
    {303, USER, "LearnInk_CHS.ink"},
    {400, APP, "DefaultPhrase_CHT.db"}, {401, APP, "DefaultPhrase_CHS.db"},
    {404, USER, "UserPhrase_CHT.db"}, {405, USER, "UserPhrase_CHS.db"},
    {408, USER, "SelectedPhrase_CHT.db"}, {409, USER, "SelectedPhrase_CHS.db"},
    {500, OLD, NULL}, {501, OLD, "AI_CHT.rec"}, {502, OLD, "AI_CHS.rec"},
    {503, OLD, "UserPhrase.dat"}, {505, OLD, "Learn_CHT.lrn"}, {506, OLD, "Learn_CHS.lrn"},
};

static void resolve(int type, u16 *out, const u16 *cfg)
{
    Buf b = {out, 0};
    size_t i;
    for (i = 0; i < sizeof table / sizeof table[0]; i++) {
        if (table[i].id != type) continue;
        if (cfg && *cfg) put_u16(&b, cfg);
        else put_env(&b, "PPCONVERT_ROOT", ".");
        if (table[i].where == USER) {
            put_part(&b, "Users");
            put(&b, SEP);
            put_user(&b);
        } else if (table[i].where == APP) {
            put_part(&b, "App");
        } else if (table[i].where == OLD) {
            put_part(&b, "EZGO_USER");
        }
        if (table[i].name) put_part(&b, table[i].name);
        break;
    }
    out[b.n] = 0;
}

static void version(u16 *out)
{
    Buf b = {out, 0};
    put_utf8(&b, VERSION);
    out[b.n] = 0;
}

EXPORT void CALL GetFullPath(int nPathType, u16 *strPath)
{
    resolve(nPathType, strPath, NULL);
}

EXPORT void CALL GetCYNONORVersion(u16 *lpVersion)
{
    version(lpVersion);
}

EXPORT int CALL GetFullPathWithPath(int pathType, u16 *sbPath, const u16 *strCfgPath)
{
    resolve(pathType, sbPath, strCfgPath);
    return sbPath[0] ? 1 : 0;
}

EXPORT int CALL GetCYNONORVersionWithPath(u16 *sbPath, const u16 *strCfgPath)
{
    (void)strCfgPath;
    version(sbPath);
    return 1;
}
