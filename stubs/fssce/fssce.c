/* Stand-in for the device's native scan engine fssce.dll (shared/gaps/001.md section 9.1): it scans
 * files against a signature database of its own plain format (fsavppc.dat, see that file), keeps its
 * detections in a file beside the database, quarantines, releases and deletes their files, watches
 * the device folder (new files while real-time scanning is on, a storage card coming and going) and
 * posts its findings to the program's window through the device stand-in's PostMessageW.
 * Mono reaches ordinal #N as the C function fssce_N through the dllmap in stubs/dllmap.config. */
#define _GNU_SOURCE
#include "../coredll/device.h"

#pragma GCC diagnostic ignored "-Wformat-truncation" /* long paths are cut, as snprintf means to */

#include <dirent.h>
#include <dlfcn.h>
#include <errno.h>
#include <limits.h>
#include <poll.h>
#include <pthread.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/inotify.h>
#include <sys/stat.h>
#include <time.h>
#include <unistd.h>

/* The device stand-in's PostMessage (stubs/coredll). */
extern int PostMessageW(void *hwnd, unsigned int msg, uintptr_t wParam, intptr_t lParam);

#define ENGINE_EPOCH 1
#define ENGINE_MAJOR 0
#define ENGINE_MINOR 0
#define DB_NAME "fsavppc.dat"
#define STORE_NAME "detections.txt"
#define QUARANTINE_NAME "Quarantine"
#define CARD_NAME "Storage Card"
#define WM_DETECTION_FOUND 7277
#define WM_DETECTION_STATUS 7278
#define WM_CARD_INSERTED 7280
#define WM_CARD_REMOVED 7281

struct sig { char name[64]; unsigned char *bytes; size_t len; };
struct db { int version; int count; struct sig *sigs; size_t longest; };
struct item { uint32_t id, ts; int quarantined; char names[512]; char path[PATH_MAX]; };

static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;     /* everything below but db and abort */
static pthread_rwlock_t db_lock = PTHREAD_RWLOCK_INITIALIZER; /* read while scanning, write to swap */
static struct db *db;
static int running, realtime, abort_scan, stop_watch;
static void *hwnd;
static char engine_dir[PATH_MAX];
static struct item *items;
static int item_count;
static uint32_t next_id = 1;
static pthread_t watcher;
static int watcher_started;

/* ---- paths ---- */

/* A path from the program (backslashes, maybe without the device folder) as a path on this machine. */
static void unix_path(const char *in, char *out, size_t size)
{
    snprintf(out, size, "%s", in ? in : "");
    device_unix_path(out);
    /* One separator where Mono joined "dir\" and a name with another ("dir//name"). */
    char *w = out;
    for (const char *r = out; *r; r++)
        if (*r != '/' || w == out || w[-1] != '/')
            *w++ = *r;
    *w = 0;
    size_t n = strlen(device_dir());
    if (out[0] != '/' || (strncmp(out, device_dir(), n) == 0 && (out[n] == '/' || !out[n])))
        return;
    char top[PATH_MAX];
    snprintf(top, sizeof top, "%s", out);
    char *slash = strchr(top + 1, '/');
    if (slash)
        *slash = 0;
    struct stat st;
    if (stat(top, &st) != 0) { /* "\My Documents\x": a folder of the device, not of this machine */
        snprintf(top, sizeof top, "%s%s", device_dir(), out);
        snprintf(out, size, "%s", top);
    }
}

static int is_dir(const char *path)
{
    struct stat st;
    return stat(path, &st) == 0 && S_ISDIR(st.st_mode);
}

static int exists(const char *path)
{
    return access(path, F_OK) == 0;
}

static int under(const char *path, const char *dir)
{
    size_t n = strlen(dir);
    return n && strncmp(path, dir, n) == 0 && (path[n] == '/' || !path[n]);
}

/* The install folder that AppPaths names (<Program Files>\<maker>\Anti-Virus, under the device
 * folder); when there is none, the folder this library was loaded from, as on the device. */
