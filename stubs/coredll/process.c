/* Stand-in for the Windows Mobile process calls (coredll): ShellExecuteEx and CreateProcess start
 * a .exe with `mono` (its arguments passed on, the environment inherited) and give a process
 * handle that WaitForSingleObject waits on; OpenProcess. As the device's
 * system folder is searched by every program, the folder of this library (where the shared
 * stand-in assembly lies too) is put first on the started program's MONO_PATH and
 * LD_LIBRARY_PATH. ShellExecuteEx on a URL or any other document does not open it, nor a program
 * that is not there: the request is recorded in DEVICE_DIR/shell.log and on standard error. */
#define _GNU_SOURCE
#include "kernel.h"
#include "device.h"

#include <dlfcn.h>
#include <errno.h>
#include <libgen.h>
#include <signal.h>
#include <spawn.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <sys/wait.h>
#include <unistd.h>

#define SEE_MASK_NOCLOSEPROCESS 0x40

extern char **environ;

struct shell_execute_info {
    uint32_t cbSize, fMask;
    void *hwnd;
    const uint16_t *lpVerb, *lpFile, *lpParameters, *lpDirectory;
    int nShow;
    void *hInstApp, *lpIDList;
    const uint16_t *lpClass;
    void *hkeyClass;
    uint32_t dwHotKey;
    void *hIcon, *hProcess;
};

struct process_information {
    void *hProcess, *hThread;
    uint32_t dwProcessId, dwThreadId;
};

static void destroy_process(struct object *o)
{
    free(o);
}

static struct process *new_process(pid_t pid, int child)
{
    struct process *p = calloc(1, sizeof *p);
    p->obj.kind = K_PROCESS;
    p->obj.destroy = destroy_process;
    p->pid = pid;
    p->child = child;
    return p;
}

static void *reap(void *arg)
{
    struct process *p = arg;
    int status = 0;
    while (waitpid(p->pid, &status, 0) < 0 && errno == EINTR)
        ;
    pthread_mutex_lock(&kernel_lock);
    p->ended = 1;
    kernel_wake();
    kernel_release(&p->obj);
    pthread_mutex_unlock(&kernel_lock);
    return NULL;
}

/* Splits a command line the Windows way (blanks separate, double quotes group) into argv. */
static int split(const char *line, char **argv, int max)
{
    int n = 0;
    const char *p = line ? line : "";
    while (n < max) {
        while (*p == ' ' || *p == '\t')
            p++;
        if (!*p)
            break;
        char *arg = malloc(strlen(p) + 1), *o = arg;
        int quoted = 0;
        for (; *p && (quoted || (*p != ' ' && *p != '\t')); p++) {
            if (*p == '\\' && p[1] == '"')
                *o++ = *++p;
            else if (*p == '"')
                quoted = !quoted;
            else
                *o++ = *p;
        }
        *o = 0;
        argv[n++] = arg;
    }
    return n;
}

static int is_exe(const char *path)
{
    size_t n = strlen(path);
    return n > 4 && !strcasecmp(path + n - 4, ".exe");
}

/* A device path as a path here: as given, or in the Windows folder as the device searches. */
static char *resolve(const char *name, const char *dir)
{
    char buf[8192];
    char *path = device_unix_path(strdup(name));
    if (path[0] != '/' && dir && *dir) {
        snprintf(buf, sizeof buf, "%s/%s", dir, path);
        free(path);
        path = device_unix_path(strdup(buf));
    }
    if (access(path, R_OK) != 0 && !strchr(path, '/')) {
        char windows[4096];
        snprintf(buf, sizeof buf, "%s/%s", device_subdir("Windows", windows, sizeof windows), path);
        free(path);
        path = strdup(buf);
    }
    return path;
}

/* The environment of this process with DIR put first on MONO_PATH and LD_LIBRARY_PATH. */
static char **child_environment(const char *dir, char *extra[2])
{
    static const char *vars[2] = {"MONO_PATH", "LD_LIBRARY_PATH"};
    size_t n = 0;
    while (environ[n])
        n++;
    char **env = calloc(n + 3, sizeof *env);
    size_t m = 0;
    for (size_t i = 0; i < n; i++)
        if (strncmp(environ[i], "MONO_PATH=", 10) && strncmp(environ[i], "LD_LIBRARY_PATH=", 16))
            env[m++] = environ[i];
    for (int v = 0; v < 2; v++) {
        const char *old = getenv(vars[v]);
        size_t len = strlen(vars[v]) + strlen(dir) + (old ? strlen(old) : 0) + 3;
        extra[v] = malloc(len);
        snprintf(extra[v], len, "%s=%s%s%s", vars[v], dir, old && *old ? ":" : "", old && *old ? old : "");
        env[m++] = extra[v];
    }
    return env;
}

/* Starts `mono path args...`; returns the process with two references: its reaper's and the
 * caller's, which the caller drops (kernel_lock held) once it has made its handles. */
