/*
 * xUnit tests that run one C_COUNT through simulated bus cycles and check its outputs and the
 * sequence of words it puts on the bus. Each test activates the block with a parameter set, then
 * drives cycles in which Cycle builds the input word from the echoed bits of the last output word
 * plus extra bits. xUnit creates a new class instance for each test, so block, words and lastWord
 * start fresh, and __Init runs before any cycle. The timeout tests loop with Thread.Sleep because
 * the timeouts they expect are measured in seconds of real time.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using Xunit;

namespace ProConOS_eCLR.Tests
{
	public class C_COUNTTests
	{
        private readonly C_COUNT block = new C_COUNT();
        /// <summary>
        /// An output word is added only when it differs from the previous one, so repeats across
        /// cycles collapse into one entry, and a return to 0 shows as its own entry.
        /// </summary>
        private readonly List<uint> words = new List<uint>();
        /// <summary>
        /// Starts at 0, so an output of 0 in the first cycles is not recorded.
        /// </summary>
        private uint lastWord;
        
        public C_COUNTTests()
        {
            block.__Init();
        }
        
        private static STR_C_COUNT Valid()
        {
            return new STR_C_COUNT { I_InputSwitching = 2, I_SourceGateConnection = 5, I_BehaviourBusReset = true,
                I_PulseWidth = 3, I_StartValue = 100, I_EndValue = 5000, I_Continuous = true, I_Gate = 3,
                I_Direction = true, I_Output = 2 };
        }
        
        // One runtime cycle. The terminal echoes bits 26 to 30 of the output word, the rest of the
        // input word is given as extra; each new output word is recorded.
        private void Cycle(uint extra = 0, bool echo = true)
        {
            // With echo false, the input word holds only extra, so no command word is ever
            // acknowledged.
            block.IN_INPUT_ADDRESS = (echo ? block.OUT_OUTPUT_ADDRESS & 0x7C000000 : 0) | extra;
            block.__Process();
            if (block.OUT_OUTPUT_ADDRESS != lastWord)
                words.Add(lastWord = block.OUT_OUTPUT_ADDRESS);
        }
        
        private void Run(int cycles, uint extra = 0)
        {
            for (int i = 0; i < cycles; i++)
                Cycle(extra);
        }
        
        private void Activate(STR_C_COUNT para)
        {
            block.IN_C_COUNT = para;
            block.IN_ACTIVATE = true;
            // Twenty cycles without any sleep are expected to finish the whole parameter exchange
            // long before any timer can expire.
            Run(20);
        }
        
        [Fact]
        public void ActivationSendsParameterWordsThenReady()
        {
            Activate(Valid());
            // The third and fourth words carry I_StartValue 100 and I_EndValue 5000 in their low
            // bits, and the final 0 is the idle word after ready.
            Assert.Equal(new uint[] { 0x28000000, 0x325B0000, 0x40000000 | 100, 0x50000000 | 5000,
                0x14000000 | 0x800000 | 0x300000 | 0x80000 | 0x20000, 0 }, words);
            Assert.True(block.OUT_READY);
            Assert.False(block.OUT_ERROR);
        }
        
        [Theory]
        [InlineData("I_InputSwitching", 4, 2)]
        [InlineData("I_SourceGateConnection", 16, 3)]
        [InlineData("I_PulseWidth", 8, 6)]
        [InlineData("I_StartValue", 0x1000000, 7)]
        [InlineData("I_EndValue", -1, 8)]
        [InlineData("I_Gate", 8, 4)]
        [InlineData("I_Output", -1, 5)]
        public void ParameterOutOfRangeGivesError(string field, int value, int addDiagCode)
        {
            // The struct is boxed so that SetValue changes the boxed copy; called on a struct
            // variable, it would change only a temporary copy. ChangeType turns the int into a
            // short where the field needs one.
            object para = Valid();
            var info = typeof(STR_C_COUNT).GetField(field);
            info.SetValue(para, System.Convert.ChangeType(value, info.FieldType));
            Activate((STR_C_COUNT) para);
            Assert.True(block.OUT_ERROR);
            Assert.False(block.OUT_READY);
            Assert.Equal(65281, block.OUT_DIAG_CODE);
            Assert.Equal(addDiagCode, block.OUT_ADD_DIAG_CODE);
        }
        
        [Fact]
        public void CountShowsInputWordUntilModuleError()
        {
            Activate(Valid());
            // 0x1000000 is the bit the terminal sets while counting, and the low 24 bits, 1234,
            // are expected in OUT_VALUE.
            Cycle(0x1000000 | 1234);
            Assert.Equal(1234, block.OUT_VALUE);
            Assert.True(block.OUT_COUNT);
            // Setting bit 31 is expected to raise module error 65282 within two cycles and to
            // clear OUT_VALUE.
            Run(2, 0x80000000 | 0x1000000 | 1235);
            Assert.True(block.OUT_ERROR);
            Assert.Equal(0, block.OUT_VALUE);
            Assert.Equal(65282, block.OUT_DIAG_CODE);
            Assert.Equal(0, block.OUT_ADD_DIAG_CODE);
        }
        
        [Fact]
        public void StopAndStartSendCommandsAndKeepCount()
        {
            Activate(Valid());
            words.Clear();
            block.IN_STOP = true;
            Run(6, 77);
            Assert.Equal(new uint[] { 0x20000000, 0 }, words);
            Assert.True(block.OUT_STOP);
            Assert.False(block.OUT_READY);
            Assert.Equal(77, block.OUT_VALUE);
            words.Clear();
            block.IN_START = true;
            Run(5, 77);
            Assert.Equal(new uint[] { 0x24000000, 0 }, words);
            Assert.True(block.OUT_READY);
            Assert.False(block.OUT_STOP);
        }
        
        [Fact]
        public void DeactivationClearsOutputsAndRestartsAfterError()
        {
            Activate(Valid());
            block.IN_ACTIVATE = false;
            Cycle(0x1000000 | 5);
            Assert.False(block.OUT_READY || block.OUT_STOP || block.OUT_COUNT);
            Assert.Equal(0, block.OUT_VALUE);
            // After deactivation, the output word is expected to be 0x28000000, which is the first
            // word of the activation sequence.
            Assert.Equal(0x28000000u, block.OUT_OUTPUT_ADDRESS);
            var para = Valid();
            para.I_Gate = 8;
            Activate(para);
            Assert.True(block.OUT_ERROR);
            block.IN_ACTIVATE = false;
            // One cycle with activation off must come before reactivation can clear the error.
            Cycle();
            Activate(Valid());
            Assert.True(block.OUT_READY);
            Assert.False(block.OUT_ERROR);
            // Deactivation while the stop word awaits its echo must not time out into an error.
            block.IN_STOP = true;
            Cycle();
            block.IN_ACTIVATE = false;
            var clock = Stopwatch.StartNew();
            // 2300 ms runs past the two-second echo timeout that NoEchoTimesOutAfterTwoSeconds
            // checks.
            while (clock.ElapsedMilliseconds < 2300)
            {
                Cycle();
                Thread.Sleep(10);
            }
            Assert.False(block.OUT_ERROR);
            Assert.Equal(0, block.OUT_DIAG_CODE);
        }
        
        [Theory]
        [InlineData(0u, 65281, 1)]
        [InlineData(0x80000000u, 65282, 0)]
        public void NoEchoTimesOutAfterTwoSeconds(uint input, int diagCode, int addDiagCode)
        {
            block.IN_ACTIVATE = true;
            var clock = Stopwatch.StartNew();
            // The loop stops at the first error or after 3000 ms, and InRange then requires that
            // the error came between 1.9 and 3 seconds.
            while (!block.OUT_ERROR && clock.ElapsedMilliseconds < 3000)
            {
                Cycle(input, false);
                Thread.Sleep(10);
            }
            Assert.True(block.OUT_ERROR);
            Assert.InRange(clock.ElapsedMilliseconds, 1900, 3000);
            Assert.Equal(diagCode, block.OUT_DIAG_CODE);
            Assert.Equal(addDiagCode, block.OUT_ADD_DIAG_CODE);
        }
	}
}
