/*
 * Exercises the PISOCAN imports on board 0, with port 1 as sender and port 2 as receiver, so each
 * send can be checked against what port 2 buffers. The constructor activates the board before
 * every test. The helpers then bring a port up through reset, config and init, send from port 1,
 * and turn the oldest port 2 frame into a string for comparison. Tests check both return codes and
 * side effects such as buffer counts, status bits and interrupt flags.
 */
using System;
using System.Diagnostics;
using Xunit;
using static PISOCAN_x64.PISOCAN;
namespace PISOCAN_x64.Tests
{
	/// <summary>
	/// The library's jobs and the error paths they rest on, through the PISOCAN imports and the
	/// stand-in driver. One class, so that no two tests run at once against the stand-in's one
	/// state; each starts from a freshly activated board 0.
	/// </summary>
	public class PISOCANTests
	{
		/// <summary>
		/// xUnit builds a new instance for every test, so board 0 is active at the start of each
		/// one, even after an earlier test closed it.
		/// </summary>
		public PISOCANTests()
		{
			Assert.Equal(_CAN_NoError, CAN_ActiveBoard(0));
		}

		static void SetUp(Byte port, BaudRate rate = BaudRate._6_CAN_500K, UInt32 code = 0, UInt32 mask = 0xFFFFFFFF, Byte bt1 = 0)
		{
			// The order matters: PortWorksOnlyAfterResetConfigAndInit shows that a send before
			// init fails with _CAN_InitError, and a config after init without a new reset fails
			// with _CAN_ConfigError.
			Assert.Equal(_CAN_NoError, CAN_Reset(0, port));
			Assert.Equal(_CAN_NoError, CAN_ConfigWithoutStruct(0, port, code, mask, rate, 0x03, bt1));
			Assert.Equal(_CAN_NoError, CAN_Init(0, port));
		}

		static UInt16 Send(Byte mode, UInt32 id, params Byte[] data)
		{
			// The fifth argument is the rtr flag, kept 0 here, and dlen is the number of data
			// bytes given.
			return CAN_SendWithoutStruct(0, 1, mode, id, 0, (Byte)data.Length, data);
		}

		/// <summary>
		/// Takes the oldest frame from port 2 as "mode id rtr dlen data".
		/// </summary>
		static string Receive()
		{
			Byte[] data = new Byte[8];
			Assert.Equal(_CAN_NoError, CAN_ReceiveWithoutStruct(0, 2, out Byte mode, out UInt32 id, out Byte rtr, out Byte dlen, data, out _, out _));
			// dlen is capped at 8 to stay inside the buffer. With dlen 0 the hex part is empty, so
			// the string ends in a space, as in "1 1ABCDEF0 1 0 ".
			return $"{mode} {id:X} {rtr} {dlen} {BitConverter.ToString(data, 0, Math.Min((int)dlen, 8))}";
		}

		[Fact]
		public void FindsDriverAndCard()
		{
			Assert.NotEqual(0, CAN_GetDllVersion());
			Assert.Equal(1, CAN_TotalBoard());
			Assert.Equal(_CAN_NoError, CAN_GetBoardInf(0, out UInt32 vid, out _, out _, out _, out _, out UInt32 irq));
			Assert.NotEqual(0u, vid);
			Assert.NotEqual(0u, irq);
			Assert.Equal(_CAN_NoError, CAN_GetCardPortNum(0, out Byte ports));
			Assert.Equal(2, ports);
		}

		[Fact]
		public void ActivatesAndClosesBoard()
		{
			Assert.Equal(_CAN_NoError, CAN_BoardIsActive(0));
			Assert.Equal(_CAN_NoError, CAN_CloseBoard(0));
			Assert.Equal(_CAN_ActiveBoardError, CAN_BoardIsActive(0));
		}

		[Fact]
		public void RefusesUnknownBoardOrPortAndInactiveBoard()
		{
			Assert.Equal(_CAN_BoardNumberError, CAN_GetCardPortNum(1, out _));
			Assert.Equal(_CAN_BoardNumberError, CAN_ActiveBoard(1));
			Assert.Equal(_CAN_PortNumberError, CAN_Reset(0, 0));
			Assert.Equal(_CAN_PortNumberError, CAN_Status(0, 3, out _));
			CAN_CloseBoard(0);
			Assert.Equal(_CAN_ActiveBoardError, CAN_Reset(0, 1));
			Assert.Equal(_CAN_ActiveBoardError, CAN_InstallIrq(0));
		}

