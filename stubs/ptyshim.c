/*
 * Stand-in help for the radio modules' serial ports, not part of the program: preloaded
 * (LD_PRELOAD), it lets Mono's SerialPort open a pseudo-terminal. A pty answers the modem-line
 * ioctls TIOCMGET, TIOCMBIS, TIOCMBIC and TIOCMSET with ENOTTY; where the real call fails so,
 * this answers success instead, and TIOCMGET reports no lines set.
 */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <stdarg.h>
#include <sys/ioctl.h>

int ioctl(int fd, unsigned long request, ...)
{
    static int (*real_ioctl)(int, unsigned long, void *);
    va_list ap;
    void *arg;
    int r;

    va_start(ap, request);
    arg = va_arg(ap, void *);
    va_end(ap);
    if (!real_ioctl)
        real_ioctl = (int (*)(int, unsigned long, void *))dlsym(RTLD_NEXT, "ioctl");
    r = real_ioctl(fd, request, arg);
    if (r == -1 && errno == ENOTTY && (request == TIOCMGET || request == TIOCMBIS || request == TIOCMBIC || request == TIOCMSET))
    {
        if (request == TIOCMGET)
            *(int *)arg = 0;
        r = 0;
    }
    return r;
}
