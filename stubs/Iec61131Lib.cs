// Stand-in for the eCLR runtime's library System.Iec61131Lib, which can't be had here: only the
// members that C_COUNT uses, doing the work of the IEC 61131-3 blocks they name.
namespace System.Iec61131Lib
{
	[AttributeUsage(AttributeTargets.Class | AttributeTargets.Field)]
	public class FUNCTION_BLOCK : Attribute
	{
	}

	public struct __CSS
	{
	}

	// Rising edge: Q is true for the one call in which CLK is true after being false.
	public struct R_TRIG
	{
        public bool CLK;
        public bool Q;
        private bool M;
        
        public void __Init()
        {
            CLK = false;
            Q = false;
            M = false;
        }
        
        public void __Process()
        {
            Q = CLK && !M;
            M = CLK;
        }
	}

	// On-delay timer: Q turns true once IN has stayed true for PT milliseconds; IN false resets it.
	public struct TON
	{
        public bool IN;
        public int PT;
        public bool Q;
        private bool running;
        private int start;
        
        public void __Init()
        {
            IN = false;
            PT = 0;
            Q = false;
            running = false;
            start = 0;
        }
        
        public void __Process()
        {
            if (!IN)
            {
                running = false;
                Q = false;
                return;
            }
            if (!running)
            {
                running = true;
                start = Environment.TickCount;
            }
            // Subtraction keeps the elapsed time right across the wrap of TickCount.
            Q = Environment.TickCount - start >= PT;
        }
	}
}
