using System;
using System.Runtime.InteropServices;
namespace PISOCAN_x64
{
	/// <summary>
	/// Static P/Invoke wrapper over pisocanx64.dll; every import binds to that native library by
	/// name, so the DLL must be loadable by a 64-bit process at call time, and a missing or
	/// mismatched library surfaces only on the first call as a DllNotFoundException or
	/// BadImageFormatException.
	/// </summary>
	public class PISOCAN
    {
		#region Enumerations
		/// <summary>
		/// Defines the CAN bus baud rates
		/// </summary>
        public enum BaudRate: byte
        {
		    /// <summary>
		    /// Because the enum is declared as byte and passed straight to CAN_ConfigWithoutStruct,
		    /// the native side sees these ordinals, so members must keep this order: the
		    /// user-defined entry is 0 and 10K is 1 through 1000K at 8. Only with this value are
		    /// the BT0 and BT1 arguments meant to carry the bit timing.
		    /// </summary>
		    _0_user_define,	    //为使用者自订BT0和BT1值
		    /// <summary>
		    /// Reordering or inserting a member here shifts every later ordinal and silently
		    /// configures a different bus speed on the board.
		    /// </summary>
		    _1_CAN_10K,		    //为CAN BUS速率10K
		    _2_CAN_20K,         //为CAN BUS速率20K
		    _3_CAN_50K,		    //为CAN BUS速率50K
		    _4_CAN_125K,	    //为CAN BUS速率125K
		    _5_CAN_250K,	    //为CAN BUS速率250K
		    _6_CAN_500K,	    //为CAN BUS速率500K
		    _7_CAN_800K,	    //为CAN BUS速率800K
		    /// <summary>
		    /// Values above 8 have no named member; casting a larger byte into BaudRate still
		    /// compiles and reaches the driver unchecked on this side.
		    /// </summary>
		    _8_CAN_1000K,	    //为CAN BUS速率1000K
        }
		#endregion

		#region Constant Number
		/// <summary>
		/// Most imports return a UInt16 that is compared against these codes, with zero meaning
		/// success; they are int while the imports return UInt16, so comparisons rely on implicit
		/// widening.
		/// </summary>
		public const int _CAN_NoError		      =  0;
		/// <summary>
		/// The numbering must stay in step with the native driver's return values, since callers
		/// map results by value alone, and the codes run contiguously from 0 to 24.
		/// </summary>
		public const int _CAN_DriverError	      =  1;
		public const int _CAN_ActiveBoardError	  =  2;
		public const int _CAN_BoardNumberError	  =  3;
		public const int _CAN_PortNumberError	  =  4;
		/// <summary>
		/// The reset and soft reset codes are distinct so a caller can tell a failed hardware reset
		/// from a failed soft reset.
		/// </summary>
		public const int _CAN_ResetError		  =  5;
		public const int _CAN_SoftResetError	  =  6;
		public const int _CAN_InitError		      =  7;
		public const int _CAN_ConfigError		  =  8;
		/// <summary>
		/// SetACR and SetAMR name the acceptance code and mask registers written by the
		/// configuration call, so a filter write failure is reported separately from a baud rate
		/// failure.
		/// </summary>
		public const int _CAN_SetACRError		  =  9;
		public const int _CAN_SetAMRError		  =  10;
		public const int _CAN_SetBaudRateError	  =  11;
		/// <summary>
		/// Codes 12 through 15 pair enable and disable of the receive interrupt with install and
		/// remove of the IRQ; a caller that installed an IRQ should still remove it on exit even
		/// after one of these failures.
		/// </summary>
		public const int _CAN_EnableRxIrqFailure  =  12;
		public const int _CAN_DisableRxIrqFailure =  13;
		public const int _CAN_InstallIrqFailure   =  14;
		public const int _CAN_RemoveIrqFailure	  =  15;
		/// <summary>
		/// Codes 16 and 17 are transmit-side results; a locked buffer or an incomplete transmission
		/// is a condition a caller may retry rather than a configuration fault.
		/// </summary>
		public const int _CAN_TransmitBufferLocked=  16;
		public const int _CAN_TransmitIncomplete  =  17;
		/// <summary>
		/// An empty receive buffer is reported as an error code, so a polling receive loop should
		/// treat 18 as "nothing yet" and not as a failure.
		/// </summary>
		public const int _CAN_ReceiveBufferEmpty  =  18;
		/// <summary>
		/// A data overrun means messages were lost before they were read; the port stays in that
		/// state until the overrun is cleared.
		/// </summary>
		public const int _CAN_DataOverrun		  =  19;
		public const int _CAN_ReceiveError		  =  20;
		/// <summary>
		/// Codes 21 and 22 describe the driver's software buffer rather than the controller's own
		/// receive buffer, so they can occur even when the hardware reports no error.
		/// </summary>
		public const int _CAN_SoftBufferIsEmpty	  =  21;
		public const int _CAN_SoftBufferIsFull    =  22;
		/// <summary>
		/// A timeout and an ISR install error close the list; any code added here must match a new
		/// native value, not merely the next free number.
		/// </summary>
		public const int _CAN_TimeOut			  =  23;
		public const int _CAN_InstallIsrError	  =  24;
		#endregion
        
