/* Stand-in for the Windows API under Mono (advapi32.dll): not part of the product.
   The registry stores nothing: every key is absent. The crypto calls keep their handles, and
   signature verification always refuses, so no licence key passes here. */
#include <stdlib.h>
#include "win32.h"

#define ERROR_FILE_NOT_FOUND 2
#define ERROR_NO_MORE_ITEMS 259

int RegOpenKeyEx(void *key, const char *sub, uint32_t options, uint32_t sam, void **result)
{
    if (result)
        *result = NULL;
    return ERROR_FILE_NOT_FOUND;
}
int RegQueryValueEx(void *key, const char *name, uint32_t *reserved, uint32_t *type, uint8_t *data, uint32_t *cb)
{
    return ERROR_FILE_NOT_FOUND;
}
int RegEnumKeyEx(void *key, uint32_t index, char *name, uint32_t *cch, uint32_t *reserved, char *klass, uint32_t *cchclass, void *written)
{
    return ERROR_NO_MORE_ITEMS;
}
int RegCloseKey(void *key) { return key ? 0 : 6; /* ERROR_INVALID_HANDLE */ }

typedef struct { int kind; } crypt;
static void *crypt_new(int kind)
{
    crypt *c = malloc(sizeof *c);
    c->kind = kind;
    return c;
}
static int crypt_free(void *h)
{
    if (!h)
        return 0;
    free(h);
    return 1;
}

int CryptAcquireContext(void **prov, const char *container, const char *provider, uint32_t type, uint32_t flags)
{
    if (!prov)
        return 0;
    *prov = crypt_new(1);
    return 1;
}
int CryptReleaseContext(void *prov, uint32_t flags) { return crypt_free(prov); }
int CryptCreateHash(void *prov, uint32_t alg, void *key, uint32_t flags, void **hash)
{
    if (!prov || !hash)
        return 0;
    *hash = crypt_new(2);
    return 1;
}
int CryptHashData(void *hash, const uint8_t *data, uint32_t len, uint32_t flags) { return hash != NULL; }
int CryptDestroyHash(void *hash) { return crypt_free(hash); }
int CryptImportKey(void *prov, const uint8_t *data, uint32_t len, void *pub, uint32_t flags, void **key)
{
    if (!prov || !data || !key)
        return 0;
    *key = crypt_new(3);
    return 1;
}
int CryptDestroyKey(void *key) { return crypt_free(key); }

#define NTE_BAD_SIGNATURE 0x80090006u
int CryptVerifySignature(void *hash, const uint8_t *sig, uint32_t len, void *key, const WCHAR *desc, uint32_t flags)
{
    SetLastError(NTE_BAD_SIGNATURE);
    return 0;
}