		[Fact]
		public void SetsUpPortsAtNamedOrUserDefinedRate()
		{
			SetUp(1, BaudRate._4_CAN_125K);
			SetUp(2, BaudRate._4_CAN_125K);
			Assert.Equal(_CAN_NoError, Send(0, 0x10, 1));
			SetUp(1, BaudRate._0_user_define, bt1: 0x1C);
			SetUp(2, BaudRate._0_user_define, bt1: 0x1C);
			Assert.Equal(_CAN_NoError, Send(0, 0x10, 1));
			SetUp(2, BaudRate._0_user_define, bt1: 0x14);
			// Only port 2 changes bt1, to 0x14, so the two ports no longer share a rate and the
			// send is not completed.
			Assert.Equal(_CAN_TransmitIncomplete, Send(0, 0x10, 1));
		}

		[Fact]
		public void PortWorksOnlyAfterResetConfigAndInit()
		{
			Assert.Equal(_CAN_InitError, Send(0, 0x10, 1));
			SetUp(1);
			Assert.Equal(_CAN_ConfigError, CAN_ConfigWithoutStruct(0, 1, 0, 0xFFFFFFFF, BaudRate._4_CAN_125K, 0, 0));
			Assert.Equal(_CAN_NoError, CAN_Reset(0, 1));
			Assert.Equal(_CAN_SetBaudRateError, CAN_ConfigWithoutStruct(0, 1, 0, 0xFFFFFFFF, (BaudRate)9, 0, 0));
		}

		[Fact]
		public void ManagesInterrupts()
		{
			Assert.Equal(_CAN_NoError, CAN_InstallIrq(0));
			// A second install on the same board is refused, as is a second removal at the end.
			Assert.Equal(_CAN_InstallIrqFailure, CAN_InstallIrq(0));
			SetUp(1);
			SetUp(2);
			Assert.Equal(_CAN_NoError, CAN_EnableRxIrq(0, 2));
			Assert.Equal(_CAN_NoError, CAN_IrqStatus(0, out Byte board));
			// With the port 2 receive interrupt enabled, bit 0 of the board status is clear before
			// any frame arrives and set once one has.
			Assert.Equal(0, board & 1);
			Send(0, 0x10, 1);
			Assert.Equal(_CAN_NoError, CAN_RxIrqStatus(0, 2, out Byte port));
			Assert.Equal(1, port & 1);
			CAN_IrqStatus(0, out board);
			Assert.Equal(1, board & 1);
			Assert.Equal(_CAN_NoError, CAN_DisableRxIrq(0, 2));
			CAN_RxIrqStatus(0, 2, out port);
			Assert.Equal(0, port & 1);
			Assert.Equal(_CAN_NoError, CAN_RemoveIrq(0));
			Assert.Equal(_CAN_RemoveIrqFailure, CAN_RemoveIrq(0));
		}

		[Fact]
		public void SendsFramesWithAndWithoutCheck()
		{
			SetUp(1);
			SetUp(2);
			Assert.Equal(_CAN_NoError, CAN_SendWithoutStruct(0, 1, 0, 0x123, 0, 3, new Byte[] { 0x11, 0x22, 0x33 }));
			Assert.Equal(_CAN_NoError, CAN_SendWithoutStruct_NoChk(0, 1, 1, 0x1ABCDEF0, 1, 0, new Byte[8]));
			Assert.Equal("0 123 0 3 11-22-33", Receive());
			Assert.Equal("1 1ABCDEF0 1 0 ", Receive());
		}

