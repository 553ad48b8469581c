/* Stand-in for the window manager of the Windows Mobile device (coredll): windows, their titles and
 * messages. Only managed code can reach Mono's windows, so these calls go to the stand-in assembly
 * Microsoft.WindowsCE.Forms (DeviceWindows.cs), which registers one entry point here. Between
 * processes: a titled window is listed in <device>/windows/<hwnd> as "pid title", and each process
 * reads datagrams (a send, a post, a reply) on the abstract socket "coredll-win-<pid>". */
#define _GNU_SOURCE
#include <dirent.h>
#include <dlfcn.h>
#include <errno.h>
#include <signal.h>
#include <stddef.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/socket.h>
#include <sys/un.h>
#include <unistd.h>

#include "device.h"
#include "kernel.h"

/* The calls of DeviceWindows.Call (same numbers there) and the packet kinds. */
enum { FN_SEND = 1, FN_POST, FN_GET, FN_PEEK, FN_TRANSLATE, FN_DISPATCH, FN_QUIT, FN_SETTEXT, FN_SHOW,
       FN_MOVE, FN_ACTIVE, FN_GETWINDOW, FN_CAPTURE, FN_FOREGROUND, FN_ISLOCAL };
enum { PKT_SEND = 1, PKT_POST, PKT_REPLY };

struct packet {
    int32_t kind, from_pid;
    int64_t call_id, hwnd;
    int32_t msg, pad;
    int64_t wparam, lparam, result;
};

typedef intptr_t (*call_fn)(int, intptr_t, intptr_t, intptr_t, intptr_t, intptr_t, intptr_t);
static call_fn managed;
static int sock = -1;

static void *mono(const char *name) { return dlsym(RTLD_DEFAULT, name); }

/* Is this thread one that Mono knows? */
static int mono_thread(void)
{
    void *(*domain_get)(void) = mono("mono_domain_get");
    return domain_get && domain_get();
}

/* The managed side registers itself on its first use; when these calls come first, run its Init. */
static int ensure(void)
{
    void *(*domain_get)(void) = mono("mono_domain_get");
    void *(*name_new)(const char *) = mono("mono_assembly_name_new");
    void *(*loaded)(void *) = mono("mono_assembly_loaded");
    void *(*open)(void *, const char *) = mono("mono_domain_assembly_open");
    void *(*image)(void *) = mono("mono_assembly_get_image");
    void *(*klass)(void *, const char *, const char *) = mono("mono_class_from_name");
    void *(*method)(void *, const char *, int) = mono("mono_class_get_method_from_name");
    void *(*invoke)(void *, void *, void **, void **) = mono("mono_runtime_invoke");
    void *domain, *assembly, *cls, *init, *exc = NULL;
    Dl_info self;
    char path[4096], *slash;

    if (managed)
        return 1;
    if (!domain_get || !name_new || !loaded || !open || !image || !klass || !method || !invoke || !(domain = domain_get()))
        return 0;
    assembly = loaded(name_new("Microsoft.WindowsCE.Forms"));
    if (!assembly && dladdr((void *)ensure, &self) && self.dli_fname) {
        snprintf(path, sizeof path, "%s", self.dli_fname);
        slash = strrchr(path, '/');
        snprintf(slash ? slash + 1 : path, sizeof path - (slash ? slash + 1 - path : 0), "Microsoft.WindowsCE.Forms.dll");
        assembly = open(domain, path);
    }
    cls = assembly ? klass(image(assembly), "Microsoft.WindowsCE.Forms", "DeviceWindows") : NULL;
    init = cls ? method(cls, "Init", 0) : NULL;
    if (init)
        invoke(init, NULL, NULL, &exc);
    return managed != NULL;
}

#define CALL(fn, a, b, c, d, e, f) (ensure() ? managed(fn, (intptr_t)(a), (intptr_t)(b), (intptr_t)(c), \
                                                       (intptr_t)(d), (intptr_t)(e), (intptr_t)(f)) : 0)

/* WPARAM and LPARAM are 32 bits on the device; the code passes them as uint or IntPtr. */
static intptr_t param(uint32_t v) { return (intptr_t)(int32_t)v; }

