/* Stand-in transport for the vendor client libraries: the framing of wire.h, spoken with stubs/StubServer. */
#define _GNU_SOURCE
#include "wire.h"
#include <stdlib.h>
#include <string.h>
#include <stdio.h>
#include <errno.h>
#include <unistd.h>
#include <netdb.h>
#include <sys/socket.h>
#include <netinet/in.h>
#include <netinet/tcp.h>

#define WIRE_MAX_FRAME (256u << 20)

int wire_connect(const char *host, int port)
{
	struct addrinfo hints, *res, *ai;
	char service[16];
	int fd = -1, one = 1;

	if (!host || !*host || port <= 0 || port > 65535)
		return -1;
	memset(&hints, 0, sizeof hints);
	hints.ai_family = AF_INET;
	hints.ai_socktype = SOCK_STREAM;
	snprintf(service, sizeof service, "%d", port);
	if (getaddrinfo(host, service, &hints, &res) != 0)
		return -1;
	for (ai = res; ai; ai = ai->ai_next) {
		fd = socket(ai->ai_family, ai->ai_socktype | SOCK_CLOEXEC, ai->ai_protocol);
		if (fd < 0)
			continue;
		if (connect(fd, ai->ai_addr, ai->ai_addrlen) == 0)
			break;
		close(fd);
		fd = -1;
	}
	freeaddrinfo(res);
	if (fd >= 0)
		setsockopt(fd, IPPROTO_TCP, TCP_NODELAY, &one, sizeof one);
	return fd;
}

void wire_close(int fd)
{
	if (fd >= 0)
		close(fd);
}

static void reserve(wire_buf *b, size_t extra)
{
	size_t cap = b->cap ? b->cap : 256;
	unsigned char *p;

	if (b->len + extra <= b->cap)
		return;
	while (cap < b->len + extra)
		cap *= 2;
	p = realloc(b->data, cap);
	if (!p)
		abort();
	b->data = p;
	b->cap = cap;
}

static void put_u32(unsigned char *p, uint32_t v)
{
	p[0] = v;
	p[1] = v >> 8;
	p[2] = v >> 16;
	p[3] = v >> 24;
}

static uint32_t get_u32(const unsigned char *p)
{
	return p[0] | (uint32_t)p[1] << 8 | (uint32_t)p[2] << 16 | (uint32_t)p[3] << 24;
}

void wire_begin(wire_buf *b, const char *op)
{
	b->len = 0;
	b->pos = 0;
	reserve(b, 4);
	b->len = 4;	/* room for the frame length, filled in by wire_send */
	wire_str(b, op);
}

void wire_i32(wire_buf *b, int32_t v)
{
	reserve(b, 4);
	put_u32(b->data + b->len, (uint32_t)v);
	b->len += 4;
}

void wire_blob(wire_buf *b, const void *p, uint32_t n)
{
	wire_i32(b, (int32_t)n);
	if (!n)
		return;
	reserve(b, n);
	memcpy(b->data + b->len, p, n);
	b->len += n;
}

void wire_str(wire_buf *b, const char *s)
{
	wire_blob(b, s, s ? (uint32_t)strlen(s) : 0);
}

int wire_write(int fd, const void *buf, size_t n)
{
	const unsigned char *p = buf;

	while (n) {
		ssize_t k = send(fd, p, n, MSG_NOSIGNAL);
		if (k < 0 && errno == EINTR)
			continue;
		if (k <= 0)
			return -1;
		p += k;
		n -= k;
	}
	return 0;
}

int wire_read(int fd, void *buf, size_t n)
{
	unsigned char *p = buf;

	while (n) {
		ssize_t k = recv(fd, p, n, 0);
		if (k < 0 && errno == EINTR)
			continue;
		if (k <= 0)
			return -1;
		p += k;
		n -= k;
	}
	return 0;
}

int wire_send(int fd, wire_buf *b)
{
	if (fd < 0 || b->len < 4)
		return -1;
	put_u32(b->data, (uint32_t)(b->len - 4));
	return wire_write(fd, b->data, b->len);
}

/* Reads one frame; the buffer then holds just its body, positioned at the start. */
int wire_recv(int fd, wire_buf *b)
{
	unsigned char hdr[4];
	uint32_t n;

	b->len = b->pos = 0;
	if (fd < 0 || wire_read(fd, hdr, 4) < 0)
		return -1;
	n = get_u32(hdr);
	if (n > WIRE_MAX_FRAME)
		return -1;
	reserve(b, n + 1);
	if (wire_read(fd, b->data, n) < 0)
		return -1;
	b->len = n;
	return 0;
}

int wire_call(int fd, wire_buf *b)
{
	if (wire_send(fd, b) < 0 || wire_recv(fd, b) < 0)
		return -1;
	return b->len < 4 ? -1 : 0;	/* every reply starts with rc */
}

/* Past the end of the body these read as 0 / an empty blob. */
int32_t wire_get_i32(wire_buf *b)
{
	int32_t v;

	if (b->pos + 4 > b->len)
		return 0;
	v = (int32_t)get_u32(b->data + b->pos);
	b->pos += 4;
	return v;
}

const unsigned char *wire_get_blob(wire_buf *b, uint32_t *n)
{
	static const unsigned char empty[1];
	uint32_t k;

	*n = 0;
	if (b->pos + 4 > b->len)
		return empty;
	k = get_u32(b->data + b->pos);
	if (k > b->len - b->pos - 4)
		return empty;
	b->pos += 4;
	*n = k;
	b->pos += k;
	return b->data + b->pos - k;
}

void wire_free(wire_buf *b)
{
	free(b->data);
	memset(b, 0, sizeof *b);
}
