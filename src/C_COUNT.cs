/*
 * Drives a counter module through 32-bit output and input words. On IN_ACTIVATE it sends a fixed
 * series of parameter words built from IN_C_COUNT. It then reports the count from IN_INPUT_ADDRESS
 * and sends stop and start words on rising edges of IN_STOP and IN_START. __Process runs once per
 * cycle: MainOpMode picks the phase, and ParaOpMode and PrgOpMode step within it. Every word
 * passes through one shared handshake at the end of __Process, where a step puts it in OutData and
 * sets SendPara, and the handshake writes it, waits for the input's top bits to echo it, then sets
 * SendReady.
 */
using System.Iec61131Lib;


namespace ProConOS_eCLR
{
	[FUNCTION_BLOCK]
	public class C_COUNT
	{
	
        /// <summary>
        /// Times out the echo wait of the handshake: its input follows first, so it runs only while
        /// a sent word waits for its echo and restarts from zero for each word.
        /// </summary>
        [FUNCTION_BLOCK]
        public TON TON_1;
        
        /// <summary>
        /// Top-level state: 0 idle, 1 initialization, 2 running, 50 error hold.
        /// </summary>
        public short MainOpMode;
        /// <summary>
        /// SendPara and SendReady pair up as request and acknowledgement: a step sets SendPara with
        /// a word in OutData, the handshake clears it and sets SendReady once echoed, and the
        /// waiting step clears SendReady before moving on.
        /// </summary>
        public bool SendPara;
        /// <summary>
        /// True from the call a word is written until its echo or timeout; it is also the input of
        /// TON_1.
        /// </summary>
        public bool first;
        /// <summary>
        /// Word to send; after the first handshake call it holds only its bits 26 to 30 as the
        /// expected echo.
        /// </summary>
        public uint OutData;
        public bool SendReady;
        public short ParaOpMode;
        public uint Startwert;
        public uint Endwert;
        /// <summary>
        /// Snapshot of IN_C_COUNT taken at the start of initialization, so every parameter word is
        /// built from the same values even if the input changes meanwhile.
        /// </summary>
        public STR_C_COUNT InC_Count;
        public short PrgOpMode;
        [FUNCTION_BLOCK]
        public R_TRIG R_TRIG_STOP;
        [FUNCTION_BLOCK]
        public R_TRIG R_TRIG_START;
        
        public void __Init()
        {
            TON_1.__Init();
            MainOpMode = 0;
            SendPara = false;
            first = false;
            OutData = 0;
            SendReady = false;
            Startwert = 0;
            Endwert = 0;
            PrgOpMode = 0;
            R_TRIG_STOP.__Init();
            R_TRIG_START.__Init();
            OUT_OUTPUT_ADDRESS = 0;
            OUT_READY = false;
            OUT_STOP = false;
            OUT_COUNT = false;
            OUT_VALUE = 0;
            OUT_ERROR = false;
            OUT_DIAG_CODE = 0;
            OUT_ADD_DIAG_CODE = 0;
        }
        
        public void __RInit()
        {
        }
        
        public void rctor()
        {
        }
        
        public uint IN_INPUT_ADDRESS;
        public STR_C_COUNT IN_C_COUNT;
        public bool IN_ACTIVATE;
        public bool IN_STOP;
        public bool IN_START;
        public uint OUT_OUTPUT_ADDRESS;
        public bool OUT_READY;
        public bool OUT_STOP;
        public bool OUT_COUNT;
        public int OUT_VALUE;
        public bool OUT_ERROR;
        public ushort OUT_DIAG_CODE;
        public ushort OUT_ADD_DIAG_CODE;
        public short _T_Initialize_00;
        public short _T_Program_00;
        public __CSS __css;
        public bool __temp_1;
        public bool __temp_2;
        public bool __temp_3;
        public bool __temp_4;
        public bool __temp_5;
        public bool __temp_6;
        public uint __temp_7;
        public uint __temp_8;
        public uint __temp_9;
        public uint __temp_10;
        public bool __temp_11;
        public bool __temp_12;
        public bool __temp_13;
        public bool __temp_14;
        public bool __temp_15;
        public bool __temp_16;
        public bool __temp_17;
        public bool __temp_18;
        public uint __temp_19;
        public uint __temp_20;
        public uint __temp_21;
        public uint __temp_22;
        public bool __temp_23;
        public bool __temp_24;
        