		#region Import System call
		#region Appendix B: DLL Functions
		
		#region Auxiliary Functions
		#region 1. Getting the version of PISO-CAN200 DLL
		/// <summary>
		/// The function is used to obtain the current version of PISOCAN DLL.
		/// </summary>
		[DllImport("pisocanx64.dll")]
        public static extern UInt16 CAN_GetDllVersion();
		#endregion
		#region 2.Getting total board number of PISO-CAN200 DLL
		/// <summary>
		/// The function is used to obtain the total board number.
		/// </summary>
		[DllImport("pisocanx64.dll")]
		public static extern UInt16 CAN_TotalBoard();
		#endregion
		#region 3. Getting designated board information
		/// <summary>
		/// The function is used to obtain the designated board information.
		/// The information include: vendor ID, device ID, sub vendor ID,
		/// sub device ID, sub auxiliary ID and irq number.
		/// </summary>
		[DllImport("pisocanx64.dll")]
		public static extern UInt16 CAN_GetBoardInf(Byte BoardNo, out UInt32 dwVID, out UInt32 dwDID, out UInt32 dwSVID, out UInt32 dwSDID, out UInt32 dwSAuxID, out UInt32 dwIrqNo);
		#endregion
		#region 4. Getting designated board port amount
		/// <summary>
		/// The function is used to obtain the supporting port number of 
		/// the designated board.
		/// </summary>
		[DllImport("pisocanx64.dll")]
		public static extern UInt16 CAN_GetCardPortNum(Byte BoardNo, out Byte bGetPortNum);
		#endregion
		#region 5. Activating the PISO-CAN200.DLL
		/// <summary>
		/// The function is used to Activate the designated board, initialize
		/// the IDR, ISA/PCI/PCIe Delay, clear and initialize all interrups.
		/// After activating DLL, the errors on DLL driver can be detected.
		/// </summary>
		[DllImport("pisocanx64.dll")]
		public static extern UInt16 CAN_ActiveBoard(Byte BoardNo);
		#endregion
		#region 6. Closing PISO-CAN200.DLL
		/// <summary>
		/// The function is use to close the designated board.
		/// </summary>
		[DllImport("pisocanx64.dll")]
		public static extern UInt16 CAN_CloseBoard(Byte BoardNo);
		#endregion
		#region 7. Detecting the board activation status
		/// <summary>
		/// The function is used to detect the board activition status.
		/// If the board is activated, it will return _CAN_NoError.
		/// </summary>
		[DllImport("pisocanx64.dll")]
		public static extern UInt16 CAN_BoardIsActive(Byte BoardNo);
		#endregion

		#endregion