static void find_engine_dir(void)
{
    char pf[PATH_MAX], cand[PATH_MAX];
    engine_dir[0] = 0;
    snprintf(pf, sizeof pf, "%s/Program Files", device_dir());
    DIR *d = opendir(pf);
    struct dirent *e;
    while (d && (e = readdir(d))) {
        if (e->d_name[0] == '.')
            continue;
        snprintf(cand, sizeof cand, "%s/%s/Anti-Virus", pf, e->d_name);
        if (is_dir(cand) && !engine_dir[0])
            snprintf(engine_dir, sizeof engine_dir, "%s", cand);
    }
    if (d)
        closedir(d);
    Dl_info info;
    if (!engine_dir[0] && dladdr((void *)find_engine_dir, &info) && info.dli_fname
        && realpath(info.dli_fname, cand)) {
        *strrchr(cand, '/') = 0;
        snprintf(engine_dir, sizeof engine_dir, "%s", cand);
    }
}

/* Copies src to dst (made anew); 0 when every byte was written. */
static int copy_file(const char *src, const char *dst)
{
    FILE *in = fopen(src, "rb"), *out = in ? fopen(dst, "wb") : NULL;
    char buf[65536];
    size_t n;
    int ok = in && out;
    while (ok && (n = fread(buf, 1, sizeof buf, in)) > 0)
        ok = fwrite(buf, 1, n, out) == n;
    ok = ok && !ferror(in);
    if (in)
        fclose(in);
    if (out && fclose(out) != 0)
        ok = 0;
    return ok ? 0 : -1;
}

/* rename, or copy and unlink across file systems; the parent folder of dst is made when missing. */
static int move_file(const char *src, const char *dst)
{
    char parent[PATH_MAX];
    snprintf(parent, sizeof parent, "%s", dst);
    *strrchr(parent, '/') = 0;
    mkdir(parent, 0755);
    if (rename(src, dst) == 0)
        return 0;
    if (errno != EXDEV)
        return -1;
    if (copy_file(src, dst) != 0 || unlink(src) != 0) {
        unlink(dst);
        return -1;
    }
    return 0;
}

/* ---- the signature database ---- */

static void db_free(struct db *d)
{
    for (int i = 0; d && i < d->count; i++)
        free(d->sigs[i].bytes);
    if (d)
        free(d->sigs);
    free(d);
}

static int hexval(int c)
{
    return c >= '0' && c <= '9' ? c - '0' : c >= 'a' && c <= 'f' ? c - 'a' + 10
         : c >= 'A' && c <= 'F' ? c - 'A' + 10 : -1;
}

/* "version N" first, then "NAME HEXBYTES" lines; '#' lines and empty lines are skipped.
 * NULL when the file is missing or damaged (no version, a bad line, no signature). */
static struct db *db_load(const char *path)
{
    FILE *f = fopen(path, "r");
    if (!f)
        return NULL;
    struct db *d = calloc(1, sizeof *d);
    char line[4096], name[64], hex[4096];
    int ok = 1;
    while (ok && fgets(line, sizeof line, f)) {
        line[strcspn(line, "\r\n")] = 0;
        if (!line[0] || line[0] == '#')
            continue;
        if (!d->version) {
            long v;
            char rest;
            ok = sscanf(line, "version %ld %c", &v, &rest) == 1 && v > 0 && v <= INT32_MAX;
            d->version = (int)v;
            continue;
        }
        size_t len = 0;
        char extra;
        ok = sscanf(line, "%63s %4095s %c", name, hex, &extra) == 2 && (len = strlen(hex)) >= 4
             && len % 2 == 0 && !strchr(name, '\001');
        if (!ok)
            break;
        struct sig *s = realloc(d->sigs, (d->count + 1) * sizeof *s);
        if (!s) {
            ok = 0;
            break;
        }
        d->sigs = s;
        s = &d->sigs[d->count++];
        snprintf(s->name, sizeof s->name, "%s", name);
        s->len = len / 2;
        s->bytes = malloc(s->len);
        for (size_t i = 0; ok && i < s->len; i++) {
            int hi = hexval(hex[2 * i]), lo = hexval(hex[2 * i + 1]);
            ok = hi >= 0 && lo >= 0;
            s->bytes[i] = (unsigned char)(hi << 4 | lo);
        }
        if (s->len > d->longest)
            d->longest = s->len;
    }
    fclose(f);
    if (!ok || !d->version || !d->count) {
        db_free(d);
        return NULL;
    }
    return d;
}

