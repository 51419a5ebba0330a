/* Stand-in for the vendor feed client sipuicom.dll: forwards each call to stubs/StubServer (see wire.h). */
#define _GNU_SOURCE
#include "wire.h"
#include <pthread.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <arpa/inet.h>
#include <sys/socket.h>

#define MAX_SESSIONS 64
#define CODE_SIZE 64		/* Security_Code */
#define ABSTRACT_SIZE 8228	/* AbstractData */

typedef void (*on_data_fn)(void *param, int date, int market, const char *code, const char *name,
	int service, void *data, int len);
typedef void (*on_error_fn)(void *param, int error, int source, uint32_t data);

typedef struct {
	int inited, used;
	on_data_fn on_data;
	void *data_param;
	on_error_fn on_error;
	void *error_param;
	pthread_mutex_t life;	/* connect / disconnect / destroy / proxy settings */
	pthread_mutex_t io;	/* one request at a time on req, and buf */
	pthread_mutex_t mu;	/* connected, push, gen, reader; never held across I/O */
	int connected, req, push, has_reader;
	unsigned gen;
	pthread_t reader;
	wire_buf buf;
	int proxy_type, proxy_port;
	char *proxy_host, *proxy_user, *proxy_pass;
} session;

typedef struct { session *s; int fd; unsigned gen; } reader_arg;

static session sessions[MAX_SESSIONS + 1];
static pthread_mutex_t table = PTHREAD_MUTEX_INITIALIZER;

static session *get(int h)
{
	return h >= 1 && h <= MAX_SESSIONS && sessions[h].used ? &sessions[h] : NULL;
}

static int is_connected(session *s)
{
	int c;

	pthread_mutex_lock(&s->mu);
	c = s->connected;
	pthread_mutex_unlock(&s->mu);
	return c;
}

/* ---- proxies ---- */

static int socks5(session *s, int fd, const char *host, int port)
{
	unsigned char m[600];
	size_t n, hl = strlen(host), ul, pl;
	struct in_addr a;
	int method = s->proxy_user && *s->proxy_user ? 2 : 0;

	m[0] = 5, m[1] = 1, m[2] = method;
	if (wire_write(fd, m, 3) < 0 || wire_read(fd, m, 2) < 0 || m[0] != 5 || m[1] != method)
		return -1;
	if (method == 2) {
		ul = strlen(s->proxy_user);
		pl = s->proxy_pass ? strlen(s->proxy_pass) : 0;
		if (ul > 255 || pl > 255)
			return -1;
		m[0] = 1, m[1] = ul;
		memcpy(m + 2, s->proxy_user, ul);
		m[2 + ul] = pl;
		memcpy(m + 3 + ul, s->proxy_pass ? s->proxy_pass : "", pl);
		if (wire_write(fd, m, 3 + ul + pl) < 0 || wire_read(fd, m, 2) < 0 || m[1] != 0)
			return -1;
	}
	m[0] = 5, m[1] = 1, m[2] = 0;
	if (inet_pton(AF_INET, host, &a) == 1) {
		m[3] = 1;
		memcpy(m + 4, &a, 4);
		n = 8;
	} else {
		if (hl > 255)
			return -1;
		m[3] = 3, m[4] = hl;
		memcpy(m + 5, host, hl);
		n = 5 + hl;
	}
	m[n++] = port >> 8;
	m[n++] = port;
	if (wire_write(fd, m, n) < 0 || wire_read(fd, m, 4) < 0 || m[0] != 5 || m[1] != 0)
		return -1;
	if (m[3] == 1)
		n = 4;
	else if (m[3] == 4)
		n = 16;
	else if (wire_read(fd, m, 1) == 0)
		n = m[0];
	else
		return -1;
	return wire_read(fd, m, n + 2);	/* bound address and port */
}

static void base64(const unsigned char *in, size_t n, char *out)
{
	static const char t[] = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789+/";
	size_t i;

	for (i = 0; i < n; i += 3, out += 4) {
		uint32_t v = in[i] << 16 | (i + 1 < n ? in[i + 1] << 8 : 0) | (i + 2 < n ? in[i + 2] : 0);
		out[0] = t[v >> 18];
		out[1] = t[v >> 12 & 63];
		out[2] = i + 1 < n ? t[v >> 6 & 63] : '=';
		out[3] = i + 2 < n ? t[v & 63] : '=';
	}
	*out = 0;
}