static socklen_t address(int pid, struct sockaddr_un *a)
{
    memset(a, 0, sizeof *a);
    a->sun_family = AF_UNIX;
    return offsetof(struct sockaddr_un, sun_path) + 1 +
           snprintf(a->sun_path + 1, sizeof a->sun_path - 1, "coredll-win-%d", pid);
}

/* For DeviceWindows: its entry point, and this process's socket. */
int coredll_win_init(call_fn fn)
{
    struct sockaddr_un a;
    socklen_t len = address(getpid(), &a);

    managed = fn;
    if (sock >= 0)
        return 0;
    sock = socket(AF_UNIX, SOCK_DGRAM | SOCK_CLOEXEC, 0);
    return sock >= 0 && bind(sock, (struct sockaddr *)&a, len) == 0 ? 0 : -1;
}

/* 0: a packet; 1: interrupted (Mono may be stopping the thread), call again; -1: no socket. */
int coredll_win_recv(struct packet *p)
{
    ssize_t n = recv(sock, p, sizeof *p, 0);
    return n == (ssize_t)sizeof *p ? 0 : n < 0 && errno != EINTR ? -1 : 1;
}

int coredll_win_send(int pid, const struct packet *p)
{
    struct sockaddr_un a;
    socklen_t len = address(pid, &a);
    return sock >= 0 && sendto(sock, p, sizeof *p, 0, (struct sockaddr *)&a, len) == (ssize_t)sizeof *p ? 0 : -1;
}

static char *entry(void *hwnd, char *buf, size_t size)
{
    char dir[4096];
    snprintf(buf, size, "%s/%lx", device_subdir("windows", dir, sizeof dir), (unsigned long)(uintptr_t)hwnd);
    return buf;
}

void coredll_win_register(void *hwnd, const char *title)
{
    char path[4200], tmp[4300];
    FILE *f;

    snprintf(tmp, sizeof tmp, "%s.%d", entry(hwnd, path, sizeof path), getpid());
    if (!(f = fopen(tmp, "w")))
        return;
    fprintf(f, "%d %s", getpid(), title);
    fclose(f);
    rename(tmp, path);
}

void coredll_win_unregister(void *hwnd)
{
    char path[4200];
    unlink(entry(hwnd, path, sizeof path));
}

/* The process of a listed window (0: not listed, or its process is gone) and its title. */
static int lookup(const char *path, char *title, size_t size)
{
    FILE *f = fopen(path, "r");
    int pid = 0;
    size_t n;

    if (!f)
        return 0;
    if (fscanf(f, "%d", &pid) != 1)
        pid = 0;
    if (title) {
        fgetc(f);
        n = fread(title, 1, size - 1, f);
        title[n] = 0;
    }
    fclose(f);
    if (pid > 0 && kill(pid, 0) != 0 && errno == ESRCH) {
        unlink(path);
        pid = 0;
    }
    return pid;
}

int coredll_win_owner(void *hwnd)
{
    char path[4200];
    return hwnd ? lookup(entry(hwnd, path, sizeof path), NULL, 0) : 0;
}

static void *find(const char *title)
{
    char dir[4096], path[4400], name[1024], *end;
    DIR *d;
    struct dirent *e;
    unsigned long h;
    void *found = NULL;

    if (!title || !(d = opendir(device_subdir("windows", dir, sizeof dir))))
        return NULL;
    while (!found && (e = readdir(d))) {
        h = strtoul(e->d_name, &end, 16);
        snprintf(path, sizeof path, "%s/%s", dir, e->d_name);
        if (h && !*end && lookup(path, name, sizeof name) && strcmp(name, title) == 0)
            found = (void *)(uintptr_t)h;
    }
    closedir(d);
    return found;
}

/* The device's window functions. */
void *FindWindow(const char *cls, const char *title) { (void)cls; return find(title); }

void *FindWindowW(const char *cls, const uint16_t *title)
{
    char *t = utf16_to_utf8(title);
    void *h = find(t);
    (void)cls;
    free(t);
    return h;
}

