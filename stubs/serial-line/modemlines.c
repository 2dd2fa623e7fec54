/*
 * Stand-in for the modem-control lines of a serial port, for tests on Linux only.
 *
 * The sensor's serial line is replaced by a pair of pseudo-terminals linked by socat. Mono's
 * SerialPort reads and sets the modem lines (DTR, RTS, ...) with ioctl when it opens a port, and
 * a pseudo-terminal has no such lines, so the call fails with ENOTTY or EINVAL and Open throws.
 * Preloaded with LD_PRELOAD, this library lets those four requests succeed where the real call
 * fails that way (TIOCMGET then reads no line set) and passes every other call through.
 */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <stdarg.h>
#include <sys/ioctl.h>

int ioctl(int fd, unsigned long request, ...)
{
    static int (*real_ioctl)(int, unsigned long, ...);
    va_list args;
    void *arg;
    int result;

    va_start(args, request);
    arg = va_arg(args, void *);
    va_end(args);

    if (!real_ioctl)
        real_ioctl = (int (*)(int, unsigned long, ...))dlsym(RTLD_NEXT, "ioctl");

    result = real_ioctl(fd, request, arg);
    if (result == -1 && (errno == ENOTTY || errno == EINVAL))
    {
        switch (request)
        {
        case TIOCMGET:
            *(int *)arg = 0;
            return 0;
        case TIOCMSET:
        case TIOCMBIS:
        case TIOCMBIC:
            return 0;
        }
    }
    return result;
}