/* ---- scanning ---- */

enum { SCAN_CLEAN, SCAN_INFECTED, SCAN_UNREADABLE, SCAN_ABORTED };

/* Looks for every signature in the file; the names found, joined by U+0001, go to names. */
static int scan_file(const char *path, int abortable, char *names, size_t size)
{
    names[0] = 0;
    struct stat st;
    FILE *f = stat(path, &st) == 0 && S_ISREG(st.st_mode) ? fopen(path, "rb") : NULL;
    if (!f)
        return SCAN_UNREADABLE;
    pthread_rwlock_rdlock(&db_lock);
    int result = SCAN_CLEAN;
    if (!db) {
        result = SCAN_UNREADABLE;
    } else {
        size_t keep = db->longest - 1, have = 0, chunk = 65536, n;
        unsigned char *buf = malloc(chunk + keep);
        char *found = calloc(db->count, 1);
        while (result == SCAN_CLEAN && (n = fread(buf + have, 1, chunk, f)) > 0) {
            if (abortable && __atomic_load_n(&abort_scan, __ATOMIC_SEQ_CST)) {
                result = SCAN_ABORTED;
                break;
            }
            have += n;
            for (int i = 0; i < db->count; i++)
                if (!found[i] && memmem(buf, have, db->sigs[i].bytes, db->sigs[i].len))
                    found[i] = 1;
            size_t tail = have < keep ? have : keep;
            memmove(buf, buf + have - tail, tail);
            have = tail;
        }
        if (result == SCAN_CLEAN && ferror(f))
            result = SCAN_UNREADABLE;
        for (int i = 0; result == SCAN_CLEAN && i < db->count; i++)
            if (found[i] && strlen(names) + strlen(db->sigs[i].name) + 2 <= size)
                snprintf(names + strlen(names), size - strlen(names), "%s%s", names[0] ? "\001" : "",
                         db->sigs[i].name);
        if (result == SCAN_CLEAN && names[0])
            result = SCAN_INFECTED;
        free(found);
        free(buf);
    }
    pthread_rwlock_unlock(&db_lock);
    fclose(f);
    return result;
}

/* ---- detections (the lock is held by the callers) ---- */

static void quarantine_path(const struct item *it, char *out, size_t size)
{
    snprintf(out, size, "%s/" QUARANTINE_NAME "/%u", engine_dir, it->id);
}

static void store_path(char *out, size_t size)
{
    snprintf(out, size, "%s/" STORE_NAME, engine_dir);
}

/* "next N", then one line an item: "ID TIMESTAMP QUARANTINED NAMES<tab>PATH". */
static void store_save(void)
{
    char path[PATH_MAX], tmp[PATH_MAX + 8];
    store_path(path, sizeof path);
    snprintf(tmp, sizeof tmp, "%s.tmp", path);
    FILE *f = fopen(tmp, "w");
    if (!f)
        return;
    fprintf(f, "next %u\n", next_id);
    for (int i = 0; i < item_count; i++)
        fprintf(f, "%u %u %d %s\t%s\n", items[i].id, items[i].ts, items[i].quarantined, items[i].names,
                items[i].path);
    if (fclose(f) == 0)
        rename(tmp, path);
}