        public void __Process()
        {
            
            // Activation from idle clears all outputs and diagnostics, including those left by
            // error hold, and falls straight into initialization in the same call.
            if (MainOpMode == 0 && IN_ACTIVATE)
            {
                MainOpMode = 1;
                ParaOpMode = 0;
                PrgOpMode = 0;
                SendPara = false;
                SendReady = false;
                first = false;
                OUT_READY = false;
                OUT_STOP = false;
                OUT_COUNT = false;
                OUT_VALUE = 0;
                OUT_ERROR = false;
                OUT_DIAG_CODE = 0;
                OUT_ADD_DIAG_CODE = 0;
            }
            if (MainOpMode == 1)
            {
                // Initialization sends six words in order, each step waiting for SendReady from
                // the previous send: a fixed first word, the input configuration, the start value,
                // the end value, the gate and output configuration, and a zero word.
                _T_Initialize_00 = ParaOpMode;
                if (_T_Initialize_00 == 0)
                {
                    // Step 0 needs no acknowledgement, so the first word goes out in the same call
                    // as activation.
                    OutData = 671088640;
                    InC_Count = IN_C_COUNT;
                    SendReady = false;
                    ParaOpMode = 1;
                    SendPara = true;
                }
                else if (_T_Initialize_00 == 1)
                {
                    if (SendReady)
                    {
                        SendReady = false;
                        __temp_1 = InC_Count.I_InputSwitching < 0;
                        __temp_2 = InC_Count.I_InputSwitching > 3;
                        // A range error returns at once, skipping the handshake and TON_1 for this
                        // call; the error-hold block runs on the next call. Each parameter has its
                        // own OUT_ADD_DIAG_CODE.
                        if (__temp_1 || __temp_2)
                        {
                            ParaOpMode = 0;
                            MainOpMode = 50;
                            OUT_DIAG_CODE = 65281;
                            OUT_ADD_DIAG_CODE = 2;
                            return;
                        }
                        __temp_3 = InC_Count.I_SourceGateConnection < 0;
                        __temp_4 = InC_Count.I_SourceGateConnection > 15;
                        if (__temp_3 || __temp_4)
                        {
                            ParaOpMode = 0;
                            MainOpMode = 50;
                            OUT_DIAG_CODE = 65281;
                            OUT_ADD_DIAG_CODE = 3;
                            return;
                        }
                        __temp_5 = InC_Count.I_PulseWidth < 0;
                        __temp_6 = InC_Count.I_PulseWidth > 7;
                        if (__temp_5 || __temp_6)
                        {
                            ParaOpMode = 0;
                            MainOpMode = 50;
                            OUT_DIAG_CODE = 65281;
                            OUT_ADD_DIAG_CODE = 6;
                            return;
                        }
                        // Fields are ORed below the command bits: InputSwitching 0 to 3 into bits
                        // 24 to 25, SourceGateConnection 0 to 15 into bits 20 to 23, the bus-reset
                        // flag into bit 19, PulseWidth 0 to 7 into bits 16 to 18. Example: 2, 5,
                        // true, 3 give 805306368 + 33554432 + 5242880 + 524288 + 196608 =
                        // 844824576.
                        OutData = 805306368;
                        __temp_7 = (uint) ( (ushort) InC_Count.I_InputSwitching << 24 );
                        OutData = OutData | __temp_7;
                        __temp_8 = (uint) ( (ushort) InC_Count.I_SourceGateConnection << 20 );
                        OutData = OutData | __temp_8;
                        __temp_9 = (uint) ( ( InC_Count.I_BehaviourBusReset ? 1 : 0 ) << 19 );
                        OutData = OutData | __temp_9;
                        __temp_10 = (uint) ( (ushort) InC_Count.I_PulseWidth << 16 );
                        OutData = OutData | __temp_10;
                        ParaOpMode = 2;
                        SendPara = true;
                    }
                }
                else if (_T_Initialize_00 == 2)
                {
                    if (SendReady)
                    {
                        SendReady = false;
                        Startwert = (uint) InC_Count.I_StartValue;
                        __temp_11 = Startwert < 0;
                        // The 24-bit limit keeps the value in bits 0 to 23, clear of the command
                        // bits 26 to 30. Example: 1000 gives 1073741824 | 1000 = 1073742824.
                        __temp_12 = Startwert > 16777215;
                        if (__temp_11 || __temp_12)
                        {
                            ParaOpMode = 0;
                            MainOpMode = 50;
                            OUT_DIAG_CODE = 65281;
                            OUT_ADD_DIAG_CODE = 7;
                            return;
                        }
                        OutData = 1073741824;
                        OutData = OutData | Startwert;
                        ParaOpMode = 3;
                        SendPara = true;
                    }
                }
                else if (_T_Initialize_00 == 3)
                {
                    if (SendReady)
                    {
                        SendReady = false;
                        // Same 24-bit check as the start value, with its own additional diagnostic
                        // code.
                        Endwert = (uint) InC_Count.I_EndValue;
                        __temp_13 = Endwert < 0;
                        __temp_14 = Endwert > 16777215;
                        if (__temp_13 || __temp_14)
                        {
                            ParaOpMode = 0;
                            MainOpMode = 50;
                            OUT_DIAG_CODE = 65281;
                            OUT_ADD_DIAG_CODE = 8;
                            return;
                        }
                        OutData = 1342177280;
                        OutData = OutData | Endwert;
                        ParaOpMode = 4;
                        SendPara = true;
                    }
                }
                else if (_T_Initialize_00 == 4)
                {
                    if (SendReady)
                    {
                        SendReady = false;
                        __temp_15 = InC_Count.I_Gate < 0;
                        __temp_16 = InC_Count.I_Gate > 7;
                        if (__temp_15 || __temp_16)
                        {
                            ParaOpMode = 0;
                            MainOpMode = 50;
                            OUT_DIAG_CODE = 65281;
                            OUT_ADD_DIAG_CODE = 4;
                            return;
                        }
                        __temp_17 = InC_Count.I_Output < 0;
                        __temp_18 = InC_Count.I_Output > 7;
                        if (__temp_17 || __temp_18)
                        {
                            ParaOpMode = 0;
                            MainOpMode = 50;
                            OUT_DIAG_CODE = 65281;
                            OUT_ADD_DIAG_CODE = 5;
                            return;
                        }
                        // Continuous flag into bit 23, Gate 0 to 7 into bits 20 to 22, direction
                        // flag into bit 19, Output 0 to 7 into bits 16 to 18.
                        OutData = 335544320;
                        __temp_19 = (uint) ( ( InC_Count.I_Continuous ? 1 : 0 ) << 23 );
                        OutData = OutData | __temp_19;
                        __temp_20 = (uint) ( (ushort) InC_Count.I_Gate << 20 );
                        OutData = OutData | __temp_20;
                        __temp_21 = (uint) ( ( InC_Count.I_Direction ? 1 : 0 ) << 19 );
                        OutData = OutData | __temp_21;
                        __temp_22 = (uint) ( (ushort) InC_Count.I_Output << 16 );
                        OutData = OutData | __temp_22;
                        ParaOpMode = 5;
                        SendPara = true;
                    }
                }
                else if (_T_Initialize_00 == 5)
                {
                    if (SendReady)
                    {
                        SendReady = false;
                        // A zero word is sent; its echo is an input with bits 26 to 31 all clear.
                        OutData = 0;
                        ParaOpMode = 6;
                        SendPara = true;
                    }
                }
                else if (_T_Initialize_00 == 6)
                {
                    if (SendReady)
                    {
                        SendReady = false;
                        // OUT_READY is raised only after the zero word is acknowledged, and the
                        // block then switches to running mode.
                        OUT_READY = true;
                        ParaOpMode = 0;
                        MainOpMode = 2;
                    }
                }
                else
                {
                    // A step value outside 0 to 6 drops into error hold; with no return here, the
                    // error-hold block runs in this same call.
                    ParaOpMode = 0;
                    MainOpMode = 50;
                    OUT_ERROR = true;
                    OUT_DIAG_CODE = 65535;
                    OUT_ADD_DIAG_CODE = 1;
                }
            }
            else
            {
                // Keeps ParaOpMode at 0 outside initialization, so each new activation starts from
                // step 0.
                ParaOpMode = 0;
            }
            if (MainOpMode == 2)
            {
                // Deactivation writes the command word straight to the output and returns,
                // bypassing the handshake. A pending stop or start word is dropped, so it can't
                // time out into an error while inactive.
                if (!IN_ACTIVATE)
                {
                    SendPara = false;
                    OUT_READY = false;
                    OUT_STOP = false;
                    OUT_COUNT = false;
                    OUT_VALUE = 0;
                    MainOpMode = 0;
                    OUT_OUTPUT_ADDRESS = 671088640;
                    return;
                }
                // Both edge detectors run on every running call, but the stop edge is acted on
                // only in step 0 and the start edge only in step 3; an edge in another step is
                // lost.
                R_TRIG_STOP.CLK = IN_STOP;
                R_TRIG_STOP.__Process();
                R_TRIG_START.CLK = IN_START;
                R_TRIG_START.__Process();
                _T_Program_00 = PrgOpMode;
                if (_T_Program_00 == 0)
                {
                    // Input bit 31 is treated as a module error here in step 0; the stopped step 3
                    // does not check it.
                    if ((IN_INPUT_ADDRESS & 2147483648) != 0)
                    {
                        MainOpMode = 50;
                        OUT_DIAG_CODE = 65282;
                        OUT_ADD_DIAG_CODE = 0;
                        return;
                    }
                    // The count is bits 0 to 23 and bit 24 feeds OUT_COUNT. Example: input
                    // 16777316 gives OUT_VALUE 100 and OUT_COUNT true.
                    OUT_VALUE = (int) (IN_INPUT_ADDRESS & 16777215);
                    OUT_COUNT = (IN_INPUT_ADDRESS & 16777216) != 0;
                    if (R_TRIG_STOP.Q)
                    {
                        // Stopping sends this word, then a zero word in step 1; OUT_READY stays
                        // false until the restart sequence completes in step 5.
                        OutData = 536870912;
                        OUT_READY = false;
                        SendPara = true;
                        PrgOpMode = 1;
                    }
                }
                else if (_T_Program_00 == 1)
                {
                    if (SendReady)
                    {
                        SendReady = false;
                        OutData = 0;
                        SendPara = true;
                        PrgOpMode = 2;
                    }
                }
                else if (_T_Program_00 == 2)
                {
                    if (SendReady)
                    {
                        SendReady = false;
                        // Step 2 only waits for the zero word's acknowledgement before entering
                        // the stopped state.
                        PrgOpMode = 3;
                    }
                }
                else if (_T_Program_00 == 3)
                {
                    // While stopped the count is still reported, without the bit-31 check.
                    OUT_STOP = true;
                    OUT_VALUE = (int) (IN_INPUT_ADDRESS & 16777215);
                    OUT_COUNT = (IN_INPUT_ADDRESS & 16777216) != 0;
                    if (R_TRIG_START.Q)
                    {
                        OUT_STOP = false;
                        // Restart mirrors the stop sequence: this word, then a zero word, then
                        // OUT_READY again in step 5.
                        OutData = 603979776;
                        SendPara = true;
                        PrgOpMode = 4;
                    }
                }
                else if (_T_Program_00 == 4)
                {
                    if (SendReady)
                    {
                        SendReady = false;
                        OutData = 0;
                        SendPara = true;
                        PrgOpMode = 5;
                    }
                }
                else if (_T_Program_00 == 5)
                {
                    if (SendReady)
                    {
                        SendReady = false;
                        OUT_READY = true;
                        PrgOpMode = 0;
                    }
                }
                else
                {
                    // Unknown step: error hold, whose block runs in this same call.
                    MainOpMode = 50;
                    PrgOpMode = 0;
                    OUT_ERROR = true;
                    OUT_DIAG_CODE = 65535;
                    OUT_ADD_DIAG_CODE = 1;
                }
            }
            if (MainOpMode == 50)
            {
                // Error hold clears the data outputs and sets OUT_ERROR on every call while
                // leaving the diagnostic codes as set. It ends only when IN_ACTIVATE goes false,
                // and OUT_ERROR and the codes remain until the next activation clears them.
                OUT_READY = false;
                OUT_STOP = false;
                OUT_COUNT = false;
                OUT_VALUE = 0;
                OUT_ERROR = true;
                if (!IN_ACTIVATE)
                {
                    MainOpMode = 0;
                    OUT_OUTPUT_ADDRESS = 671088640;
                }
            }
            // Handshake shared by all steps; it runs only while a request is pending and not yet
            // acknowledged.
            __temp_23 = SendPara;
            __temp_24 = !( SendReady );
            if (__temp_23 && __temp_24)
            {
                if (!first)
                {
                    first = true;
                    // The first call of a request writes the word and keeps only bits 26 to 30 as
                    // the expected echo; comparison starts on the next call. Example: 1073742824
                    // becomes 1073741824.
                    OUT_OUTPUT_ADDRESS = OutData;
                    OutData = OutData & 2080374784;
                }
                else if ((IN_INPUT_ADDRESS & 4227858432) == OutData)
                {
                    first = false;
                    SendPara = false;
                    SendReady = true;
                }
                else if (TON_1.Q)
                {
                    first = false;
                    SendPara = false;
                    if ((IN_INPUT_ADDRESS & 2147483648) != 0)
                    {
                        MainOpMode = 50;
                        OUT_DIAG_CODE = 65282;
                        OUT_ADD_DIAG_CODE = 0;
                    }
                    else
                    {
                        MainOpMode = 50;
                        OUT_DIAG_CODE = 65281;
                        OUT_ADD_DIAG_CODE = 1;
                    }
                }
            }
            else
            {
                // Clearing first stops and resets TON_1 whenever no request is pending.
                first = false;
            }
            TON_1.IN = first;
            // Timer input and preset are set after the handshake, so the TON_1.Q read above comes
            // from the previous call.
            TON_1.PT = 2000;
            TON_1.__Process();
        }
	};
}