static int http_connect(session *s, int fd, const char *host, int port)
{
	char req[2048], cred[520], auth[720] = "", resp[4096];
	size_t n = 0;
	int k;

	if (s->proxy_user && *s->proxy_user) {
		k = snprintf(cred, sizeof cred, "%s:%s", s->proxy_user, s->proxy_pass ? s->proxy_pass : "");
		if (k < 0 || (size_t)k >= sizeof cred)
			return -1;
		strcpy(auth, "Proxy-Authorization: Basic ");
		base64((unsigned char *)cred, k, auth + strlen(auth));
		strcat(auth, "\r\n");
	}
	k = snprintf(req, sizeof req, "CONNECT %s:%d HTTP/1.1\r\nHost: %s:%d\r\n%s\r\n", host, port, host, port, auth);
	if (k < 0 || (size_t)k >= sizeof req || wire_write(fd, req, k) < 0)
		return -1;
	/* read the reply head byte by byte so no tunnelled byte is consumed */
	while (n < 4 || memcmp(resp + n - 4, "\r\n\r\n", 4) != 0) {
		if (n == sizeof resp - 1 || wire_read(fd, resp + n, 1) < 0)
			return -1;
		n++;
	}
	resp[n] = 0;
	return strncmp(resp, "HTTP/1.", 7) == 0 && n > 12 && resp[9] == '2' ? 0 : -1;
}

/* Opens a socket to host:port for session s, through its proxy when one is set. */
static int dial(session *s, const char *host, int port)
{
	int fd, rc;

	if (!s->proxy_type)
		return wire_connect(host, port);
	if (!host || port <= 0 || port > 65535 || (fd = wire_connect(s->proxy_host, s->proxy_port)) < 0)
		return -1;
	rc = s->proxy_type == 1 ? socks5(s, fd, host, port) : http_connect(s, fd, host, port);
	if (rc < 0) {
		wire_close(fd);
		return -1;
	}
	return fd;
}

/* ---- sessions ---- */

static void *reader(void *p)
{
	reader_arg a = *(reader_arg *)p;
	session *s = a.s;
	wire_buf b = {0};
	char *strs = NULL;
	int lost;

	free(p);
	while (wire_recv(a.fd, &b) == 0) {
		int32_t date = wire_get_i32(&b), market = wire_get_i32(&b), service;
		uint32_t cn, nn, dn;
		const unsigned char *code = wire_get_blob(&b, &cn), *name = wire_get_blob(&b, &nn), *data;
		char *tmp;

		service = wire_get_i32(&b);
		data = wire_get_blob(&b, &dn);
		if (!(tmp = realloc(strs, cn + nn + 2)))
			continue;
		strs = tmp;
		memcpy(strs, code, cn);
		strs[cn] = 0;
		memcpy(strs + cn + 1, name, nn);
		strs[cn + 1 + nn] = 0;
		if (s->on_data)
			s->on_data(s->data_param, date, market, strs, strs + cn + 1, service, (void *)data, (int)dn);
	}
	free(strs);
	wire_free(&b);
	pthread_mutex_lock(&s->mu);
	wire_close(a.fd);
	if (s->push == a.fd)
		s->push = -1;
	lost = s->gen == a.gen && s->connected;
	if (lost)
		s->connected = 0;
	pthread_mutex_unlock(&s->mu);
	if (lost && s->on_error)
		s->on_error(s->error_param, 1, 0, 0);
	return NULL;
}

