/* LD_PRELOAD stand-in for a serial line's modem-control lines (DTR, RTS, ...),
   which a pseudo-terminal lacks. When the real ioctl fails with ENOTTY for
   TIOCMGET, TIOCMSET, TIOCMBIS or TIOCMBIC, the call is answered from a stored
   line state instead, so that opening a pty as a serial port succeeds. */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <stdarg.h>
#include <stddef.h>
#include <sys/ioctl.h>

typedef int (*ioctl_fn)(int, unsigned long, void *);

static int modem_lines = TIOCM_DTR | TIOCM_RTS;

int ioctl(int fd, unsigned long request, ...)
{
    static ioctl_fn real_ioctl;
    va_list ap;
    void *arg;
    int *bits;
    int saved_errno;
    int result;

    va_start(ap, request);
    arg = va_arg(ap, void *);
    va_end(ap);

    if (real_ioctl == NULL)
    {
        real_ioctl = (ioctl_fn)dlsym(RTLD_NEXT, "ioctl");
        if (real_ioctl == NULL)
        {
            errno = ENOSYS;
            return -1;
        }
    }

    saved_errno = errno;
    result = real_ioctl(fd, request, arg);
    if (result != -1 || errno != ENOTTY || arg == NULL)
    {
        return result;
    }

    bits = (int *)arg;
    switch (request)
    {
    case TIOCMGET:
        *bits = modem_lines;
        break;
    case TIOCMSET:
        modem_lines = *bits;
        break;
    case TIOCMBIS:
        modem_lines |= *bits;
        break;
    case TIOCMBIC:
        modem_lines &= ~*bits;
        break;
    default:
        return result;
    }
    errno = saved_errno;
    return 0;
}
