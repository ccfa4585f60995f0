// Stand-in for the counter terminal on the bus: it echoes each command word's acknowledge bits,
// takes the start value, stop and start commands, and counts the pulses it is given.
namespace stubs
{
	public class CounterTerminal
	{
        public uint Count;
        public bool Counting = true;
        
        // One bus cycle: takes the block's output word and gives back the input word.
        public uint Exchange(uint output)
        {
            if ((output & 0xFF000000) == 0x40000000)
                Count = output & 0xFFFFFF;
            else if (output == 0x20000000)
                Counting = false;
            else if (output == 0x24000000)
                Counting = true;
            return (output & 0x7C000000) | (Counting ? 0x1000000u : 0) | Count;
        }
        
        // One pulse on the counter input.
        public void Pulse()
        {
            if (Counting)
                Count = (Count + 1) & 0xFFFFFF;
        }
	}
}