/* Closes both sockets and stops the reader; caller holds s->life. */
static void teardown(session *s)
{
	pthread_t t;
	int join;

	pthread_mutex_lock(&s->mu);
	s->gen++;
	s->connected = 0;
	if (s->push >= 0)
		shutdown(s->push, SHUT_RDWR);	/* the reader wakes up and closes it */
	if (s->req >= 0)
		shutdown(s->req, SHUT_RDWR);
	join = s->has_reader;
	t = s->reader;
	s->has_reader = 0;
	pthread_mutex_unlock(&s->mu);
	if (join && pthread_equal(t, pthread_self()))
		pthread_detach(t);	/* called from a callback */
	else if (join)
		pthread_join(t, NULL);
	pthread_mutex_lock(&s->io);
	wire_close(s->req);
	s->req = -1;
	pthread_mutex_unlock(&s->io);
}

static int open_session(int h, const char *ip, int port, const char *user, const char *pass, int mode)
{
	session *s = get(h);
	wire_buf b = {0};
	reader_arg *a;
	int rc, id, req, push;

	if (!s)
		return -1;
	pthread_mutex_lock(&s->life);
	teardown(s);
	if ((req = dial(s, ip, port)) < 0) {
		pthread_mutex_unlock(&s->life);
		return -1;
	}
	wire_begin(&b, "connect");
	wire_str(&b, user);
	wire_str(&b, pass);
	wire_i32(&b, mode);
	rc = wire_call(req, &b) < 0 ? -1 : wire_get_i32(&b);
	id = wire_get_i32(&b);
	push = -1;
	if (rc == 0) {
		wire_begin(&b, "attach");
		wire_i32(&b, id);
		push = dial(s, ip, port);
		rc = push < 0 || wire_call(push, &b) < 0 ? -1 : wire_get_i32(&b);
	}
	wire_free(&b);
	a = rc == 0 ? malloc(sizeof *a) : NULL;
	if (a) {
		pthread_mutex_lock(&s->io);
		pthread_mutex_lock(&s->mu);
		a->s = s;
		a->fd = push;
		a->gen = s->gen;
		s->req = req;
		s->push = push;
		s->connected = 1;
		if (pthread_create(&s->reader, NULL, reader, a) == 0) {
			s->has_reader = 1;
		} else {
			free(a);
			a = NULL;
			s->connected = 0;
			s->req = s->push = -1;
		}
		pthread_mutex_unlock(&s->mu);
		pthread_mutex_unlock(&s->io);
	}
	if (!a) {
		wire_close(push);
		wire_close(req);
		rc = rc ? rc : -1;
	}
	pthread_mutex_unlock(&s->life);
	return rc;
}

int TDR_Create(const char *libpath, on_data_fn on_data, void *data_param, on_error_fn on_error,
	void *error_param, int snapshot, int auto_resubscribe)
{
	int h;

	(void)libpath, (void)snapshot, (void)auto_resubscribe;
	pthread_mutex_lock(&table);
	for (h = 1; h <= MAX_SESSIONS && sessions[h].used; h++)
		;
	if (h > MAX_SESSIONS) {
		pthread_mutex_unlock(&table);
		return 0;
	}
	session *s = &sessions[h];
	if (!s->inited) {
		pthread_mutex_init(&s->life, NULL);
		pthread_mutex_init(&s->io, NULL);
		pthread_mutex_init(&s->mu, NULL);
		s->inited = 1;
	}
	s->on_data = on_data;
	s->data_param = data_param;
	s->on_error = on_error;
	s->error_param = error_param;
	s->connected = s->has_reader = s->proxy_type = 0;
	s->req = s->push = -1;
	s->used = 1;
	pthread_mutex_unlock(&table);
	return h;
}

static void set_proxy(session *s, int type, const char *host, int port, const char *user, const char *pass)
{
	free(s->proxy_host);
	free(s->proxy_user);
	free(s->proxy_pass);
	s->proxy_type = type;
	s->proxy_port = port;
	s->proxy_host = host ? strdup(host) : NULL;
	s->proxy_user = user ? strdup(user) : NULL;
	s->proxy_pass = pass ? strdup(pass) : NULL;
}

void TDR_Destroy(int h)
{
	session *s = get(h);

	if (!s)
		return;
	pthread_mutex_lock(&s->life);
	teardown(s);
	set_proxy(s, 0, NULL, 0, NULL, NULL);
	pthread_mutex_lock(&s->io);
	wire_free(&s->buf);
	pthread_mutex_unlock(&s->io);
	pthread_mutex_lock(&table);
	s->used = 0;
	pthread_mutex_unlock(&table);
	pthread_mutex_unlock(&s->life);
}

