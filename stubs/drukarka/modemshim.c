/* Zamiennik linii modemowych: Mono SerialPort.Open ustawia DTR/RTS, czego pseudoterminal nie
 * obsługuje (ENOTTY). Biblioteka ładowana przez LD_PRELOAD przepuszcza ioctl, a gdy ioctl linii
 * modemowych (TIOCMGET/TIOCMSET/TIOCMBIS/TIOCMBIC) zawiedzie, zgłasza sukces. */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <stdarg.h>
#include <sys/ioctl.h>

int ioctl(int fd, unsigned long request, ...)
{
    static int (*prawdziwy)(int, unsigned long, ...);
    va_list ap;
    va_start(ap, request);
    void *arg = va_arg(ap, void *);
    va_end(ap);
    if (!prawdziwy)
        prawdziwy = (int (*)(int, unsigned long, ...))dlsym(RTLD_NEXT, "ioctl");
    int wynik = prawdziwy(fd, request, arg);
    if (wynik < 0 && (request == TIOCMGET || request == TIOCMSET || request == TIOCMBIS || request == TIOCMBIC)) {
        if (request == TIOCMGET && arg)
            *(int *)arg = TIOCM_DSR | TIOCM_CTS | TIOCM_CAR;
        return 0;
    }
    return wynik;
}