		#region CAN Setup Functions
		#region 1. Performing hardware reset
		/// <summary>
		/// This function is used to perform hardware reset. The hardware reset cause
		/// the CAN Controller (SJA1000) to enter RESET mode. The RESET mode allows 
		/// users to access all the SJA1000 controller's registers. In this mode,
		/// the acceptance code, the acceptance mask, baud rates (BT0/BT1), the output 
		/// control register (OCR) and the clock divider register (CDR) can be
		/// written, and the status register and error counter can be read.
		/// 
		/// Warning: Before the port begins working, the function must be called
		/// first.
		/// </summary>
        [DllImport("pisocanx64.dll")]
        public static extern UInt16 CAN_Reset(Byte BoardNo, Byte Port);
		#endregion
		#region 2. Performing initialize
		/// <summary>
		/// The function is used to perform initialize. Normal mode, enabling all
		/// interrupts, disabling CAN interrupt to ICU, and clearing CAN interrupt
		/// status
		/// </summary>
		[DllImport("pisocanx64.dll")]
        public static extern UInt16 CAN_Init(Byte BoardNo, Byte Port);
		#endregion
		#region 3. Setting SJA1000 controller
		/// <summary>
		/// The function is used to set the SJA1000 operation mode without a
		/// structure: acceptance code, acceptance mask, baud rate and the
		/// user defined BT0/BT1 values.
		/// </summary>
		[DllImport("pisocanx64.dll")]
		public static extern UInt16 CAN_ConfigWithoutStruct(Byte BoardNo, Byte Port, UInt32 AccCode, UInt32 AccMask, BaudRate BaudRate, byte BT0, byte BT1);
		#endregion
		#region 4. Enabling CAN dedicated interrupt enable bit
		/// <summary>
		/// The function is used to enable CAN messages receiving interrupt.
		/// After enabling, the interrupt controller (8259) can monitor CAN 
		/// controller (SJA1000) for messages received.
		/// </summary>
		[DllImport("pisocanx64.dll")]
		public static extern UInt16 CAN_EnableRxIrq(Byte BoardNo, Byte Port);
		#endregion
		#region 5. Disabling CAN dedicated interrupt enable bit
		/// <summary>
		/// The function is used to disable CAN messages received interrupt.
		/// The interrupt controller (8259) will not monitor CAN controller
		/// (SJA1000) for messages received.
		/// </summary>
		[DllImport("pisocanx64.dll")]
		public static extern UInt16 CAN_DisableRxIrq(Byte BoardNo, Byte Port);
		#endregion
		#region 6. Getting the CAN status of dedicated interrupt vector from ICU
		/// <summary>
		/// The function is used to get the status of CAN dedicated interrupt
		/// vector of ICU, the bit2 of the parameter status means 1:CAN operation
		/// interrupt and 0:CAN message interrupt; the bit1 of the parameter 
		/// status means 1:CAN BUS error detection interrupt and 0:CAN Transmit
		/// interrupt; the bit0 of the parameter status means 1:CAN 
		/// Receive interrupt and 0:No Receive interrupt.
		/// Note:
		/// ISA is 1:High-level and 0:Low-level
		/// PCI/PCIe is 1:Active and 0:No Active
		/// </summary>
		[DllImport("pisocanx64.dll")]
        public static extern UInt16 CAN_RxIrqStatus(Byte BoardNo, Byte Port, out Byte bStatus); 
		#endregion
		#region 7. Installing IRQ
		/// <summary>
		/// Invoke the function to manage relative IRQ interrupt or relative ISR program. 
		/// When returning to Windows system, users must execute CAN_RemoveIrq( ) to remove
		/// the relative IRQ interrupt and ISR program; otherwise, the resource of 
		/// relative IRQ will stay occupied by the board.
		/// </summary>
        [DllImport("pisocanx64.dll")]
        public static extern UInt16 CAN_InstallIrq(Byte BoardNo);
		#endregion
		#region 8. Removing IRQ
		/// <summary>
		/// Invoke the function to remove relative IRQ interrupt or relative 
		/// ISR program. When returning to Windows system, users must execute
		/// this function to remove the relative IRQ interrupt and ISR program; 
		/// otherwise, the resource of relative IRQ cannot be removed.
		/// (this resource includes I/O Port and IRQ)
		/// </summary>
		[DllImport("pisocanx64.dll")]
		public static extern UInt16 CAN_RemoveIrq(Byte BoardNo);
		#endregion

		#endregion
		
		#region CAN BUS Receive/Transmit Functions
		#region 1. Getting the CAN dedicated interrupt vector form interrupt controller
		/// <summary>
		/// The function is used to get the CAN dedicated interrupt vector form 
		/// interrupt controller. The bit2 of the parameter status means 1:CAN
		/// operation interrupt and 0:CAN message interrupt; the bit1 of the 
		/// parameter status means 1:CAN BUS error detection interrupt and 0:
		/// CAN Transmit interrupt; the bit 0 of the parameter status means 
		/// 1:CAN Receive interrupt and 0:No Receive interrupt.
		/// </summary>
		[DllImport("pisocanx64.dll")]
		public static extern UInt16 CAN_IrqStatus(Byte BoardNo, out Byte bStatus);
		#endregion
		#region 2. Getting the CAN controller information
		/// <summary>
		/// The function is used to get the SJA1000 controller status.
		/// Note: The relational ISA level is 1:ACTIVE and 0:No ACTIVE.
		/// The relational PCI/PCIe signal is 1:No_ACTIVE and 0:ACTIVE.
		/// </summary>
		[DllImport("pisocanx64.dll")]
		public static extern UInt16 CAN_Status(Byte BoardNo, Byte Port, out Byte bStatus);
		#endregion
		#region 3. Sending message by non-structure
		