static void store_load(void)
{
    char path[PATH_MAX], line[sizeof(struct item) + 64];
    free(items);
    items = NULL;
    item_count = 0;
    next_id = 1;
    store_path(path, sizeof path);
    FILE *f = fopen(path, "r");
    while (f && fgets(line, sizeof line, f)) {
        line[strcspn(line, "\r\n")] = 0;
        struct item it;
        char *tab = strchr(line, '\t');
        int pos = 0;
        if (sscanf(line, "next %u", &next_id) == 1 || !tab)
            continue;
        *tab = 0;
        if (sscanf(line, "%u %u %d %n", &it.id, &it.ts, &it.quarantined, &pos) < 3 || !pos)
            continue;
        snprintf(it.names, sizeof it.names, "%s", line + pos);
        snprintf(it.path, sizeof it.path, "%s", tab + 1);
        struct item *grown = realloc(items, (item_count + 1) * sizeof *grown);
        if (!grown)
            break;
        items = grown;
        items[item_count++] = it;
        if (it.id >= next_id)
            next_id = it.id + 1;
    }
    if (f)
        fclose(f);
}

static struct item *find_item(uint32_t id, uint32_t ts, int check_ts)
{
    for (int i = 0; i < item_count; i++)
        if (items[i].id == id && (!check_ts || items[i].ts == ts))
            return &items[i];
    return NULL;
}

/* The item's file is where its state says: in the quarantine, or at its own path. */
static int nameable(const struct item *it)
{
    char path[PATH_MAX];
    if (it->quarantined)
        quarantine_path(it, path, sizeof path);
    else
        unix_path(it->path, path, sizeof path);
    return exists(path);
}

static int quarantine(struct item *it)
{
    char from[PATH_MAX], to[PATH_MAX];
    if (it->quarantined)
        return 1;
    unix_path(it->path, from, sizeof from);
    quarantine_path(it, to, sizeof to);
    if (move_file(from, to) != 0)
        return 0;
    it->quarantined = 1;
    return 1;
}

static int release(struct item *it)
{
    char from[PATH_MAX], to[PATH_MAX];
    if (!it->quarantined)
        return 1;
    quarantine_path(it, from, sizeof from);
    unix_path(it->path, to, sizeof to);
    char parent[PATH_MAX];
    snprintf(parent, sizeof parent, "%s", to);
    *strrchr(parent, '/') = 0;
    if (exists(to) || !is_dir(parent) || move_file(from, to) != 0)
        return 0;
    it->quarantined = 0;
    return 1;
}

/* A detection at path: the item not in quarantine that holds that path, or a new item, quarantined
 * at once (001 starts new list entries as quarantined). *is_new tells which. */
static struct item *record(const char *path, const char *names, int *is_new)
{
    char upath[PATH_MAX], other[PATH_MAX];
    unix_path(path, upath, sizeof upath);
    *is_new = 0;
    for (int i = 0; i < item_count; i++) {
        unix_path(items[i].path, other, sizeof other);
        if (!items[i].quarantined && strcmp(upath, other) == 0)
            return &items[i];
    }
    struct item *grown = realloc(items, (item_count + 1) * sizeof *grown);
    if (!grown)
        return NULL;
    items = grown;
    struct item *it = &items[item_count++];
    memset(it, 0, sizeof *it);
    it->id = next_id++;
    it->ts = (uint32_t)time(NULL);
    snprintf(it->names, sizeof it->names, "%s", names);
    snprintf(it->path, sizeof it->path, "%s", path);
    if (!quarantine(it) && !exists(upath)) { /* gone meanwhile (another scan took it) */
        item_count--;
        next_id--;
        return NULL;
    }
    store_save();
    *is_new = 1;
    return it;
}

static void post(void *window, unsigned int msg, uintptr_t wparam, intptr_t lparam)
{
    if (window)
        PostMessageW(window, msg, wparam, lparam);
    else
        fprintf(stderr, "fssce: message %u (%lu, %ld) not posted: no window\n", msg, (unsigned long)wparam,
                (long)lparam);
}

/* ---- real-time scanning: a thread watching the device folder with inotify ---- */

struct watch { int wd; char path[PATH_MAX]; };
static struct watch *watches;
static int watch_count;

