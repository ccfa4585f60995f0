using System;
using System.Threading;
using stubs;

namespace ProConOS_eCLR
{
	// Does the runtime's part: one C_COUNT, __Init() once, then a cycle about every 10 ms with the
	// bus between the block and the counter terminal. The inputs follow a PLC program's run.
	public static class Program
	{
        public static void Main()
        {
            var block = new C_COUNT();
            var terminal = new CounterTerminal();
            block.__Init();
            block.IN_C_COUNT = new STR_C_COUNT { I_InputSwitching = 2, I_SourceGateConnection = 5,
                I_BehaviourBusReset = true, I_PulseWidth = 3, I_StartValue = 100, I_EndValue = 5000,
                I_Continuous = true, I_Gate = 3, I_Direction = true, I_Output = 2 };
            string last = null;
            for (int cycle = 0; cycle < 200; cycle++)
            {
                // A pulse every fifth cycle; the terminal counts it only while counting.
                if (cycle >= 30 && cycle % 5 == 0)
                    terminal.Pulse();
                block.IN_STOP = cycle >= 80;
                block.IN_START = cycle >= 120;
                block.IN_ACTIVATE = cycle < 180;
                block.IN_INPUT_ADDRESS = terminal.Exchange(block.OUT_OUTPUT_ADDRESS);
                block.__Process();
                string line = string.Format("OUT_OUTPUT_ADDRESS=0x{0:X8} READY={1} STOP={2} COUNT={3} VALUE={4} ERROR={5} DIAG={6}/{7}",
                    block.OUT_OUTPUT_ADDRESS, block.OUT_READY, block.OUT_STOP, block.OUT_COUNT, block.OUT_VALUE,
                    block.OUT_ERROR, block.OUT_DIAG_CODE, block.OUT_ADD_DIAG_CODE);
                if (line != last)
                    Console.WriteLine("cycle {0,3}: {1}", cycle, last = line);
                Thread.Sleep(10);
            }
        }
	}
}
