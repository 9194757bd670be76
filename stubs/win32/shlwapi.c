/* Stand-in for the Windows API under Mono (shlwapi.dll): not part of the product. */
#define _GNU_SOURCE
#include <stdlib.h>
#include <string.h>
#include <fnmatch.h>
#include "win32.h"

/* Matches a name against a spec of ';'-separated wildcards, ignoring case; "*.*" matches all. */
int PathMatchSpec(const char *file, const char *spec)
{
    if (!file || !spec)
        return 0;
    char *copy = strdup(spec), *save = NULL;
    int match = 0;
    for (char *t = strtok_r(copy, ";", &save); t && !match; t = strtok_r(NULL, ";", &save)) {
        while (*t == ' ')
            t++;
        size_t n = strlen(t);
        while (n > 0 && t[n - 1] == ' ')
            t[--n] = 0;
        match = !strcmp(t, "*.*") || (*t && fnmatch(t, file, FNM_CASEFOLD) == 0);
    }
    free(copy);
    return match;
}

int PathIsRoot(const char *path)
{
    char *p = win32_unix_path(path);
    int root = p && !strcmp(p, "/");
    free(p);
    return root;
}

/* No completion source on this host; the edit keeps working as a plain edit. */
HRESULT SHAutoComplete(HWND edit, uint32_t flags) { return edit ? S_OK : E_INVALIDARG; }

/* No file associations are registered on this host. */
HRESULT AssocCreate(GUID clsid, const GUID *iid, void **ppv)
{
    if (ppv)
        *ppv = NULL;
    return 0x80040154; /* REGDB_E_CLASSNOTREG */
}