static struct process *start(const char *path, const char *args)
{
    char *argv[66] = {"mono", (char *)path};
    int n = split(args, argv + 2, 63);
    pid_t pid;
    Dl_info self;
    char lib[4096] = ".", *extra[2];
    if (dladdr((void *)start, &self) && self.dli_fname)
        snprintf(lib, sizeof lib, "%s", self.dli_fname);
    char **env = child_environment(dirname(lib), extra);
    int rc = posix_spawnp(&pid, "mono", NULL, NULL, argv, env);
    for (int i = 2; i < n + 2; i++)
        free(argv[i]);
    free(extra[0]);
    free(extra[1]);
    free(env);
    if (rc != 0) {
        errno = ERROR_FILE_NOT_FOUND;
        return NULL;
    }
    struct process *p = new_process(pid, 1);
    pthread_t t;
    pthread_attr_t a;
    pthread_attr_init(&a);
    pthread_attr_setdetachstate(&a, PTHREAD_CREATE_DETACHED);
    p->obj.refs = 2;
    pthread_create(&t, &a, reap, p);
    pthread_attr_destroy(&a);
    return p;
}

int ShellExecuteEx(struct shell_execute_info *info)
{
    if (!info || !info->lpFile) {
        errno = ERROR_INVALID_PARAMETER;
        return 0;
    }
    int has_inst = info->cbSize >= offsetof(struct shell_execute_info, lpIDList);
    int has_process = info->cbSize >= sizeof *info;
    char *file = utf16_to_utf8(info->lpFile), *params = utf16_to_utf8(info->lpParameters),
         *dir = utf16_to_utf8(info->lpDirectory), *f = file;
    size_t n = strlen(f);
    if (n >= 2 && f[0] == '"' && f[n - 1] == '"') {
        f[n - 1] = 0;
        f++;
    }
    int ok = 1;
    void *h = NULL;
    if (strstr(f, "://") || !strncasecmp(f, "mailto:", 7) || !is_exe(f)) {
        device_record("shell.log", "ShellExecuteEx: not opened: %s%s%s%s%s", f,
                      params ? " " : "", params ? params : "", dir ? " in " : "", dir ? dir : "");
    } else {
        char *path = resolve(f, dir);
        struct process *p = access(path, R_OK) == 0 ? start(path, params) : NULL;
        free(path);
        if (!p) {
            /* A program of the device that is not here (its package installer among them). */
            device_record("shell.log", "ShellExecuteEx: not started: %s%s%s", f, params ? " " : "", params ? params : "");
            errno = ERROR_FILE_NOT_FOUND;
            ok = 0;
        } else {
            pthread_mutex_lock(&kernel_lock);
            if (info->fMask & SEE_MASK_NOCLOSEPROCESS)
                h = kernel_new_handle(&p->obj);
            kernel_release(&p->obj);
            pthread_mutex_unlock(&kernel_lock);
        }
    }
    if (has_inst)
        info->hInstApp = (void *)(uintptr_t)(ok ? 42 : 2);
    if (has_process)
        info->hProcess = h;
    free(file);
    free(params);
    free(dir);
    return ok;
}

int CreateProcess(const char *image, const char *command_line, void *process_attributes,
                  void *thread_attributes, int inherit_handles, unsigned flags, void *environment,
                  void *current_directory, void *startup_info, struct process_information *pi)
{
    (void)process_attributes, (void)thread_attributes, (void)inherit_handles, (void)flags;
    (void)environment, (void)current_directory, (void)startup_info;
    char *argv0[1] = {NULL};
    const char *args = command_line;
    if (!image || !*image) {
        /* No image name: the first word of the command line is the program. */
        const char *p = command_line ? command_line : "";
        split(p, argv0, 1);
        while (*p == ' ')
            p++;
        for (int quoted = 0; *p && (quoted || *p != ' '); p++)
            quoted ^= *p == '"';
        args = p;
        image = argv0[0] ? argv0[0] : "";
    }
    char *path = resolve(image, NULL);
    struct process *p = is_exe(path) && access(path, R_OK) == 0 ? start(path, args) : NULL;
    free(path);
    free(argv0[0]);
    if (!p) {
        errno = ERROR_FILE_NOT_FOUND;
        return 0;
    }
    pthread_mutex_lock(&kernel_lock);
    void *hp = kernel_new_handle(&p->obj), *ht = kernel_new_handle(&p->obj);
    if (pi) {
        pi->hProcess = hp;
        pi->hThread = ht;
        pi->dwProcessId = pi->dwThreadId = (uint32_t)p->pid;
    }
    kernel_release(&p->obj);
    pthread_mutex_unlock(&kernel_lock);
    return 1;
}

void *OpenProcess(unsigned access_flags, int inherit, unsigned pid)
{
    (void)access_flags, (void)inherit;
    if (!pid || (kill((pid_t)pid, 0) != 0 && errno != EPERM)) {
        errno = ERROR_INVALID_PARAMETER;
        return NULL;
    }
    struct process *p = new_process((pid_t)pid, 0);
    pthread_mutex_lock(&kernel_lock);
    void *h = kernel_new_handle(&p->obj);
    pthread_mutex_unlock(&kernel_lock);
    if (!h)
        free(p);
    return h;
}