static void realtime_scan(const char *path)
{
    char names[512];
    if (!__atomic_load_n(&realtime, __ATOMIC_SEQ_CST) || under(path, engine_dir)
        || scan_file(path, 0, names, sizeof names) != SCAN_INFECTED)
        return;
    pthread_mutex_lock(&lock);
    int is_new = 0;
    struct item *it = record(path, names, &is_new);
    uint32_t id = it ? it->id : 0, ts = it ? it->ts : 0;
    void *window = hwnd;
    pthread_mutex_unlock(&lock);
    if (is_new) /* a known item left out of quarantine was released by the user: not told again */
        post(window, WM_DETECTION_FOUND, id, ts);
}

static void watch_tree(int fd, const char *dir, int scan)
{
    if (under(dir, engine_dir))
        return;
    int wd = inotify_add_watch(fd, dir, IN_CREATE | IN_CLOSE_WRITE | IN_MOVED_TO | IN_MOVED_FROM
                                        | IN_DELETE | IN_ONLYDIR);
    struct watch *grown = wd < 0 ? NULL : realloc(watches, (watch_count + 1) * sizeof *grown);
    if (!grown)
        return;
    watches = grown;
    watches[watch_count].wd = wd;
    snprintf(watches[watch_count++].path, PATH_MAX, "%s", dir);
    DIR *d = opendir(dir);
    struct dirent *e;
    char path[PATH_MAX];
    struct stat st;
    while (d && (e = readdir(d))) {
        if (!strcmp(e->d_name, ".") || !strcmp(e->d_name, ".."))
            continue;
        snprintf(path, sizeof path, "%s/%s", dir, e->d_name);
        if (lstat(path, &st) != 0)
            continue;
        if (S_ISDIR(st.st_mode))
            watch_tree(fd, path, scan);
        else if (scan && S_ISREG(st.st_mode))
            realtime_scan(path);
    }
    if (d)
        closedir(d);
}

static void unwatch_tree(int fd, const char *dir)
{
    for (int i = watch_count - 1; i >= 0; i--)
        if (under(watches[i].path, dir)) {
            inotify_rm_watch(fd, watches[i].wd);
            watches[i] = watches[--watch_count];
        }
}

static void *watch_main(void *unused)
{
    (void)unused;
    int fd = inotify_init1(IN_NONBLOCK | IN_CLOEXEC);
    if (fd < 0)
        return NULL;
    watch_tree(fd, device_dir(), 0);
    char buf[16384] __attribute__((aligned(__alignof__(struct inotify_event))));
    char path[PATH_MAX];
    while (!__atomic_load_n(&stop_watch, __ATOMIC_SEQ_CST)) {
        struct pollfd p = { fd, POLLIN, 0 };
        if (poll(&p, 1, 200) <= 0)
            continue;
        ssize_t n = read(fd, buf, sizeof buf);
        for (char *at = buf; n > 0 && at < buf + n;) {
            struct inotify_event *ev = (struct inotify_event *)at;
            at += sizeof *ev + ev->len;
            const char *dir = NULL;
            for (int i = 0; i < watch_count && !dir; i++)
                if (watches[i].wd == ev->wd)
                    dir = watches[i].path;
            if (!dir || !ev->len)
                continue;
            snprintf(path, sizeof path, "%s/%s", dir, ev->name);
            int card = !strcmp(dir, device_dir()) && !strcmp(ev->name, CARD_NAME);
            pthread_mutex_lock(&lock);
            void *window = hwnd;
            pthread_mutex_unlock(&lock);
            if (ev->mask & IN_ISDIR) {
                if (ev->mask & (IN_CREATE | IN_MOVED_TO)) {
                    if (card)
                        post(window, WM_CARD_INSERTED, 0, 0);
                    watch_tree(fd, path, 1);
                } else if (ev->mask & (IN_DELETE | IN_MOVED_FROM)) {
                    unwatch_tree(fd, path);
                    if (card)
                        post(window, WM_CARD_REMOVED, 0, 0);
                }
            } else if (ev->mask & (IN_CLOSE_WRITE | IN_MOVED_TO)) {
                realtime_scan(path);
            }
        }
    }
    close(fd);
    free(watches);
    watches = NULL;
    watch_count = 0;
    return NULL;
}

