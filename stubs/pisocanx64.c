/*
 * Stand-in for the card's native driver (pisocanx64.dll) and for the card itself, for running
 * the library and its tests where neither exists. It simulates one board, number 0, whose two
 * SJA1000 ports (1 and 2) share one CAN bus: reset and working modes, the acceptance filter,
 * bit rates, acknowledgement, a receive buffer of RX_FRAMES frames per port with data overrun,
 * monotonic-clock time stamps, status and bus error bytes, the IRQ and receive interrupt flags
 * and a 128-byte register window per port. Result codes are those of PISOCAN.cs.
 * Built by pisocanx64.targets into pisocanx64.dll.so.
 */
#define _POSIX_C_SOURCE 199309L
#include <stdint.h>
#include <string.h>
#include <time.h>

enum {
	NoError = 0, ActiveBoardError = 2, BoardNumberError = 3, PortNumberError = 4, InitError = 7,
	ConfigError = 8, SetBaudRateError = 11, InstallIrqFailure = 14, RemoveIrqFailure = 15,
	TransmitIncomplete = 17, ReceiveBufferEmpty = 18
};
enum { RX_FRAMES = 32, ACK_ERROR = 0xD9 };
#define TICKS_PER_SECOND 1000000000u /* time stamps count nanoseconds */

typedef struct {
	uint8_t mode, rtr, dlen, data[8];
	uint32_t id;
	uint64_t stamp;
} Frame;

typedef struct {
	int reset, rx_irq, overrun, tx_failed;
	uint32_t acc_code, acc_mask;
	uint8_t baud, bt0, bt1, bus_error, regs[128];
	Frame rx[RX_FRAMES];
	int rx_first, rx_count;
} Port;

static struct {
	int active, irq;
	Port port[2];
} board;

/* The board, port and active checks every call starts with; board-only calls pass port 1. */
static uint16_t check(uint8_t board_no, uint8_t port)
{
	if (board_no != 0)
		return BoardNumberError;
	if (port != 1 && port != 2)
		return PortNumberError;
	return board.active ? NoError : ActiveBoardError;
}

uint64_t CAN_GetSystemFreq(void) { return TICKS_PER_SECOND; }

static uint64_t now(void)
{
	struct timespec ts;
	clock_gettime(CLOCK_MONOTONIC, &ts);
	return (uint64_t)ts.tv_sec * TICKS_PER_SECOND + (uint64_t)ts.tv_nsec;
}

uint16_t CAN_GetDllVersion(void) { return 0x0100; }

uint16_t CAN_TotalBoard(void) { return 1; }

uint16_t CAN_GetBoardInf(uint8_t b, uint32_t *vid, uint32_t *did, uint32_t *svid, uint32_t *sdid,
	uint32_t *saux, uint32_t *irq)
{
	if (b != 0)
		return BoardNumberError;
	*vid = 0x1234; *did = 0x0200; *svid = 0x1234; *sdid = 0x0002; *saux = 0; *irq = 11;
	return NoError;
}

uint16_t CAN_GetCardPortNum(uint8_t b, uint8_t *ports)
{
	if (b != 0)
		return BoardNumberError;
	*ports = 2;
	return NoError;
}

uint16_t CAN_ActiveBoard(uint8_t b)
{
	if (b != 0)
		return BoardNumberError;
	memset(&board, 0, sizeof board);
	board.active = board.port[0].reset = board.port[1].reset = 1;
	return NoError;
}

uint16_t CAN_CloseBoard(uint8_t b)
{
	uint16_t e = check(b, 1);
	if (!e)
		board.active = 0;
	return e;
}

uint16_t CAN_BoardIsActive(uint8_t b) { return check(b, 1); }

uint16_t CAN_Reset(uint8_t b, uint8_t p)
{
	uint16_t e = check(b, p);
	if (!e)
		board.port[p - 1].reset = 1;
	return e;
}

uint16_t CAN_Init(uint8_t b, uint8_t p)
{
	uint16_t e = check(b, p);
	if (!e)
		board.port[p - 1].reset = 0;
	return e;
}

uint16_t CAN_ConfigWithoutStruct(uint8_t b, uint8_t p, uint32_t code, uint32_t mask, uint8_t baud,
	uint8_t bt0, uint8_t bt1)
{
	uint16_t e = check(b, p);
	if (e)
		return e;
	Port *q = &board.port[p - 1];
	if (!q->reset)
		return ConfigError;
	if (baud > 8)
		return SetBaudRateError;
	q->acc_code = code; q->acc_mask = mask; q->baud = baud;
	q->bt0 = baud == 0 ? bt0 : 0; q->bt1 = baud == 0 ? bt1 : 0;
	return NoError;
}

static uint16_t set_rx_irq(uint8_t b, uint8_t p, int on)
{
	uint16_t e = check(b, p);
	if (!e)
		board.port[p - 1].rx_irq = on;
	return e;
}

uint16_t CAN_EnableRxIrq(uint8_t b, uint8_t p) { return set_rx_irq(b, p, 1); }

uint16_t CAN_DisableRxIrq(uint8_t b, uint8_t p) { return set_rx_irq(b, p, 0); }

uint16_t CAN_RxIrqStatus(uint8_t b, uint8_t p, uint8_t *status)
{
	uint16_t e = check(b, p);
	if (!e)
		*status = board.port[p - 1].rx_irq && board.port[p - 1].rx_count > 0;
	return e;
}

