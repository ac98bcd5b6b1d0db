/* Stand-in for a USB serial port's modem lines, loaded with LD_PRELOAD: a pseudo-terminal has no modem lines,
   so the kernel refuses TIOCMBIS, TIOCMBIC, TIOCMGET and TIOCMSET on it. Where it does, this keeps the lines
   in a variable and the call succeeds; every other call goes through unchanged. */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <stdarg.h>
#include <sys/ioctl.h>

static int lines;

int ioctl(int fd, unsigned long request, ...)
{
    static int (*real_ioctl)(int, unsigned long, void *);
    va_list args;
    va_start(args, request);
    int *arg = va_arg(args, int *);
    va_end(args);
    if (!real_ioctl)
        real_ioctl = (int (*)(int, unsigned long, void *))dlsym(RTLD_NEXT, "ioctl");
    int result = real_ioctl(fd, request, arg);
    if (result != -1 || (errno != ENOTTY && errno != EINVAL))
        return result;
    switch (request) {
    case TIOCMBIS: lines |= *arg; return 0;
    case TIOCMBIC: lines &= ~*arg; return 0;
    case TIOCMSET: lines = *arg; return 0;
    case TIOCMGET: *arg = lines; return 0;
    }
    return result;
}
