/*
 * Stand-in for the modem lines (DTR, RTS, ...) of the gun's USB serial line, which a pseudo-terminal lacks.
 * Loaded with LD_PRELOAD, it lets ioctl TIOCMGET, TIOCMSET, TIOCMBIS and TIOCMBIC succeed on a terminal
 * where the real call fails with ENOTTY, keeping the lines' state, so that Mono's SerialPort opens a
 * pseudo-terminal with DtrEnable and RtsEnable.
 */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <stdarg.h>
#include <sys/ioctl.h>
#include <unistd.h>

static int ModemLines = TIOCM_DSR | TIOCM_CTS | TIOCM_CD;

int ioctl(int fd, unsigned long request, ...)
{
    static int (*RealIoctl)(int, unsigned long, ...);
    va_list Arguments;
    va_start(Arguments, request);
    void *Argument = va_arg(Arguments, void *);
    va_end(Arguments);
    if (!RealIoctl) RealIoctl = (int (*)(int, unsigned long, ...))dlsym(RTLD_NEXT, "ioctl");
    int Result = RealIoctl(fd, request, Argument);
    if (Result != -1 || errno != ENOTTY || !isatty(fd)) return Result;
    switch (request)
    {
    case TIOCMGET:
        *(int *)Argument = ModemLines;
        return 0;
    case TIOCMSET:
        ModemLines = *(int *)Argument;
        return 0;
    case TIOCMBIS:
        ModemLines |= *(int *)Argument;
        return 0;
    case TIOCMBIC:
        ModemLines &= ~*(int *)Argument;
        return 0;
    }
    return Result;
}