static void stop_watcher(void)
{
    if (!watcher_started)
        return;
    __atomic_store_n(&stop_watch, 1, __ATOMIC_SEQ_CST);
    pthread_join(watcher, NULL);
    watcher_started = 0;
}

/* ---- entry points ---- */

/* #10: starts the engine on the install folder's database; the keys are not looked at.
 * 0 ready, 4 database missing or damaged. */
int fssce_10(void *window, const char *key, const char *last_key)
{
    (void)key;
    (void)last_key;
    stop_watcher();
    pthread_mutex_lock(&lock);
    find_engine_dir();
    char path[PATH_MAX];
    snprintf(path, sizeof path, "%s/" DB_NAME, engine_dir);
    struct db *loaded = db_load(path);
    pthread_rwlock_wrlock(&db_lock);
    db_free(db);
    db = loaded;
    pthread_rwlock_unlock(&db_lock);
    running = loaded != NULL;
    hwnd = window;
    if (!running) {
        pthread_mutex_unlock(&lock);
        return 4;
    }
    store_load();
    __atomic_store_n(&stop_watch, 0, __ATOMIC_SEQ_CST);
    watcher_started = pthread_create(&watcher, NULL, watch_main, NULL) == 0;
    int count = 0;
    uint32_t (*known)[2] = malloc((item_count + 1) * sizeof *known);
    for (int i = 0; known && i < item_count; i++)
        if (nameable(&items[i])) {
            known[count][0] = items[i].id;
            known[count++][1] = items[i].ts;
        }
    pthread_mutex_unlock(&lock);
    for (int i = 0; i < count; i++) /* the items it already holds, for the program's list */
        post(window, WM_DETECTION_STATUS, known[i][0], known[i][1]);
    free(known);
    return 0;
}

/* #6: stops the engine: no more watching, no more messages. */
void fssce_6(void)
{
    stop_watcher();
    pthread_mutex_lock(&lock);
    running = 0;
    hwnd = NULL;
    __atomic_store_n(&realtime, 0, __ATOMIC_SEQ_CST);
    pthread_rwlock_wrlock(&db_lock);
    db_free(db);
    db = NULL;
    pthread_rwlock_unlock(&db_lock);
    pthread_mutex_unlock(&lock);
}

/* #20: real-time scanning on or off. */
void fssce_20(int enabled)
{
    __atomic_store_n(&realtime, enabled != 0, __ATOMIC_SEQ_CST);
}

/* #3: true asks the running on-demand scan to stop; false (at each scan start) clears that. */
void fssce_3(int stop)
{
    __atomic_store_n(&abort_scan, stop != 0, __ATOMIC_SEQ_CST);
}

/* #14: scans one file. 0 = scanned (*id 0 clean, else the item id and *ts its timestamp),
 * 1 = stopped by #3, 2 = not scanned (unreadable, not a file, engine stopped). The engine's own
 * quarantine holds its files out of reach of any scan: they count as clean. */
int fssce_14(const char *path, uint32_t *id, uint32_t *ts)
{
    char upath[PATH_MAX], names[512], qdir[PATH_MAX];
    *id = *ts = 0;
    if (__atomic_load_n(&abort_scan, __ATOMIC_SEQ_CST))
        return 1;
    pthread_mutex_lock(&lock);
    int on = running;
    snprintf(qdir, sizeof qdir, "%s/" QUARANTINE_NAME, engine_dir);
    pthread_mutex_unlock(&lock);
    unix_path(path, upath, sizeof upath);
    if (!on)
        return 2;
    if (under(upath, qdir))
        return 0;
    switch (scan_file(upath, 1, names, sizeof names)) {
    case SCAN_ABORTED:
        return 1;
    case SCAN_UNREADABLE:
        return 2;
    case SCAN_CLEAN:
        return 0;
    }
    pthread_mutex_lock(&lock);
    int is_new;
    struct item *it = record(path, names, &is_new);
    if (it) {
        *id = it->id;
        *ts = it->ts;
    }
    pthread_mutex_unlock(&lock);
    return it ? 0 : 2;
}