int TDR_ConnectByStatic(int h, const char *ip, int port, const char *user, const char *pass,
	const char *info_ip, int info_port, int mode, int timeout)
{
	(void)info_ip, (void)info_port, (void)timeout;
	return open_session(h, ip, port, user, pass, mode);
}

int TDR_ConnectByDynamic(int h, const char *ip, int port, int ip_type, int wan_type, const char *user,
	const char *pass, int mode, int timeout)
{
	(void)ip_type, (void)wan_type, (void)timeout;
	return open_session(h, ip, port, user, pass, mode);
}

int TDR_DisConnect(int h)
{
	session *s = get(h);

	if (!s)
		return -1;
	pthread_mutex_lock(&s->life);
	teardown(s);
	pthread_mutex_unlock(&s->life);
	return 0;
}

int TDR_IsConnected(int h)
{
	session *s = get(h);

	return s ? is_connected(s) : 0;
}

int TDR_SetProxyServer(int h, int type, const char *host, int port, const char *user, const char *pass)
{
	session *s = get(h);

	if (!s || type < 0 || type > 2 || (type && (!host || !*host || port <= 0 || port > 65535)))
		return -1;
	pthread_mutex_lock(&s->life);
	set_proxy(s, type, type ? host : NULL, port, user, pass);
	pthread_mutex_unlock(&s->life);
	return 0;
}

/* ---- requests ---- */

/* Locks the session's request socket and starts op, or returns NULL when h is not connected. */
static session *begin(int h, const char *op)
{
	session *s = get(h);

	if (!s)
		return NULL;
	pthread_mutex_lock(&s->io);
	if (s->req < 0 || !is_connected(s)) {
		pthread_mutex_unlock(&s->io);
		return NULL;
	}
	wire_begin(&s->buf, op);
	return s;
}

/* Sends the request; returns rc, or -1 when the socket failed. The reply fields follow in s->buf. */
static int call(session *s)
{
	return wire_call(s->req, &s->buf) < 0 ? -1 : wire_get_i32(&s->buf);
}

static void end(session *s)
{
	pthread_mutex_unlock(&s->io);
}

static int finish(session *s)
{
	int rc = call(s);

	end(s);
	return rc;
}

int TDR_SubscribeByCode(int h, const char *market, const char *code, unsigned char mode, int service)
{
	session *s = begin(h, "sub_code");

	if (!s)
		return -1;
	wire_str(&s->buf, market);
	wire_str(&s->buf, code);
	wire_i32(&s->buf, mode);
	wire_i32(&s->buf, service);
	return finish(s);
}

int TDR_UnsubscribeByCode(int h, const char *market, const char *code, int service)
{
	session *s = begin(h, "unsub_code");

	if (!s)
		return -1;
	wire_str(&s->buf, market);
	wire_str(&s->buf, code);
	wire_i32(&s->buf, service);
	return finish(s);
}

int TDR_SubscribeByMarket(int h, const char *market, unsigned char mode, int service)
{
	session *s = begin(h, "sub_market");

	if (!s)
		return -1;
	wire_str(&s->buf, market);
	wire_i32(&s->buf, mode);
	wire_i32(&s->buf, service);
	return finish(s);
}

int TDR_UnsubscribeByMarket(int h, const char *market, int service)
{
	session *s = begin(h, "unsub_market");

	if (!s)
		return -1;
	wire_str(&s->buf, market);
	wire_i32(&s->buf, service);
	return finish(s);
}

int TDR_SubscribeByGroup(int h, const char *market, const char *codes, unsigned char mode, int service)
{
	session *s = begin(h, "sub_group");

	if (!s)
		return -1;
	wire_str(&s->buf, market);
	wire_str(&s->buf, codes);
	wire_i32(&s->buf, mode);
	wire_i32(&s->buf, service);
	return finish(s);
}

