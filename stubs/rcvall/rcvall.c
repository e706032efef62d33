/* Stand-in for Winsock's receive-all (SIO_RCVALL), preloaded into Mono with LD_PRELOAD.
 * Mono hands Socket.IOControl(IOControlCode.ReceiveAll, ...) on to ioctl(); this takes that
 * request and does its work on Linux: the raw socket is rebound to INADDR_ANY, so it receives
 * every UDP datagram that reaches this machine, IP header included. Every other request goes on
 * to libc's ioctl. */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <netinet/in.h>
#include <stdarg.h>
#include <string.h>
#include <sys/ioctl.h>
#include <sys/socket.h>

#define SIO_RCVALL 0x98000001u

int ioctl(int fd, unsigned long request, ...)
{
    static int (*real_ioctl)(int, unsigned long, void *);
    va_list ap;
    void *arg;
    va_start(ap, request);
    arg = va_arg(ap, void *);
    va_end(ap);
    if ((unsigned int)request == SIO_RCVALL) {
        struct sockaddr_in any;
        memset(&any, 0, sizeof any);
        any.sin_family = AF_INET;
        any.sin_addr.s_addr = htonl(INADDR_ANY);
        return bind(fd, (struct sockaddr *)&any, sizeof any);
    }
    if (!real_ioctl)
        real_ioctl = (int (*)(int, unsigned long, void *))dlsym(RTLD_NEXT, "ioctl");
    return real_ioctl(fd, request, arg);
}
