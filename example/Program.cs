using System;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using static PISOCAN_x64.PISOCAN;
namespace PISOCAN_Example
{
	/// <summary>
	/// Sends one frame on port 1 of board 0 and prints it as port 2 receives it. The frame's id
	/// and data bytes are the arguments, in hex: dotnet run --project example -- 123 11 22 33
	/// </summary>
	class Program
	{
		/// <summary>
		/// Prints a call that did not return _CAN_NoError, with its result, and ends the program.
		/// </summary>
		static void Check(UInt16 result, [CallerArgumentExpression("result")] string call = "")
		{
			if (result == _CAN_NoError)
				return;
			Console.Error.WriteLine("{0} returned {1}", call, result);
			Environment.Exit(1);
		}

		static int Main(string[] args)
		{
			if (args.Length < 1 || args.Length > 9)
			{
				Console.Error.WriteLine("usage: dotnet run --project example -- ID [DATA ...] (hex, at most 8 data bytes)");
				return 1;
			}
			UInt32 id = UInt32.Parse(args[0], NumberStyles.HexNumber);
			Byte[] data = new Byte[8];
			Byte dlen = (Byte)(args.Length - 1);
			for (int i = 0; i < dlen; i++)
				data[i] = Byte.Parse(args[i + 1], NumberStyles.HexNumber);

			Console.WriteLine("Driver version: 0x{0:X4}, boards: {1}", CAN_GetDllVersion(), CAN_TotalBoard());
			Check(CAN_GetBoardInf(0, out UInt32 vid, out UInt32 did, out UInt32 svid, out UInt32 sdid, out UInt32 sauxid, out UInt32 irq));
			Check(CAN_GetCardPortNum(0, out Byte ports));
			Console.WriteLine("Board 0: VID 0x{0:X4}, DID 0x{1:X4}, SVID 0x{2:X4}, SDID 0x{3:X4}, SAuxID 0x{4:X4}, IRQ {5}, ports: {6}", vid, did, svid, sdid, sauxid, irq, ports);

			Check(CAN_ActiveBoard(0));
			Check(CAN_InstallIrq(0));
			for (Byte port = 1; port <= 2; port++)
			{
				Check(CAN_Reset(0, port));
				Check(CAN_ConfigWithoutStruct(0, port, 0, 0xFFFFFFFF, BaudRate._6_CAN_500K, 0, 0));
				Check(CAN_Init(0, port));
			}
			Check(CAN_EnableRxIrq(0, 2));

			Byte mode = (Byte)(id > 0x7FF ? 1 : 0);
			Check(CAN_SendWithoutStruct(0, 1, mode, id, 0, dlen, data));
			for (int wait = 0; wait < 100 && CAN_RxMsgCount(0, 2) == 0; wait++)
				Thread.Sleep(10);
			Check(CAN_ReceiveWithoutStruct(0, 2, out mode, out id, out Byte rtr, out dlen, data, out UInt32 high, out UInt32 low));
			double seconds = (((UInt64)high << 32) | low) / (double)CAN_GetSystemFreq();
			Console.WriteLine("Port 2 received: mode {0}, id 0x{1:X}, rtr {2}, dlen {3}, data [{4}], at {5:F6} s",
				mode, id, rtr, dlen, string.Join(" ", data.Take(dlen).Select(b => b.ToString("X2"))), seconds);

			Check(CAN_RemoveIrq(0));
			Check(CAN_CloseBoard(0));
			return 0;
		}
	}
}