uint16_t CAN_InstallIrq(uint8_t b)
{
	uint16_t e = check(b, 1);
	if (e)
		return e;
	if (board.irq)
		return InstallIrqFailure;
	board.irq = 1;
	return NoError;
}

uint16_t CAN_RemoveIrq(uint8_t b)
{
	uint16_t e = check(b, 1);
	if (e)
		return e;
	if (!board.irq)
		return RemoveIrqFailure;
	board.irq = 0;
	return NoError;
}

uint16_t CAN_IrqStatus(uint8_t b, uint8_t *status)
{
	uint8_t s1, s2;
	uint16_t e = check(b, 1);
	if (e)
		return e;
	CAN_RxIrqStatus(b, 1, &s1);
	CAN_RxIrqStatus(b, 2, &s2);
	*status = board.irq && (s1 || s2);
	return NoError;
}

uint16_t CAN_Status(uint8_t b, uint8_t p, uint8_t *status)
{
	uint16_t e = check(b, p);
	if (e)
		return e;
	Port *q = &board.port[p - 1];
	*status = (q->rx_count > 0) | q->overrun << 1 | 1 << 2 | !q->tx_failed << 3;
	return NoError;
}

uint16_t CAN_SendWithoutStruct_NoChk(uint8_t b, uint8_t p, uint8_t mode, uint32_t id, uint8_t rtr,
	uint8_t dlen, uint8_t *data)
{
	uint16_t e = check(b, p);
	if (e)
		return e;
	Port *tx = &board.port[p - 1], *rx = &board.port[2 - p];
	if (tx->reset)
		return InitError;
	tx->tx_failed = rx->reset || rx->baud != tx->baud || rx->bt0 != tx->bt0 || rx->bt1 != tx->bt1;
	if (tx->tx_failed) {
		tx->bus_error = ACK_ERROR;
		return TransmitIncomplete;
	}
	Frame f = { mode, rtr, dlen, { 0 }, id, now() };
	if (!rtr)
		memcpy(f.data, data, dlen < 8 ? dlen : 8);
	uint32_t value = mode ? id << 3 | (uint32_t)rtr << 2
		: id << 21 | (uint32_t)rtr << 20 | (uint32_t)f.data[0] << 8 | f.data[1];
	if ((value ^ rx->acc_code) & ~rx->acc_mask)
		return NoError;
	if (rx->rx_count == RX_FRAMES)
		rx->overrun = 1;
	else
		rx->rx[(rx->rx_first + rx->rx_count++) % RX_FRAMES] = f;
	return NoError;
}

/* The stand-in's transmit buffer is always free, so the checked send only adds the check. */
uint16_t CAN_SendWithoutStruct(uint8_t b, uint8_t p, uint8_t mode, uint32_t id, uint8_t rtr,
	uint8_t dlen, uint8_t *data)
{
	return CAN_SendWithoutStruct_NoChk(b, p, mode, id, rtr, dlen, data);
}

uint16_t CAN_RxMsgCount(uint8_t b, uint8_t p)
{
	return check(b, p) ? 0 : board.port[p - 1].rx_count;
}

uint16_t CAN_ReceiveWithoutStruct(uint8_t b, uint8_t p, uint8_t *mode, uint32_t *id, uint8_t *rtr,
	uint8_t *dlen, uint8_t *data, uint32_t *stamp_high, uint32_t *stamp_low)
{
	uint16_t e = check(b, p);
	if (e)
		return e;
	Port *q = &board.port[p - 1];
	if (q->rx_count == 0)
		return ReceiveBufferEmpty;
	Frame *f = &q->rx[q->rx_first];
	q->rx_first = (q->rx_first + 1) % RX_FRAMES;
	q->rx_count--;
	*mode = f->mode; *id = f->id; *rtr = f->rtr; *dlen = f->dlen;
	if (!f->rtr)
		memcpy(data, f->data, f->dlen < 8 ? f->dlen : 8);
	*stamp_high = (uint32_t)(f->stamp >> 32);
	*stamp_low = (uint32_t)f->stamp;
	return NoError;
}

uint16_t CAN_ClearSoftBuffer(uint8_t b, uint8_t p)
{
	uint16_t e = check(b, p);
	if (!e)
		board.port[p - 1].rx_count = board.port[p - 1].rx_first = 0;
	return e;
}

uint16_t CAN_ClearDataOverrun(uint8_t b, uint8_t p)
{
	uint16_t e = check(b, p);
	if (!e)
		board.port[p - 1].overrun = 0;
	return e;
}

uint16_t CAN_BusErrorCode(uint8_t b, uint8_t p, uint8_t *code)
{
	uint16_t e = check(b, p);
	if (e)
		return e;
	*code = board.port[p - 1].bus_error;
	board.port[p - 1].bus_error = 0;
	return NoError;
}

void CAN_OutputByte(uint8_t b, uint8_t p, uint16_t offset, uint8_t value)
{
	if (!check(b, p) && offset < 128)
		board.port[p - 1].regs[offset] = value;
}

uint8_t CAN_InputByte(uint8_t b, uint8_t p, uint16_t offset)
{
	return !check(b, p) && offset < 128 ? board.port[p - 1].regs[offset] : 0;
}