		/// <summary>
		/// This funciton is used to send CAN message when messages are transmitted
		/// without structures
		/// </summary>
		[DllImport("pisocanx64.dll")]
		public static extern UInt16 CAN_SendWithoutStruct(Byte BoardNo, Byte Port, Byte Mode, UInt32 Id, Byte Rtr, Byte Dlen, [In(), Out()] Byte[] Data);
		
		
		/// <summary>
		/// This funciton is used to send CAN message in no checking mode.
		/// Important! no checking mode must only used for send data in 
		/// transmit buffer.
		/// </summary>
		[DllImport("pisocanx64.dll")]
		public static extern UInt16 CAN_SendWithoutStruct_NoChk(Byte BoardNo, Byte Port, Byte Mode, UInt32 Id, Byte Rtr, Byte Dlen, [In(), Out()] Byte[] Data);
		#endregion
		#region 4. Getting the number detection between receive buffer and remote port
		/// <summary>
		/// This function is used to detect the number of received messages
		/// waiting in the receive buffer of the port.
		/// </summary>
		[DllImport("pisocanx64.dll")]
		public static extern UInt16 CAN_RxMsgCount(Byte BoardNo, Byte Port);
		#endregion
		#region 5. Receiving the CAN message
		/// <summary>
		/// The function is used to receive a CAN message without structure: mode,
		/// id, rtr, data length, data and the high/low time stamps of the message.
		/// </summary>
		[DllImport("pisocanx64.dll")]
        public static extern UInt16 CAN_ReceiveWithoutStruct(Byte BoardNo, Byte Port, out Byte Mode, out UInt32 Id, out Byte Rtr, out Byte Dlen, [In(), Out()] Byte[] Data, out UInt32 H_MsgTimeStamps, out UInt32 L_MsgTimeStamps);
		#endregion
		#region 6. Clearing CAN soft-buffer
		/// <summary>
		/// The function is used to clear CAN Receive and transmit data length and data
		/// start address pointer of soft-buffer.
		/// </summary>
		[DllImport("pisocanx64.dll")]
        public static extern UInt16 CAN_ClearSoftBuffer(Byte BoardNo, Byte Port);
		#endregion
		#region 7. Clearing CAN data overrun
		/// <summary>
		/// The function is used to clear CAN controller data overrun.
		/// </summary>
		[DllImport("pisocanx64.dll")]
        public static extern UInt16 CAN_ClearDataOverrun(Byte BoardNo, Byte Port);
		#endregion
		#endregion
		
		#region PISO-CAN200 Information Return Function
		#region 1. Writing a byte to the port
		/// <summary>
		/// The function is used to write a byte value at the given offset of the port.
		/// </summary>
		[DllImport("pisocanx64.dll")]
		public static extern void CAN_OutputByte(Byte BoardNo, Byte Port, UInt16 wOffset, Byte bValue);
		#endregion
		#region 2. Reading a byte from the port
		/// <summary>
		/// The function is used to read a byte value at the given offset of the port.
		/// </summary>
		[DllImport("pisocanx64.dll")]
		public static extern Byte CAN_InputByte(Byte BoardNo, Byte Port, UInt16 wOffset);
		#endregion
		#region 3. Getting the system frequency
		/// <summary>
		/// The function is used to get the system frequency.
		/// </summary>
		[DllImport("pisocanx64.dll")]
		public static extern UInt64 CAN_GetSystemFreq();
		#endregion
		#region 4. Getting the CAN bus error code
		/// <summary>
		/// The function is used to get the CAN bus error code of the port.
		/// </summary>
		[DllImport("pisocanx64.dll")]
		public static extern UInt16 CAN_BusErrorCode(Byte BoardNo, Byte Port, out Byte bErrorCode);
		#endregion
		#endregion
		#endregion
		#endregion
	}
}
