/* Stand-in for the Windows Mobile CryptoAPI (coredll CryptAcquireContext, CryptCreateHash,
 * CryptHashData, CryptDeriveKey, CryptEncrypt, CryptDecrypt, CryptDestroyKey, CryptDestroyHash,
 * CryptReleaseContext) as the code uses it: an MD5 hash of a password, an RC2 key derived from it
 * the way the base provider does (40 bits from the start of the hash, 88 bits of zero salt,
 * unless the flags ask otherwise), CBC with a zero IV and PKCS#5 padding on the final block.
 * MD5 and RC2 themselves are OpenSSL's libcrypto (libcrypto.so.3, loaded at run time). */
#include "kernel.h"

#include <dlfcn.h>
#include <errno.h>
#include <stdlib.h>
#include <string.h>

#define PROV_RSA_FULL 1
#define CALG_MD5 0x8003
#define CALG_RC2 0x6602
#define CRYPT_NO_SALT 0x10
#define NTE_BAD_DATA 0x80090005u
#define NTE_BAD_LEN 0x80090004u
#define NTE_BAD_ALGID 0x80090008u
#define NTE_BAD_HASH_STATE 0x8009000Cu
#define NTE_BAD_PROV_TYPE 0x80090014u
#define NTE_PROV_DLL_NOT_FOUND 0x8009001Eu

static struct {
    int (*md5_init)(void *);
    int (*md5_update)(void *, const void *, size_t);
    int (*md5_final)(unsigned char *, void *);
    void (*rc2_set_key)(void *, int, const unsigned char *, int);
    void (*rc2_cbc_encrypt)(const unsigned char *, unsigned char *, long, void *, unsigned char *, int);
} ssl;

enum { PROVIDER, HASH, KEY };

struct crypt {
    struct object obj;
    int what;
    union {
        long long align;
        unsigned char md5[128];   /* MD5_CTX */
        unsigned char rc2[256];   /* RC2_KEY */
    } u;
    int finished;
    unsigned char digest[16], iv[8];
};

static int load_libcrypto(void)
{
    static int state; /* 0 not tried, 1 loaded, -1 missing */
    if (!state) {
        void *lib = dlopen("libcrypto.so.3", RTLD_NOW);
        if (!lib)
            lib = dlopen("libcrypto.so", RTLD_NOW);
        if (lib) {
            ssl.md5_init = (int (*)(void *))dlsym(lib, "MD5_Init");
            ssl.md5_update = (int (*)(void *, const void *, size_t))dlsym(lib, "MD5_Update");
            ssl.md5_final = (int (*)(unsigned char *, void *))dlsym(lib, "MD5_Final");
            ssl.rc2_set_key = (void (*)(void *, int, const unsigned char *, int))dlsym(lib, "RC2_set_key");
            ssl.rc2_cbc_encrypt = (void (*)(const unsigned char *, unsigned char *, long, void *,
                                            unsigned char *, int))dlsym(lib, "RC2_cbc_encrypt");
        }
        state = ssl.md5_init && ssl.md5_update && ssl.md5_final && ssl.rc2_set_key && ssl.rc2_cbc_encrypt ? 1 : -1;
    }
    return state > 0;
}

static int fail(unsigned code)
{
    errno = (int)code;
    return 0;
}

static void destroy_crypt(struct object *o)
{
    free(o);
}

static int new_crypt(int what, uint32_t *out, struct crypt **made)
{
    struct crypt *c = calloc(1, sizeof *c);
    c->obj.kind = K_CRYPT;
    c->obj.destroy = destroy_crypt;
    c->what = what;
    pthread_mutex_lock(&kernel_lock);
    void *h = kernel_new_handle(&c->obj);
    pthread_mutex_unlock(&kernel_lock);
    if (!h) {
        free(c);
        return fail(ERROR_INVALID_HANDLE);
    }
    *out = (uint32_t)(uintptr_t)h;
    if (made)
        *made = c;
    errno = 0;
    return 1;
}

/* The object behind a handle; the caller holds kernel_lock. */
static struct crypt *get(uint32_t h, int what)
{
    struct crypt *c = (struct crypt *)kernel_get((void *)(uintptr_t)h, K_CRYPT);
    return c && c->what == what ? c : NULL;
}

static int destroy(uint32_t h, int what)
{
    pthread_mutex_lock(&kernel_lock);
    int ok = get(h, what) && kernel_close((void *)(uintptr_t)h, K_CRYPT);
    pthread_mutex_unlock(&kernel_lock);
    return ok ? 1 : fail(ERROR_INVALID_HANDLE);
}

int CryptAcquireContext(uint32_t *prov, const char *container, const char *provider, uint32_t type, uint32_t flags)
{
    (void)container, (void)provider, (void)flags;
    if (!prov)
        return fail(ERROR_INVALID_PARAMETER);
    if (type != PROV_RSA_FULL)
        return fail(NTE_BAD_PROV_TYPE);
    if (!load_libcrypto())
        return fail(NTE_PROV_DLL_NOT_FOUND);
    return new_crypt(PROVIDER, prov, NULL);
}

