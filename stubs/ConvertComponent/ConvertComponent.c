/* Stand-in for ConvertComponent.dll, the product's native data converter, which cannot be had
 * here. Exports the three functions LoadDll.cs declares. ConvertALLFormat pairs, for each kind
 * the parameter selects (user phrases, learning data, AI data), the source and target '*'-lists
 * by index and copies each source file that exists onto its target (appends when IsAppend),
 * creating the target's folder, and returns 0 when a source that exists could not be written to
 * its target, else 1. No format is converted: the files are taken as they are.
 * Strings are UTF-16 (CharSet.Unicode); the structs follow LoadDll.cs's declared layout. */
#include <stdint.h>
#include <stdio.h>
#include <string.h>
#ifdef _WIN32
#include <direct.h>
#include <wchar.h>
#define EXPORT __declspec(dllexport)
#define CALL __stdcall
#else
#include <sys/stat.h>
#define EXPORT __attribute__((visibility("default")))
#define CALL
#endif

typedef uint16_t u16;
#define MAXPATH 1024

typedef struct {
    const u16 *strBackupDirectory;
    const u16 *strLearn_lrn;
    const u16 *strLearn_Ink;
    const u16 *strUserPhrase_UserData;
    const u16 *strUserPhrase_DefaultDB;
    const u16 *strUserPhrase_RankDB;
    const u16 *strAI_rec;
} ConvertPathStruct;

/* Booleans are marshalled as 4-byte BOOL. */
typedef struct {
    int32_t IsUserPhraseConvert;
    int32_t IsLearnConvert;
    int32_t IsAIConvert;
    int32_t IsAppend;
    int32_t nConvertModel;
    int32_t IsProgressBar;
} ConvertParameter;

static uint32_t g_nextId = 0;

#ifdef _WIN32
typedef wchar_t pchar;
#define IS_SEP(c) ((c) == '\\' || (c) == '/')
static FILE *open_file(const pchar *p, int write, int append)
{
    return _wfopen(p, write ? (append ? L"ab" : L"wb") : L"rb");
}
static void make_dir(const pchar *p) { _wmkdir(p); }
/* One list item as a native path; returns 0 when it is empty or too long. */
static int native_path(const u16 *s, int len, pchar *out)
{
    int i;
    if (len <= 0 || len >= MAXPATH) return 0;
    for (i = 0; i < len; i++) out[i] = (pchar)s[i];
    out[len] = 0;
    return 1;
}
#else
typedef char pchar;
#define IS_SEP(c) ((c) == '/')
static FILE *open_file(const pchar *p, int write, int append)
{
    return fopen(p, write ? (append ? "ab" : "wb") : "rb");
}
static void make_dir(const pchar *p) { mkdir(p, 0777); }
/* One list item as a UTF-8 path; returns 0 when it is empty or too long. */
static int native_path(const u16 *s, int len, pchar *out)
{
    int i, n = 0;
    if (len <= 0) return 0;
    for (i = 0; i < len; i++) {
        uint32_t c = s[i];
        if (c >= 0xD800 && c < 0xDC00 && i + 1 < len && s[i + 1] >= 0xDC00 && s[i + 1] < 0xE000) {
            c = 0x10000 + ((c - 0xD800) << 10) + (s[++i] - 0xDC00);
        }
        if (n + 4 >= MAXPATH) return 0;
        if (c < 0x80) {
            out[n++] = (char)c;
        } else if (c < 0x800) {
            out[n++] = (char)(0xC0 | (c >> 6));
            out[n++] = (char)(0x80 | (c & 0x3F));
        } else if (c < 0x10000) {
            out[n++] = (char)(0xE0 | (c >> 12));
            out[n++] = (char)(0x80 | ((c >> 6) & 0x3F));
            out[n++] = (char)(0x80 | (c & 0x3F));
        } else {
            out[n++] = (char)(0xF0 | (c >> 18));
            out[n++] = (char)(0x80 | ((c >> 12) & 0x3F));
            out[n++] = (char)(0x80 | ((c >> 6) & 0x3F));
            out[n++] = (char)(0x80 | (c & 0x3F));
        }
    }
    out[n] = 0;
    return 1;
}
#endif

static void make_parent_dirs(pchar *p)
{
    int i;
    for (i = 1; p[i]; i++) {
        if (IS_SEP(p[i])) {
            pchar c = p[i];
            p[i] = 0;
            make_dir(p);
            p[i] = c;
        }
    }
}

/* Returns 0 when the source exists but the target could not be written. */
static int copy_file(const pchar *src, pchar *dst, int append)
{
    char buf[65536];
    size_t n;
    int ok = 0;
    FILE *in = open_file(src, 0, 0);
    FILE *out;
    if (!in) return 1;
    make_parent_dirs(dst);
    out = open_file(dst, 1, append);
    if (out) {
        ok = 1;
        while ((n = fread(buf, 1, sizeof buf, in)) > 0) ok &= fwrite(buf, 1, n, out) == n;
        ok &= fclose(out) == 0;
    }
    fclose(in);
    return ok;
}

/* Length of the list item starting at s, up to the next '*' or the end. */
static int item_length(const u16 *s)
{
    int n = 0;
    while (s[n] && s[n] != '*') n++;
    return n;
}

static int convert_list(const u16 *src, const u16 *dst, int append)
{
    pchar srcPath[MAXPATH], dstPath[MAXPATH];
    int ok = 1;
    if (!src || !dst) return 1;
    for (;;) {
        int ns = item_length(src), nd = item_length(dst);
        if (native_path(src, ns, srcPath) && native_path(dst, nd, dstPath)) {
            ok &= copy_file(srcPath, dstPath, append);
        }
        if (!src[ns] || !dst[nd]) break;
        src += ns + 1;
        dst += nd + 1;
    }
    return ok;
}

EXPORT int CALL InitConvertInstance(uint32_t *dwServiceID)
{
    if (++g_nextId == 0) g_nextId = 1;
    *dwServiceID = g_nextId;
    return 1;
}

EXPORT int CALL ConvertALLFormat(uint32_t dwServiceID, ConvertPathStruct *pstSource,
                                 ConvertPathStruct *pstTarget, ConvertParameter stParameter)
{
    int append = stParameter.IsAppend != 0;
    int ok = 1;
    (void)dwServiceID;
    if (stParameter.IsUserPhraseConvert) {
        ok &= convert_list(pstSource->strUserPhrase_UserData, pstTarget->strUserPhrase_UserData, append);
        ok &= convert_list(pstSource->strUserPhrase_RankDB, pstTarget->strUserPhrase_RankDB, append);
        ok &= convert_list(pstSource->strUserPhrase_DefaultDB, pstTarget->strUserPhrase_DefaultDB, append);
    }
    if (stParameter.IsLearnConvert) {
        ok &= convert_list(pstSource->strLearn_lrn, pstTarget->strLearn_lrn, append);
        ok &= convert_list(pstSource->strLearn_Ink, pstTarget->strLearn_Ink, append);
    }
    if (stParameter.IsAIConvert) {
        ok &= convert_list(pstSource->strAI_rec, pstTarget->strAI_rec, append);
    }
    return ok;
}

EXPORT int CALL UninConvert(uint32_t *pdwServiceID)
{
    *pdwServiceID = 0;
    return 1;
}
