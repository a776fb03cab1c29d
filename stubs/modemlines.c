/*
 * Stand-in for the modem lines of a serial adapter (stub, not part of the program).
 * Loaded with LD_PRELOAD, it lets Mono's SerialPort open a pseudo-terminal: where a
 * TIOCM* request (DTR/RTS, line status) fails with ENOTTY, it answers 0 instead, with
 * no line set for TIOCMGET. Every other call goes to the real ioctl unchanged.
 */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <stdarg.h>
#include <sys/ioctl.h>

int ioctl(int fd, unsigned long request, ...)
{
    static int (*real_ioctl)(int, unsigned long, ...);
    va_list ap;
    void *arg;
    int r;

    va_start(ap, request);
    arg = va_arg(ap, void *);
    va_end(ap);
    if (!real_ioctl)
        real_ioctl = (int (*)(int, unsigned long, ...))dlsym(RTLD_NEXT, "ioctl");
    r = real_ioctl(fd, request, arg);
    if (r == -1 && errno == ENOTTY
        && (request == TIOCMGET || request == TIOCMSET || request == TIOCMBIS || request == TIOCMBIC)) {
        if (request == TIOCMGET && arg)
            *(int *)arg = 0;
        return 0;
    }
    return r;
}