int TDR_UnsubscribeByGroup(int h, const char *market, const char *codes, int service)
{
	session *s = begin(h, "unsub_group");

	if (!s)
		return -1;
	wire_str(&s->buf, market);
	wire_str(&s->buf, codes);
	wire_i32(&s->buf, service);
	return finish(s);
}

int TDR_UnsubscribeAll(int h)
{
	session *s = begin(h, "unsub_all");

	return s ? finish(s) : -1;
}

static int snapshot(int h, int kind, const char *market, const char *code, void *out)
{
	session *s = begin(h, "snapshot");
	const unsigned char *p;
	uint32_t n;
	int rc;

	if (!s)
		return -1;
	wire_i32(&s->buf, kind);
	wire_str(&s->buf, market);
	wire_str(&s->buf, code);
	if ((rc = call(s)) == 0) {
		p = wire_get_blob(&s->buf, &n);
		if (out)
			memcpy(out, p, n);
	}
	end(s);
	return rc;
}

int TDR_GetStockMarketL1Data(int h, const char *market, const char *code, void *out) { return snapshot(h, 1, market, code, out); }
int TDR_ReqStockMarketL1Data(int h, const char *market, const char *code, void *out) { return snapshot(h, 1, market, code, out); }
int TDR_GetStockMarketData(int h, const char *market, const char *code, void *out) { return snapshot(h, 2, market, code, out); }
int TDR_ReqStockMarketData(int h, const char *market, const char *code, void *out) { return snapshot(h, 2, market, code, out); }
int TDR_GetIndexMarketData(int h, const char *market, const char *code, void *out) { return snapshot(h, 3, market, code, out); }
int TDR_ReqIndexMarketData(int h, const char *market, const char *code, void *out) { return snapshot(h, 3, market, code, out); }
int TDR_GetFuturesMarketData(int h, const char *market, const char *code, void *out) { return snapshot(h, 4, market, code, out); }
int TDR_ReqFuturesMarketData(int h, const char *market, const char *code, void *out) { return snapshot(h, 4, market, code, out); }

/* pos is tPOSMAP {uint32 npos, uint32 nlist}; code is a 64-byte Security_Code. */
static int code_table(int h, const char *market, uint32_t start, uint32_t *pos, void *code)
{
	session *s = begin(h, "code_table");
	const unsigned char *p;
	uint32_t n;
	int ok = 0;

	if (!s)
		return 0;
	wire_str(&s->buf, market);
	wire_i32(&s->buf, start);
	if (call(s) == 0) {
		pos[0] = wire_get_i32(&s->buf);
		p = wire_get_blob(&s->buf, &n);
		memset(code, 0, CODE_SIZE);
		memcpy(code, p, n < CODE_SIZE ? n : CODE_SIZE);
		ok = 1;
	}
	end(s);
	return ok;
}

int TDR_GetCodeTableFirst(int h, const char *market, uint32_t *pos, void *code)
{
	return pos && code ? code_table(h, market, 0, pos, code) : 0;
}

int TDR_GetCodeTableNext(int h, const char *market, uint32_t *pos, void *code)
{
	return pos && code ? code_table(h, market, pos[0], pos, code) : 0;
}

int TDR_GenerateAbstract(int h, const char *market, const char *code, int service, uint32_t *id)
{
	session *s = begin(h, "gen_abstract");
	int rc;

	if (!s)
		return -1;
	wire_str(&s->buf, market);
	wire_str(&s->buf, code);
	wire_i32(&s->buf, service);
	rc = call(s);
	if (rc == 0 && id)
		*id = wire_get_i32(&s->buf);
	end(s);
	return rc;
}

int TDR_SubscribeByAbstractID(int h, uint32_t id, unsigned char mode, uint32_t pos)
{
	session *s = begin(h, "sub_abstract");

	if (!s)
		return -1;
	wire_i32(&s->buf, id);
	wire_i32(&s->buf, mode);
	wire_i32(&s->buf, pos);
	return finish(s);
}

int TDR_UnSubscribeByAbstractID(int h, uint32_t id)
{
	session *s = begin(h, "unsub_abstract");

	if (!s)
		return -1;
	wire_i32(&s->buf, id);
	return finish(s);
}

