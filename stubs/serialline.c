/*
 * Stand-in for a serial adapter's driver, loaded with LD_PRELOAD in front of the program when its
 * port is a pseudo-terminal made by stubs/sensor.py. A pseudo-terminal has no modem lines and
 * keeps no 7E1 line settings, so Mono's SerialPort.Open() fails on it. Here the modem-line ioctls
 * succeed (no line is up), tcsetattr sets the line without reading it back and keeps the c_cflag
 * it was given, and tcgetattr reports that c_cflag, as a real adapter would.
 * Built with gcc by stubs/run and tests/run.
 */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <stdarg.h>
#include <sys/ioctl.h>
#include <termios.h>

#define MAX_FD 1024

static tcflag_t stored_cflag[MAX_FD];
static char stored[MAX_FD];

int ioctl(int fd, unsigned long request, ...)
{
    static int (*real_ioctl)(int, unsigned long, ...);
    va_list ap;
    void *arg;

    va_start(ap, request);
    arg = va_arg(ap, void *);
    va_end(ap);
    if (!real_ioctl)
        real_ioctl = (int (*)(int, unsigned long, ...))dlsym(RTLD_NEXT, "ioctl");

    switch (request) {
    case TIOCMGET:
        *(int *)arg = 0;
        return 0;
    case TIOCMSET:
    case TIOCMBIS:
    case TIOCMBIC:
        return 0;
    }
    return real_ioctl(fd, request, arg);
}

int tcsetattr(int fd, int optional_actions, const struct termios *termios_p)
{
    static const unsigned long requests[] = { TCSETS, TCSETSW, TCSETSF };

    if (optional_actions < TCSANOW || optional_actions > TCSAFLUSH) {
        errno = EINVAL;
        return -1;
    }
    if (fd >= 0 && fd < MAX_FD) {
        stored_cflag[fd] = termios_p->c_cflag;
        stored[fd] = 1;
    }
    return ioctl(fd, requests[optional_actions - TCSANOW], termios_p);
}

int tcgetattr(int fd, struct termios *termios_p)
{
    static int (*real_tcgetattr)(int, struct termios *);
    int result;

    if (!real_tcgetattr)
        real_tcgetattr = (int (*)(int, struct termios *))dlsym(RTLD_NEXT, "tcgetattr");
    result = real_tcgetattr(fd, termios_p);
    if (result == 0 && fd >= 0 && fd < MAX_FD && stored[fd])
        termios_p->c_cflag = stored_cflag[fd];
    return result;
}