int GetWindowThreadProcessId(void *hwnd, uint32_t *pid)
{
    int owner = coredll_win_owner(hwnd);
    if (!owner && CALL(FN_ISLOCAL, hwnd, 0, 0, 0, 0, 0))
        owner = getpid();
    if (pid)
        *pid = owner;
    return owner;   /* the thread id: the process id stands in */
}

int SendMessage(void *hwnd, uint32_t msg, uint32_t wparam, uint32_t lparam)
{
    return (int)CALL(FN_SEND, hwnd, msg, param(wparam), param(lparam), 0, 0);
}

int PostMessage(void *hwnd, uint32_t msg, uint32_t wparam, uint32_t lparam)
{
    return CALL(FN_POST, hwnd, msg, param(wparam), param(lparam), 0, 0) != 0;
}

/* For native callers (the scan engine stand-in), with full-width parameters. A thread that Mono
 * does not know posts through this process's socket, so that the listener queues it. */
int PostMessageW(void *hwnd, unsigned msg, uintptr_t wparam, intptr_t lparam)
{
    struct packet p = { PKT_POST, getpid(), 0, (int64_t)(intptr_t)hwnd, (int32_t)msg, 0, (int64_t)wparam, lparam, 0 };
    if (mono_thread())
        return CALL(FN_POST, hwnd, msg, wparam, lparam, 0, 0) != 0;
    return coredll_win_send(getpid(), &p) == 0;
}

intptr_t SendMessageW(void *hwnd, unsigned msg, uintptr_t wparam, intptr_t lparam)
{
    void *(*root)(void) = mono("mono_get_root_domain");
    void *(*attach)(void *) = mono("mono_thread_attach");
    if (!mono_thread() && root && attach)
        attach(root());
    return CALL(FN_SEND, hwnd, msg, wparam, lparam, 0, 0);
}

int GetMessageW(void *msg, void *hwnd, unsigned min, unsigned max) { return (int)CALL(FN_GET, msg, hwnd, min, max, 0, 0); }
int GetMessage(void *msg, void *hwnd, unsigned min, unsigned max) { return GetMessageW(msg, hwnd, min, max); }
int PeekMessage(void *msg, void *hwnd, unsigned min, unsigned max, unsigned flags) { return (int)CALL(FN_PEEK, msg, flags, hwnd, min, max, 0); }
int PeekMessageW(void *msg, void *hwnd, unsigned min, unsigned max, unsigned flags) { return PeekMessage(msg, hwnd, min, max, flags); }
int TranslateMessage(const void *msg) { return (int)CALL(FN_TRANSLATE, msg, 0, 0, 0, 0, 0); }
intptr_t DispatchMessage(const void *msg) { return CALL(FN_DISPATCH, msg, 0, 0, 0, 0, 0); }
intptr_t DispatchMessageW(const void *msg) { return DispatchMessage(msg); }
void PostQuitMessage(int code) { CALL(FN_QUIT, code, 0, 0, 0, 0, 0); }
int SetWindowText(void *hwnd, const char *text) { return (int)CALL(FN_SETTEXT, hwnd, text, 0, 0, 0, 0); }

int SetWindowTextW(void *hwnd, const uint16_t *text)
{
    char *t = utf16_to_utf8(text);
    int r = SetWindowText(hwnd, t ? t : "");
    free(t);
    return r;
}

void *ShowWindow(void *hwnd, int cmd) { return (void *)CALL(FN_SHOW, hwnd, cmd, 0, 0, 0, 0); }
int MoveWindow(void *hwnd, int x, int y, int w, int h, int repaint) { (void)repaint; return (int)CALL(FN_MOVE, hwnd, x, y, w, h, 0); }
void *GetActiveWindow(void) { return (void *)CALL(FN_ACTIVE, 0, 0, 0, 0, 0, 0); }
void *GetWindow(void *hwnd, int cmd) { return (void *)CALL(FN_GETWINDOW, hwnd, cmd, 0, 0, 0, 0); }
void *GetCapture(void) { return (void *)CALL(FN_CAPTURE, 0, 0, 0, 0, 0, 0); }
int SetForegroundWindow(void *hwnd) { return (int)CALL(FN_FOREGROUND, hwnd, 0, 0, 0, 0, 0); }
int BringWindowToTop(void *hwnd) { return SetForegroundWindow(hwnd); }
