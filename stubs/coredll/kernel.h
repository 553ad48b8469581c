/* Stand-in for the Windows Mobile kernel objects (coredll): the handle table shared by the
 * stand-in's files (events, processes, registry keys, crypto objects, connections, lines,
 * notifications, file searches), waits on handles, and the identity and record files of the
 * device folder. */
#ifndef KERNEL_H
#define KERNEL_H

#include <pthread.h>
#include <stddef.h>
#include <stdint.h>
#include <sys/types.h>

#define WAIT_OBJECT_0 0u
#define WAIT_TIMEOUT 258u
#define WAIT_FAILED 0xFFFFFFFFu
#define INFINITE 0xFFFFFFFFu
#define ERROR_FILE_NOT_FOUND 2
#define ERROR_INVALID_HANDLE 6
#define ERROR_INVALID_PARAMETER 87
#define ERROR_INSUFFICIENT_BUFFER 122
#define ERROR_ALREADY_EXISTS 183
#define ERROR_MORE_DATA 234

enum kind { K_EVENT = 1, K_PROCESS, K_REGKEY, K_CRYPT, K_CONN, K_LINE, K_NOTIFY, K_FIND };

/* An object behind one or more handles; destroy (which frees it) runs when the last reference goes. */
struct object {
    enum kind kind;
    int refs;
    void (*destroy)(struct object *);
};

struct event {
    struct object obj;
    int manual, signalled;
    unsigned waiters, pulse_gen, pulse_tokens;
    char *name;   /* named events: the name, and the lock file that tells other processes */
    int lock_fd;
    struct event *next;
};

struct process {
    struct object obj;
    pid_t pid;
    int child, ended;
};

/* One lock guards the handle table and every object's state; waits sleep on one condition. */
extern pthread_mutex_t kernel_lock;
void kernel_wake(void);                        /* wakes every wait; lock held */

void *kernel_new_handle(struct object *o);     /* takes a reference; NULL when the table is full */
struct object *kernel_get(void *h, int kind);  /* the live object, of that kind (0: any), or NULL */
int kernel_close(void *h, int kind);           /* drops the handle; 0 when it was not live */
void kernel_release(struct object *o);         /* drops a reference */
struct event *kernel_new_event(int manual, int initial);
void kernel_set_event(struct event *e);
struct event *kernel_find_named_event(const char *name);

/* WaitForMultipleObjects with an extra wake-up (call it without kernel_lock): when wake(arg),
 * asked with kernel_lock held, is non-zero the wait returns WAIT_OBJECT_0 + count. For a wait
 * that must also wake on messages, the message side calls kernel_wake() (with kernel_lock held)
 * when one arrives. */
unsigned kernel_wait(unsigned count, void *const *handles, int all, unsigned ms,
                     int (*wake)(void *), void *arg);

/* Reads KEY from the device folder's identity file (made with defaults when missing). */
void device_identity(const char *key, char *buf, size_t size);
/* Appends a line to a record file in the device folder and says it on standard error. */
void device_record(const char *file, const char *fmt, ...);

/* UTF-16 <-> UTF-8. */
char *utf16_to_utf8(const uint16_t *s);        /* malloc'd; NULL for NULL */
size_t utf8_to_utf16(const char *s, uint16_t *out, size_t max); /* units written, NUL included */

#endif