int TDR_SubscribeByAbstractIDS(int h, const uint32_t *ids, const unsigned char *modes, const uint32_t *pos,
	unsigned char *errors, int n)
{
	int i, rc, all = 0;

	for (i = 0; ids && i < n; i++) {
		rc = TDR_SubscribeByAbstractID(h, ids[i], modes ? modes[i] : 0, pos ? pos[i] : 0);
		if (errors)
			errors[i] = (unsigned char)rc;
		all |= rc;
	}
	return all ? -1 : 0;
}

int TDR_UnSubscribeByAbstractIDS(int h, const uint32_t *ids, int n)
{
	int i, all = 0;

	for (i = 0; ids && i < n; i++)
		all |= TDR_UnSubscribeByAbstractID(h, ids[i]);
	return all ? -1 : 0;
}

/* pt holds n AbstractData records; their leading uId fields are sent and the records come back. */
int TDR_ReqDataByAbstractID(int h, void *pt, int n)
{
	session *s;
	unsigned char *recs = pt, *ids;
	const unsigned char *p;
	uint32_t len;
	int i, rc;

	if (!pt || n <= 0 || !(ids = malloc((size_t)n * 4)))
		return -1;
	for (i = 0; i < n; i++)
		memcpy(ids + i * 4, recs + (size_t)i * ABSTRACT_SIZE, 4);
	if (!(s = begin(h, "req_abstract"))) {
		free(ids);
		return -1;
	}
	wire_blob(&s->buf, ids, (uint32_t)n * 4);
	free(ids);
	if ((rc = call(s)) == 0) {
		p = wire_get_blob(&s->buf, &len);
		memcpy(pt, p, len < (size_t)n * ABSTRACT_SIZE ? len : (size_t)n * ABSTRACT_SIZE);
	}
	end(s);
	return rc;
}

int TDR_ReqHistoryData(int h, const char *market, const char *code, int service, uint32_t pos, void *pt,
	int size, int *recs)
{
	session *s;
	const unsigned char *p;
	uint32_t n;
	int rc, r;

	if (recs)
		*recs = 0;
	if (!(s = begin(h, "history")))
		return -1;
	wire_str(&s->buf, market);
	wire_str(&s->buf, code);
	wire_i32(&s->buf, service);
	wire_i32(&s->buf, pos);
	wire_i32(&s->buf, size);
	if ((rc = call(s)) == 0) {
		r = wire_get_i32(&s->buf);
		p = wire_get_blob(&s->buf, &n);
		if (pt && size > 0)
			memcpy(pt, p, n < (uint32_t)size ? n : (uint32_t)size);
		if (recs)
			*recs = r;
	}
	end(s);
	return rc;
}

int TDR_AddTdaUser(int h, uint32_t data_id, const char *user, const char *pass)
{
	session *s = begin(h, "tda_add");

	if (!s)
		return -1;
	wire_i32(&s->buf, data_id);
	wire_str(&s->buf, user);
	wire_str(&s->buf, pass);
	return finish(s);
}

int TDR_DelTdaUser(int h, uint32_t data_id, uint32_t user_id)
{
	session *s = begin(h, "tda_del");

	if (!s)
		return -1;
	wire_i32(&s->buf, data_id);
	wire_i32(&s->buf, user_id);
	return finish(s);
}

int TDR_GetTdaUser(int h, uint32_t data_id, uint32_t **ids, uint32_t size, uint32_t *count)
{
	session *s = begin(h, "tda_get");
	const unsigned char *p;
	uint32_t n, i;
	int rc;

	if (!s)
		return -1;
	wire_i32(&s->buf, data_id);
	if ((rc = call(s)) == 0) {
		p = wire_get_blob(&s->buf, &n);
		n /= 4;
		for (i = 0; ids && *ids && i < n && i < size; i++)
			(*ids)[i] = p[i * 4] | p[i * 4 + 1] << 8 | p[i * 4 + 2] << 16 | (uint32_t)p[i * 4 + 3] << 24;
		if (count)
			*count = n;
	}
	end(s);
	return rc;
}
