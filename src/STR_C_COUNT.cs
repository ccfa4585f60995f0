namespace ProConOS_eCLR
{
	// Parameter set of C_COUNT. A struct, so that InC_Count = IN_C_COUNT takes a copy. The fields
	// are signed, because C_COUNT checks each number for < 0.
	public struct STR_C_COUNT
	{
        public short I_InputSwitching;
        public short I_SourceGateConnection;
        public bool I_BehaviourBusReset;
        public short I_PulseWidth;
        public int I_StartValue;
        public int I_EndValue;
        public bool I_Continuous;
        public short I_Gate;
        public bool I_Direction;
        public short I_Output;
	}
}