int CryptCreateHash(uint32_t prov, uint32_t algid, uint32_t key, uint32_t flags, uint32_t *hash)
{
    (void)key, (void)flags;
    pthread_mutex_lock(&kernel_lock);
    int valid = get(prov, PROVIDER) != NULL;
    pthread_mutex_unlock(&kernel_lock);
    if (!valid || !hash)
        return fail(ERROR_INVALID_HANDLE);
    if (algid != CALG_MD5)
        return fail(NTE_BAD_ALGID);
    struct crypt *c;
    if (!new_crypt(HASH, hash, &c))
        return 0;
    ssl.md5_init(c->u.md5);
    return 1;
}

int CryptHashData(uint32_t hash, const unsigned char *data, uint32_t len, uint32_t flags)
{
    (void)flags;
    pthread_mutex_lock(&kernel_lock);
    struct crypt *c = get(hash, HASH);
    unsigned code = !c ? ERROR_INVALID_HANDLE : c->finished ? NTE_BAD_HASH_STATE : 0;
    if (!code)
        ssl.md5_update(c->u.md5, data, len);
    pthread_mutex_unlock(&kernel_lock);
    return code ? fail(code) : 1;
}

int CryptDeriveKey(uint32_t prov, uint32_t algid, uint32_t hash, uint32_t flags, uint32_t *key)
{
    unsigned char material[16] = {0};
    pthread_mutex_lock(&kernel_lock);
    struct crypt *h = get(hash, HASH);
    int valid = get(prov, PROVIDER) && h;
    if (valid && !h->finished) {
        ssl.md5_final(h->digest, h->u.md5);
        h->finished = 1;
    }
    if (valid)
        memcpy(material, h->digest, 16);
    pthread_mutex_unlock(&kernel_lock);
    if (!valid || !key)
        return fail(ERROR_INVALID_HANDLE);
    if (algid != CALG_RC2)
        return fail(NTE_BAD_ALGID);
    int bits = (int)(flags >> 16);
    if (!bits)
        bits = 40;
    if (bits < 40 || bits > 128 || bits % 8)
        return fail(NTE_BAD_DATA);
    /* The key is the first bits/8 bytes of the hash; a 40-bit key gets 11 zero bytes of salt. */
    int len = bits / 8;
    if (bits == 40 && !(flags & CRYPT_NO_SALT))
        len = 16;
    memset(material + bits / 8, 0, 16 - bits / 8);
    struct crypt *c;
    if (!new_crypt(KEY, key, &c))
        return 0;
    ssl.rc2_set_key(c->u.rc2, len, material, bits);
    return 1;
}

int CryptEncrypt(uint32_t key, uint32_t hash, int final, uint32_t flags, unsigned char *data, uint32_t *len,
                 uint32_t buf_len)
{
    (void)hash, (void)flags;
    if (!len)
        return fail(ERROR_INVALID_PARAMETER);
    uint32_t n = *len, out = final ? (n / 8 + 1) * 8 : n;
    if (!final && n % 8)
        return fail(NTE_BAD_LEN);
    if (!data) {
        *len = out;
        errno = 0;
        return 1;
    }
    if (buf_len < out) {
        *len = out;
        return fail(ERROR_MORE_DATA);
    }
    pthread_mutex_lock(&kernel_lock);
    struct crypt *c = get(key, KEY);
    if (c) {
        memset(data + n, (int)(out - n), out - n);
        ssl.rc2_cbc_encrypt(data, data, out, c->u.rc2, c->iv, 1);
        if (final)
            memset(c->iv, 0, 8);
        *len = out;
    }
    pthread_mutex_unlock(&kernel_lock);
    return c ? (errno = 0, 1) : fail(ERROR_INVALID_HANDLE);
}

int CryptDecrypt(uint32_t key, uint32_t hash, int final, uint32_t flags, unsigned char *data, uint32_t *len)
{
    (void)hash, (void)flags;
    if (!len || !data)
        return fail(ERROR_INVALID_PARAMETER);
    uint32_t n = *len;
    if (n % 8 || (final && !n))
        return fail(NTE_BAD_DATA);
    pthread_mutex_lock(&kernel_lock);
    struct crypt *c = get(key, KEY);
    unsigned code = c ? 0 : ERROR_INVALID_HANDLE;
    if (c) {
        ssl.rc2_cbc_encrypt(data, data, n, c->u.rc2, c->iv, 0);
        if (final) {
            memset(c->iv, 0, 8);
            unsigned pad = data[n - 1];
            for (unsigned i = 1; i <= pad && pad <= 8; i++)
                if (data[n - i] != pad)
                    pad = 0;
            if (pad < 1 || pad > 8)
                code = NTE_BAD_DATA;
            else
                *len = n - pad;
        }
    }
    pthread_mutex_unlock(&kernel_lock);
    return code ? fail(code) : (errno = 0, 1);
}

int CryptDestroyKey(uint32_t key)
{
    return destroy(key, KEY);
}

int CryptDestroyHash(uint32_t hash)
{
    return destroy(hash, HASH);
}

int CryptReleaseContext(uint32_t prov, uint32_t flags)
{
    (void)flags;
    return destroy(prov, PROVIDER);
}
