/* Stand-in for the vendor history market data client libmdapi.dll: forwards each call to stubs/StubServer (see wire.h). */
#include "wire.h"
#include <pthread.h>
#include <stdlib.h>
#include <string.h>

typedef struct { unsigned char *p; size_t cap; } store;

static pthread_mutex_t mu = PTHREAD_MUTEX_INITIALIZER;
static int fd = -1;
static wire_buf buf;
static store recs, info;	/* results handed out, valid until the next call */

/* Copies n bytes into st (zero padded a little so a short reply cannot be over-read by one record). */
static void *keep(store *st, const void *p, size_t n)
{
	size_t need = n + 256;
	unsigned char *q;

	if (st->cap < need) {
		if (!(q = realloc(st->p, need)))
			return NULL;
		st->p = q;
		st->cap = need;
	}
	memcpy(st->p, p, n);
	memset(st->p + n, 0, st->cap - n);
	return st->p;
}

int his_connect(const char *ip, int port, const char *user, const char *pass)
{
	int rc;

	pthread_mutex_lock(&mu);
	wire_close(fd);
	if ((fd = wire_connect(ip, port)) < 0) {
		pthread_mutex_unlock(&mu);
		return -1;
	}
	wire_begin(&buf, "login");
	wire_str(&buf, user);
	wire_str(&buf, pass);
	rc = wire_call(fd, &buf) < 0 ? -1 : wire_get_i32(&buf) ? -2 : 0;
	if (rc) {
		wire_close(fd);
		fd = -1;
	}
	pthread_mutex_unlock(&mu);
	return rc;
}

void his_close(void)
{
	pthread_mutex_lock(&mu);
	wire_close(fd);
	fd = -1;
	pthread_mutex_unlock(&mu);
}

/* Locks and starts op; -1 (unlocked) when not connected. */
static int begin(const char *op)
{
	pthread_mutex_lock(&mu);
	if (fd < 0) {
		pthread_mutex_unlock(&mu);
		return -1;
	}
	wire_begin(&buf, op);
	return 0;
}

/* Sends the request and hands out its records: rc, i32 count, blob. Unlocks. */
static int finish_records(void **ptr, int *count)
{
	const unsigned char *p;
	uint32_t n;
	int rc, k;

	rc = wire_call(fd, &buf) < 0 ? -1 : wire_get_i32(&buf);
	if (rc == 0) {
		k = wire_get_i32(&buf);
		p = wire_get_blob(&buf, &n);
		if (!(*ptr = keep(&recs, p, n)))
			rc = -1;
		else
			*count = k;
	}
	pthread_mutex_unlock(&mu);
	return rc;
}

static int ticks(int kind, const char *list, const char *begin_time, const char *end_time, void **ptr, int *count)
{
	*ptr = NULL;
	*count = 0;
	if (begin("ticks") < 0)
		return -1;
	wire_i32(&buf, kind);
	wire_str(&buf, list);
	wire_str(&buf, begin_time);
	wire_str(&buf, end_time);
	return finish_records(ptr, count);
}

static int last_ticks(int kind, const char *list, int n, void **ptr, int *count)
{
	*ptr = NULL;
	*count = 0;
	if (begin("last_ticks") < 0)
		return -1;
	wire_i32(&buf, kind);
	wire_str(&buf, list);
	wire_i32(&buf, n);
	return finish_records(ptr, count);
}

int get_security_ticks(const char *list, const char *b, const char *e, void **ptr, int *count) { return ticks(0, list, b, e, ptr, count); }
int get_index_ticks(const char *list, const char *b, const char *e, void **ptr, int *count) { return ticks(1, list, b, e, ptr, count); }
int get_futures_ticks(const char *list, const char *b, const char *e, void **ptr, int *count) { return ticks(2, list, b, e, ptr, count); }
int get_options_ticks(const char *list, const char *b, const char *e, void **ptr, int *count) { return ticks(3, list, b, e, ptr, count); }
int get_last_security_nticks(const char *list, int n, void **ptr, int *count) { return last_ticks(0, list, n, ptr, count); }
int get_last_index_nticks(const char *list, int n, void **ptr, int *count) { return last_ticks(1, list, n, ptr, count); }
int get_last_futures_nticks(const char *list, int n, void **ptr, int *count) { return last_ticks(2, list, n, ptr, count); }
int get_last_options_nticks(const char *list, int n, void **ptr, int *count) { return last_ticks(3, list, n, ptr, count); }

int get_security_kdata(const char *list, const char *begin_date, const char *end_date, const char *freq,
	const char *fq, void **ptr, int *count)
{
	*ptr = NULL;
	*count = 0;
	if (begin("kdata") < 0)
		return -1;
	wire_str(&buf, list);
	wire_str(&buf, begin_date);
	wire_str(&buf, end_date);
	wire_str(&buf, freq);
	wire_str(&buf, fq);
	return finish_records(ptr, count);
}

int get_last_security_nkdata(const char *list, int n, void **ptr, int *count, const char *freq, const char *fq)
{
	*ptr = NULL;
	*count = 0;
	if (begin("last_kdata") < 0)
		return -1;
	wire_str(&buf, list);
	wire_i32(&buf, n);
	wire_str(&buf, freq);
	wire_str(&buf, fq);
	return finish_records(ptr, count);
}

int get_security_nkdata_bytime(const char *list, const char *nums, const char *by_time, const char *freq,
	const char *fq, void **ptr, int *count)
{
	*ptr = NULL;
	*count = 0;
	if (begin("kdata_bytime") < 0)
		return -1;
	wire_str(&buf, list);
	wire_str(&buf, nums);
	wire_str(&buf, by_time);
	wire_str(&buf, freq);
	wire_str(&buf, fq);
	return finish_records(ptr, count);
}

int get_codeinfo(const char *code, void **ptr, const char *date)
{
	const unsigned char *p;
	uint32_t n;
	int rc;

	*ptr = NULL;
	if (begin("codeinfo") < 0)
		return -1;
	wire_str(&buf, code);
	wire_str(&buf, date);
	rc = wire_call(fd, &buf) < 0 ? -1 : wire_get_i32(&buf);
	if (rc == 0) {
		p = wire_get_blob(&buf, &n);
		if (!(*ptr = keep(&info, p, n)))
			rc = -1;
	}
	pthread_mutex_unlock(&mu);
	return rc;
}
