/* Stand-in for the vendor trading gateway client TradeApi.dll: forwards each call to stubs/StubServer (see wire.h). */
#include "wire.h"
#include <pthread.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/socket.h>

typedef struct {
	int fd;
	pthread_mutex_t mu;
	wire_buf buf;
} conn;

/* Copies n bytes of text into out (size bytes), truncated and NUL-terminated. */
static void put_text(char *out, int size, const void *p, size_t n)
{
	if (!out || size <= 0)
		return;
	if (n > (size_t)size - 1)
		n = size - 1;
	memcpy(out, p, n);
	out[n] = 0;
}

static void put_str(char *out, int size, const char *s)
{
	put_text(out, size, s, strlen(s));
}

/* Sends the request in b and copies the reply text into out; returns rc, or fail on a socket error. */
static int exchange(int fd, wire_buf *b, char *out, int size, int fail)
{
	const unsigned char *p;
	uint32_t n;
	int rc;

	if (wire_call(fd, b) < 0) {
		put_str(out, size, "connection to the server failed");
		return fail;
	}
	rc = wire_get_i32(b);
	p = wire_get_blob(b, &n);
	put_text(out, size, p, n);
	return rc;
}

int Stock_ConnectGateway(char *err, int err_size, const char *addr, int port, const char *user,
	const char *pass, int timeout)
{
	wire_buf b = {0};
	int fd, rc;

	(void)timeout;
	if ((fd = wire_connect(addr, port)) < 0) {
		put_str(err, err_size, "cannot connect to the gateway");
		return -1;
	}
	wire_begin(&b, "gateway");
	wire_str(&b, user);
	wire_str(&b, pass);
	rc = exchange(fd, &b, err, err_size, -1);
	wire_free(&b);
	wire_close(fd);
	return rc;
}

int Stock_ConnectServer(void **handle, char *err, int err_size, const char *addr, int port, const char *user,
	const char *pass, const char *req_queue, const char *ans_queue, int protocol, int timeout,
	const char *proxy, int use_ssl)
{
	wire_buf b = {0};
	conn *c;
	int fd, rc;

	(void)protocol, (void)timeout, (void)proxy, (void)use_ssl;
	if (!handle)
		return -1;
	if ((fd = wire_connect(addr, port)) < 0) {
		put_str(err, err_size, "cannot connect to the server");
		return -1;
	}
	wire_begin(&b, "login");
	wire_str(&b, user);
	wire_str(&b, pass);
	wire_str(&b, req_queue);
	wire_str(&b, ans_queue);
	rc = exchange(fd, &b, err, err_size, -1);
	if (rc == 0 && (c = calloc(1, sizeof *c))) {
		c->fd = fd;
		c->buf = b;
		pthread_mutex_init(&c->mu, NULL);
		*handle = c;
		return 0;
	}
	wire_free(&b);
	wire_close(fd);
	return rc ? rc : -1;
}

int Stock_DisconnectServer(void *handle, int free_mem)
{
	conn *c = handle;

	if (!c)
		return -1;
	if (c->fd >= 0)
		shutdown(c->fd, SHUT_RDWR);	/* wakes a call blocked in another thread */
	pthread_mutex_lock(&c->mu);
	wire_close(c->fd);
	c->fd = -1;
	pthread_mutex_unlock(&c->mu);
	if (free_mem) {
		pthread_mutex_destroy(&c->mu);
		wire_free(&c->buf);
		free(c);
	}
	return 0;
}

/* Starts op on c's socket with the lock held, or returns NULL (with a text) when c is closed. */
static conn *begin(void *handle, const char *op, char *out, int size)
{
	conn *c = handle;

	if (!c)
		return NULL;
	pthread_mutex_lock(&c->mu);
	if (c->fd < 0) {
		pthread_mutex_unlock(&c->mu);
		put_str(out, size, "not connected");
		return NULL;
	}
	wire_begin(&c->buf, op);
	return c;
}

static int finish(conn *c, char *out, int size)
{
	int rc = exchange(c->fd, &c->buf, out, size, -2);

	pthread_mutex_unlock(&c->mu);
	return rc;
}

int Stock_DoTrade(void *handle, const char *func_id, const char *param, char *ret, int ret_size,
	const char *org_id, const char *account)
{
	conn *c = begin(handle, "trade", ret, ret_size);

	if (!c)
		return -2;
	wire_str(&c->buf, func_id);
	wire_str(&c->buf, param);
	wire_str(&c->buf, org_id);
	wire_str(&c->buf, account);
	return finish(c, ret, ret_size);
}

int Stock_DoTradeWithFixedParameter(void *handle, const char *func_id, const char *fixed, const char *param,
	char *ret, int ret_size)
{
	conn *c = begin(handle, "trade_fixed", ret, ret_size);

	if (!c)
		return -2;
	wire_str(&c->buf, func_id);
	wire_str(&c->buf, fixed);
	wire_str(&c->buf, param);
	return finish(c, ret, ret_size);
}

/* Local encoding only: the lowercase hex of the source bytes, as many whole bytes as fit. */
int Stock_EncodePassword(char *out, int size, const char *src)
{
	static const char hex[] = "0123456789abcdef";
	int i;

	if (!out || size <= 0)
		return -1;
	for (i = 0; src && src[i] && i * 2 + 2 < size; i++) {
		out[i * 2] = hex[(unsigned char)src[i] >> 4];
		out[i * 2 + 1] = hex[(unsigned char)src[i] & 15];
	}
	out[i * 2] = 0;
	return 0;
}
