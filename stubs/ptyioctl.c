/* Stand-in for a serial cable's modem lines, loaded with LD_PRELOAD. A pseudo-terminal has no
 * modem lines and refuses TIOCMGET and TIOCMSET, which Mono's SerialPort.Open always calls. On a
 * pseudo-terminal this answers them as a null-modem cable to a live device would: the lines this
 * end sets are kept, and the other end's DTR and RTS show here as DSR, CD and CTS. */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <stdarg.h>
#include <string.h>
#include <sys/ioctl.h>
#include <unistd.h>

static int lines[1024];

static int is_pty(int fd)
{
    char name[64];
    return ttyname_r(fd, name, sizeof name) == 0 && strncmp(name, "/dev/pts/", 9) == 0;
}

int ioctl(int fd, unsigned long request, ...)
{
    static int (*real_ioctl)(int, unsigned long, void *);
    va_list ap;
    va_start(ap, request);
    void *arg = va_arg(ap, void *);
    va_end(ap);
    if (!real_ioctl) real_ioctl = (int (*)(int, unsigned long, void *))dlsym(RTLD_NEXT, "ioctl");
    int result = real_ioctl(fd, request, arg);
    if (result == -1 && errno == ENOTTY && fd >= 0 && fd < 1024
        && (request == TIOCMGET || request == TIOCMSET) && is_pty(fd)) {
        if (request == TIOCMSET) lines[fd] = *(int *)arg & (TIOCM_DTR | TIOCM_RTS);
        else *(int *)arg = lines[fd] | TIOCM_DSR | TIOCM_CD | TIOCM_CTS;
        return 0;
    }
    return result;
}
