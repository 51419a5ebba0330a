/*
 * Stand-in for the vendor client libraries' transport (sipuicom.dll, TradeApi.dll, libmdapi.dll).
 * Not the vendors' protocol: a plain framing shared by these thin clients and stubs/StubServer.
 *
 * Frame:   uint32 LE body length, then the body.
 * Fields:  i32 = 4 bytes LE; blob = uint32 LE length + bytes (strings: UTF-8 bytes, no NUL;
 *          a NULL string is sent as an empty blob).
 * Request: blob op, then the op's arguments in order.
 * Reply:   i32 rc, then the op's results in order (only when the op defines any).
 * Push:    (feed push socket only, server to client, never answered)
 *          i32 date, i32 marketId, blob code, blob name, i32 serviceId, blob data.
 *
 * Feed ops: connect(user, pass, i32 loginMode) -> rc, i32 session; attach(i32 session) -> rc, after
 * which that socket carries only pushes; sub_code(market, code, i32 mode, i32 service);
 * unsub_code(market, code, i32 service); sub_market(market, i32 mode, i32 service);
 * unsub_market(market, i32 service); sub_group(market, codes, i32 mode, i32 service);
 * unsub_group(market, codes, i32 service); unsub_all(); snapshot(i32 kind 1 L1 2 L2 3 index
 * 4 futures, market, code) -> rc, blob record; code_table(market, i32 pos) -> rc, i32 next,
 * blob Security_Code; gen_abstract(market, code, i32 service) -> rc, i32 id; sub_abstract(i32 id,
 * i32 mode, i32 pos); unsub_abstract(i32 id); req_abstract(blob u32 ids) -> rc, blob AbstractData[];
 * history(market, code, i32 service, i32 pos, i32 size) -> rc, i32 recs, blob data;
 * tda_add(i32 dataId, user, pass); tda_del(i32 dataId, i32 userId); tda_get(i32 dataId) -> rc,
 * blob u32 ids.
 * History ops: login(user, pass); ticks(i32 kind 0 security 1 index 2 futures 3 options, list,
 * begin, end) -> rc, i32 count, blob records; last_ticks(i32 kind, list, i32 n) -> same;
 * kdata(list, begin, end, freq, fq), last_kdata(list, i32 n, freq, fq), kdata_bytime(list, nums,
 * time, freq, fq) -> rc, i32 count, blob records; codeinfo(code, date) -> rc, blob CodeInfo.
 * Gateway ops: gateway(user, pass) -> rc, blob error; login(user, pass, requestQueue, answerQueue)
 * -> rc, blob error; trade(funcId, parameter, orgId, account) -> rc, blob text;
 * trade_fixed(funcId, fixedParameter, parameter) -> rc, blob text.
 */
#ifndef WIRE_H
#define WIRE_H
#include <stdint.h>
#include <stddef.h>

/* Linked into each library but not exported from it. */
#pragma GCC visibility push(hidden)

typedef struct { unsigned char *data; size_t len, cap, pos; } wire_buf;

/* IPv4 TCP connect; returns the socket or -1. */
int wire_connect(const char *host, int port);
void wire_close(int fd);
/* Raw I/O of exactly n bytes (used before framing starts, e.g. proxy handshakes); 0 or -1. */
int wire_write(int fd, const void *p, size_t n);
int wire_read(int fd, void *p, size_t n);
/* Encoding: wire_begin resets b to a new request frame carrying op; the field writers append. */
void wire_begin(wire_buf *b, const char *op);
void wire_i32(wire_buf *b, int32_t v);
void wire_blob(wire_buf *b, const void *p, uint32_t n);
void wire_str(wire_buf *b, const char *s);
/* 0 or -1. wire_recv leaves just the body in b, read from its start; wire_call sends b and reads
 * the reply into it, failing (-1) on a socket error or a reply too short to hold rc. */
int wire_send(int fd, wire_buf *b);
int wire_recv(int fd, wire_buf *b);
int wire_call(int fd, wire_buf *b);
/* Decoding; past the end of the body an i32 reads as 0 and a blob as empty (never NULL). */
int32_t wire_get_i32(wire_buf *b);
const unsigned char *wire_get_blob(wire_buf *b, uint32_t *n);
void wire_free(wire_buf *b);

#pragma GCC visibility pop

#endif
