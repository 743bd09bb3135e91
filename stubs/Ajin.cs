// Stand-in for Ajin's AXL/AXD digital IO library (a native board driver, not to be had here):
// one board of two modules, 16 inputs and 16 outputs each, kept in memory. Offsets run over all
// modules. Only the calls the plug-in makes, plus CAXL.BoardPresent and CAXD.SetInput for tests.
using System;

public static class CAXL
{
    internal const uint OK = 0;
    internal const uint NO_BOARD = 1001;
    internal const uint NOT_OPEN = 1002;

    /// <summary>A test sets it false to take the board away; the library then fails to open.</summary>
    public static bool BoardPresent { get; set; } = true;

    private static bool s_opened;

    public static uint AxlOpen(int lIrqNo)
    {
        if (!BoardPresent)
            return NO_BOARD;
        s_opened = true;
        return OK;
    }

    public static uint AxlClose()
    {
        if (!s_opened)
            return NOT_OPEN;
        s_opened = false;
        return OK;
    }

    public static int AxlIsOpened()
    {
        return s_opened ? 1 : 0;
    }
}

public static class CAXHS
{
    public delegate void AXT_INTERRUPT_PROC(int nActiveNo, uint uFlag);
}

public static class CAXD
{
    private const uint BAD_MODULE = 1003;
    private const uint BAD_OFFSET = 1004;

    private const int MODULE_COUNT = 2;
    private const int POINTS_PER_MODULE = 16;

    private static readonly bool[] s_inputs = new bool[MODULE_COUNT * POINTS_PER_MODULE];
    private static readonly bool[] s_outputs = new bool[MODULE_COUNT * POINTS_PER_MODULE];
    private static readonly CAXHS.AXT_INTERRUPT_PROC[] s_procs = new CAXHS.AXT_INTERRUPT_PROC[MODULE_COUNT];
    private static readonly bool[] s_interruptEnabled = new bool[MODULE_COUNT];

    /// <summary>
    /// A sensor at lOffset switches on or off; a rising input of a module whose interrupt is
    /// enabled calls that module's procedure with the module number and the bit in the module.
    /// </summary>
    public static void SetInput(int lOffset, bool on)
    {
        bool rising = on && !s_inputs[lOffset];
        s_inputs[lOffset] = on;
        int module = lOffset / POINTS_PER_MODULE;
        if (rising && s_interruptEnabled[module])
            s_procs[module]?.Invoke(module, (uint)(lOffset % POINTS_PER_MODULE));
    }

    public static uint AxdInfoGetModuleCount(ref int lpModuleCount)
    {
        if (CAXL.AxlIsOpened() == 0)
            return CAXL.NOT_OPEN;
        lpModuleCount = MODULE_COUNT;
        return CAXL.OK;
    }

    public static uint AxdInfoGetInputCount(int lModuleNo, ref int lpCount)
    {
        uint ret = CheckModule(lModuleNo);
        if (ret == CAXL.OK)
            lpCount = POINTS_PER_MODULE;
        return ret;
    }

    public static uint AxdInfoGetOutputCount(int lModuleNo, ref int lpCount)
    {
        return AxdInfoGetInputCount(lModuleNo, ref lpCount);
    }

    public static uint AxdiReadInport(int lOffset, ref uint upValue)
    {
        return Read(s_inputs, lOffset, ref upValue);
    }

    public static uint AxdiReadInportBit(int lModuleNo, int lOffset, ref uint upValue)
    {
        uint ret = CheckModule(lModuleNo);
        if (ret != CAXL.OK)
            return ret;
        if (lOffset < 0 || lOffset >= POINTS_PER_MODULE)
            return BAD_OFFSET;
        return Read(s_inputs, lModuleNo * POINTS_PER_MODULE + lOffset, ref upValue);
    }

    public static uint AxdoReadOutport(int lOffset, ref uint upValue)
    {
        return Read(s_outputs, lOffset, ref upValue);
    }

    public static uint AxdoWriteOutport(int lOffset, uint uValue)
    {
        uint ret = CheckOffset(lOffset);
        if (ret == CAXL.OK)
            s_outputs[lOffset] = uValue != 0;
        return ret;
    }

    public static uint AxdiInterruptSetModule(int lModuleNo, IntPtr hWnd, uint uMessage, CAXHS.AXT_INTERRUPT_PROC pProc, ref uint pEvent)
    {
        uint ret = CheckModule(lModuleNo);
        if (ret == CAXL.OK)
            s_procs[lModuleNo] = pProc;
        return ret;
    }

    public static uint AxdiInterruptSetModuleEnable(int lModuleNo, uint uUse)
    {
        uint ret = CheckModule(lModuleNo);
        if (ret == CAXL.OK)
            s_interruptEnabled[lModuleNo] = uUse != 0;
        return ret;
    }

    private static uint Read(bool[] points, int lOffset, ref uint upValue)
    {
        uint ret = CheckOffset(lOffset);
        if (ret == CAXL.OK)
            upValue = points[lOffset] ? 1u : 0u;
        return ret;
    }

    private static uint CheckModule(int lModuleNo)
    {
        if (CAXL.AxlIsOpened() == 0)
            return CAXL.NOT_OPEN;
        return lModuleNo < 0 || lModuleNo >= MODULE_COUNT ? BAD_MODULE : CAXL.OK;
    }

    private static uint CheckOffset(int lOffset)
    {
        if (CAXL.AxlIsOpened() == 0)
            return CAXL.NOT_OPEN;
        return lOffset < 0 || lOffset >= s_inputs.Length ? BAD_OFFSET : CAXL.OK;
    }
}
