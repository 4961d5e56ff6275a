/*
 * Stand-in for the USB serial adapter's driver, loaded with LD_PRELOAD.
 *
 * The module's stand-in (module.py) sits on a pseudo-terminal, which has no modem lines and no
 * serial_struct, so Mono's SerialPort fails to open it with "Inappropriate ioctl for device".
 * This wraps ioctl: where the real call fails with ENOTTY for the modem-line or serial_struct
 * requests, it succeeds as an adapter would (DSR, CTS and CD on, a zeroed serial_struct).
 * Every other call passes through unchanged.
 */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <stdarg.h>
#include <string.h>
#include <sys/ioctl.h>
#include <linux/serial.h>

int ioctl(int fd, unsigned long request, ...)
{
	static int (*real_ioctl)(int, unsigned long, void *);
	va_list args;
	void *arg;
	int result;

	va_start(args, request);
	arg = va_arg(args, void *);
	va_end(args);

	if (real_ioctl == NULL)
		real_ioctl = (int (*)(int, unsigned long, void *))dlsym(RTLD_NEXT, "ioctl");

	result = real_ioctl(fd, request, arg);
	if (result != -1 || errno != ENOTTY)
		return result;

	switch (request)
	{
	case TIOCMGET:
		*(int *)arg = TIOCM_DSR | TIOCM_CTS | TIOCM_CD;
		return 0;
	case TIOCGSERIAL:
		memset(arg, 0, sizeof(struct serial_struct));
		return 0;
	case TIOCMSET:
	case TIOCMBIS:
	case TIOCMBIC:
	case TIOCSSERIAL:
		return 0;
	}
	return result;
}