		[Fact]
		public void AcceptanceFilterTurnsFramesAway()
		{
			SetUp(1);
			// Set mask bits are not compared. The code is 0x2460AB00 and the mask 0x001F00FF, so
			// the id bits 21-31 and the first data byte in bits 8-15 must match: 0x123 with AB
			// passes, while AC or id 0x124 is turned away.
			SetUp(2, code: 0x123u << 21 | 0xAB << 8, mask: 0x001F00FF);
			Send(0, 0x123, 0xAB, 0x01);
			Send(0, 0x123, 0xAC, 0x01);
			Send(0, 0x124, 0xAB, 0x01);
			// 0x1ABCDEF0 << 3 is 0xD5E6F780, and mask 0x7 frees only the three low bits.
			// 0x1ABCDEF1 shifts to 0xD5E6F788, which differs in bit 3 and is rejected.
			SetUp(2, code: 0x1ABCDEF0u << 3, mask: 0x7);
			Send(1, 0x1ABCDEF0);
			Send(1, 0x1ABCDEF1);
			// Setting up port 2 again keeps the frames it already holds, so the count is the
			// 0x123/AB frame plus 0x1ABCDEF0.
			Assert.Equal(2, CAN_RxMsgCount(0, 2));
			Assert.Equal("0 123 0 2 AB-01", Receive());
			Assert.Equal("1 1ABCDEF0 0 0 ", Receive());
		}

		[Fact]
		public void ReceivesFramesWithTimeStamps()
		{
			SetUp(1);
			SetUp(2);
			long before = Stopwatch.GetTimestamp();
			Send(0, 0x10, 1);
			Send(0, 0x11, 2);
			long after = Stopwatch.GetTimestamp();
			Assert.Equal(2, CAN_RxMsgCount(0, 2));
			Assert.Equal(_CAN_NoError, CAN_ReceiveWithoutStruct(0, 2, out _, out UInt32 id, out _, out _, new Byte[8], out UInt32 high, out UInt32 low));
			Assert.Equal(0x10u, id);
			double seconds = ((UInt64)high << 32 | low) / (double)CAN_GetSystemFreq();
			// The high:low count divided by CAN_GetSystemFreq must fall between the two Stopwatch
			// readings, so the stamp is taken on the Stopwatch clock.
			Assert.InRange(seconds, before / (double)Stopwatch.Frequency, after / (double)Stopwatch.Frequency);
			Assert.Equal(1, CAN_RxMsgCount(0, 2));
		}

		[Fact]
		public void FullBufferSetsDataOverrunUntilCleared()
		{
			SetUp(1);
			SetUp(2);
			Byte status = 0;
			// The loop sends until status bit 1 is set, and the bound of 100 keeps it finite if
			// that bit never appears.
			for (int i = 0; i < 100 && (status & 2) == 0; i++)
			{
				Send(0, 0x10, 1);
				CAN_Status(0, 2, out status);
			}
			Assert.Equal(3, status & 3);
			Assert.Equal(_CAN_NoError, CAN_ClearDataOverrun(0, 2));
			CAN_Status(0, 2, out status);
			// Clearing the overrun drops bit 1 only, and bit 0 stays set until the buffer is
			// cleared.
			Assert.Equal(1, status & 3);
			Assert.Equal(_CAN_NoError, CAN_ClearSoftBuffer(0, 2));
			Assert.Equal(0, CAN_RxMsgCount(0, 2));
			Assert.Equal(_CAN_ReceiveBufferEmpty, CAN_ReceiveWithoutStruct(0, 2, out _, out _, out _, out _, new Byte[8], out _, out _));
		}

		[Fact]
		public void DiagnosesUnacknowledgedSend()
		{
			SetUp(1);
			SetUp(2, BaudRate._4_CAN_125K);
			Assert.Equal(_CAN_NoError, CAN_Status(0, 1, out Byte status));
			Assert.Equal(0x0C, status);
			Assert.Equal(_CAN_TransmitIncomplete, Send(0, 0x10, 1));
			CAN_Status(0, 1, out status);
			Assert.Equal(0x04, status);
			Assert.Equal(_CAN_NoError, CAN_BusErrorCode(0, 1, out Byte code));
			// The first read returns the stored bus error code, and the second read returns 0, so
			// reading clears it.
			Assert.Equal(0xD9, code);
			CAN_BusErrorCode(0, 1, out code);
			Assert.Equal(0, code);
		}

		[Fact]
		public void ReadsBackWrittenRegister()
		{
			CAN_OutputByte(0, 1, 5, 0xA5);
			Assert.Equal(0xA5, CAN_InputByte(0, 1, 5));
			// The same register number on port 2 still reads 0, so the write reached port 1's
			// registers only.
			Assert.Equal(0, CAN_InputByte(0, 2, 5));
		}
	}
}