/* #8: the item's path (at most 260 bytes) and *quarantined; false when the item is unknown or its
 * file is no longer where it should be (a removed storage card). */
int fssce_8(uint32_t id, uint32_t ts, char *name, int32_t *quarantined)
{
    *quarantined = 0;
    pthread_mutex_lock(&lock);
    struct item *it = find_item(id, ts, 1);
    int ok = it && nameable(it);
    if (ok) {
        size_t n = strlen(it->path);
        if (n > 260)
            for (n = 260; n > 0 && (it->path[n] & 0xC0) == 0x80; n--)
                ;
        memcpy(name, it->path, n);
        name[n] = 0;
        *quarantined = it->quarantined;
    }
    pthread_mutex_unlock(&lock);
    return ok;
}

/* #12: the buffer size #17 needs (bytes, terminator included); *flag is always false here. */
int fssce_12(uint32_t id, uint32_t ts, uint32_t *size, int32_t *flag)
{
    *size = 0;
    *flag = 0;
    pthread_mutex_lock(&lock);
    struct item *it = find_item(id, ts, 1);
    if (it)
        *size = (uint32_t)strlen(it->names) + 1;
    pthread_mutex_unlock(&lock);
    return it != NULL;
}

/* #17: the detection names, separated by U+0001. */
int fssce_17(uint32_t id, uint32_t ts, char *text)
{
    pthread_mutex_lock(&lock);
    struct item *it = find_item(id, ts, 1);
    if (it)
        strcpy(text, it->names);
    pthread_mutex_unlock(&lock);
    return it != NULL;
}

/* #19: action 0 quarantines the item's file, 1 releases it to its path, 2 deletes it and forgets the
 * item. True when done. */
int fssce_19(uint32_t id, int action)
{
    char path[PATH_MAX];
    pthread_mutex_lock(&lock);
    struct item *it = find_item(id, 0, 0);
    int ok = 0;
    if (it && action == 0) {
        ok = quarantine(it);
    } else if (it && action == 1) {
        ok = release(it);
    } else if (it && action == 2) {
        if (it->quarantined)
            quarantine_path(it, path, sizeof path);
        else
            unix_path(it->path, path, sizeof path);
        ok = unlink(path) == 0 || errno == ENOENT;
        if (ok)
            *it = items[--item_count];
    }
    if (ok)
        store_save();
    pthread_mutex_unlock(&lock);
    return ok;
}

/* #16: loads a new database file while running; it also becomes the install folder's database.
 * 0 done, 4 the new file is missing or damaged (the old one stays), 1 not running or not copied. */
int fssce_16(const char *file, const char *key, const char *last_key)
{
    (void)key;
    (void)last_key;
    char upath[PATH_MAX], active[PATH_MAX], tmp[PATH_MAX + 8];
    unix_path(file, upath, sizeof upath);
    struct db *loaded = db_load(upath);
    if (!loaded)
        return 4;
    pthread_mutex_lock(&lock);
    int result = 1;
    snprintf(active, sizeof active, "%s/" DB_NAME, engine_dir);
    snprintf(tmp, sizeof tmp, "%s.tmp", active);
    if (running && copy_file(upath, tmp) == 0 && rename(tmp, active) == 0) {
        pthread_rwlock_wrlock(&db_lock);
        db_free(db);
        db = loaded;
        loaded = NULL;
        pthread_rwlock_unlock(&db_lock);
        result = 0;
    } else if (running) {
        unlink(tmp);
    }
    pthread_mutex_unlock(&lock);
    db_free(loaded);
    return result;
}

/* #1: engine version epoch.major.minor, and the loaded database's version (0 when none). */
void fssce_1(uint32_t *epoch, uint32_t *major, uint32_t *minor, uint32_t *db_version)
{
    *epoch = ENGINE_EPOCH;
    *major = ENGINE_MAJOR;
    *minor = ENGINE_MINOR;
    pthread_rwlock_rdlock(&db_lock);
    *db_version = db ? (uint32_t)db->version : 0;
    pthread_rwlock_unlock(&db_lock);
}
