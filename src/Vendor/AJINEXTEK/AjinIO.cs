using System;

namespace AuroraIO.AJINEXTEK
{
    /// <summary>
    /// Ajin DIO board through the AXL/AXD library. Channel index = offset over all modules, in
    /// module order; return codes are the library's, 0 is success.
    /// </summary>
    public class AjinIO : IOUnit
    {
        private const int IRQ_NO = 7;

        // Kept in a field so the library's callback stays alive while the board is open.
        private readonly CAXHS.AXT_INTERRUPT_PROC _InterruptProc;

        public AjinIO() : base()
        {
            _InterruptProc = InterruptCallbackFunction;
        }

        public override void ClearList()
        {
            ListDI.Clear();
            ListDO.Clear();
            ListAI.Clear();
            ListAO.Clear();
        }

        /// <summary>
        /// The board sits on the PC's bus, so the IP is not used.
        /// </summary>
        public override int Open(string iP)
        {
            uint ret = CAXL.AxlOpen(IRQ_NO);
            if (ret != 0)
                Log.W($"AxlOpen failed : {ret}", "Open");
            return (int)ret;
        }

        public override void Close()
        {
            CAXL.AxlClose();
        }

        public override bool IsConnected()
        {
            return CAXL.AxlIsOpened() != 0;
        }

        /// <summary>
        /// Registers InterruptCallbackFunction for every module and enables its interrupt.
        /// </summary>
        public override int Initialize()
        {
            int moduleCount = 0;
            uint ret = CAXD.AxdInfoGetModuleCount(ref moduleCount);
            for (int module = 0; ret == 0 && module < moduleCount; module++)
            {
                uint uEvent = 0;
                ret = CAXD.AxdiInterruptSetModule(module, IntPtr.Zero, 0, _InterruptProc, ref uEvent);
                if (ret == 0)
                    ret = CAXD.AxdiInterruptSetModuleEnable(module, 1);
            }
            if (ret != 0)
                Log.W($"Interrupt setting failed : {ret}", "Initialize");
            return (int)ret;
        }

        public override void Instance(string mappingFolder)
        {
            IOMappingFolder = mappingFolder;
        }

        public override int GetDICount()
        {
            return GetPointCount(true);
        }

        public override int GetDOCount()
        {
            return GetPointCount(false);
        }

        public override int GetAICount()
        {
            return 0;
        }

        public override int GetAOCount()
        {
            return 0;
        }

        public override int GetDiArray(ref bool[] array)
        {
            return GetArray(true, array);
        }

        public override int GetDoArray(ref bool[] array)
        {
            return GetArray(false, array);
        }

        public override int ReadDiBit(int index, ref bool bit)
        {
            return ReadBit(true, index, ref bit);
        }

        public override bool ReadDiBit(int index)
        {
            bool bit = false;
            ReadBit(true, index, ref bit);
            return bit;
        }

        public override int ReadDoBit(int index, ref bool bit)
        {
            return ReadBit(false, index, ref bit);
        }

        public override bool ReadDoBit(int index)
        {
            bool bit = false;
            ReadBit(false, index, ref bit);
            return bit;
        }

        public override int WriteDoBit(int index, bool bit)
        {
            uint ret = CAXD.AxdoWriteOutport(index, bit ? 1u : 0u);
            if (ret != 0)
                Log.W($"DO {index} write failed : {ret}", "WriteDoBit");
            return (int)ret;
        }

        /// <summary>
        /// Adds up the input (or output) count of every module; 0 when the library can't tell.
        /// </summary>
        private int GetPointCount(bool input)
        {
            int moduleCount = 0;
            if (CAXD.AxdInfoGetModuleCount(ref moduleCount) != 0)
                return 0;
            int total = 0;
            for (int module = 0; module < moduleCount; module++)
            {
                int count = 0;
                if (input)
                    CAXD.AxdInfoGetInputCount(module, ref count);
                else
                    CAXD.AxdInfoGetOutputCount(module, ref count);
                total += count;
            }
            return total;
        }

        /// <summary>
        /// Fills the whole array, one channel per element; stops at the first failed read.
        /// </summary>
        private int GetArray(bool input, bool[] array)
        {
            for (int i = 0; i < array.Length; i++)
            {
                int ret = ReadBit(input, i, ref array[i]);
                if (ret != 0)
                    return ret;
            }
            return 0;
        }

        private int ReadBit(bool input, int index, ref bool bit)
        {
            uint value = 0;
            uint ret = input ? CAXD.AxdiReadInport(index, ref value) : CAXD.AxdoReadOutport(index, ref value);
            if (ret != 0)
                Log.W($"{(input ? "DI" : "DO")} {index} read failed : {ret}", "ReadBit");
            bit = value == 1;
            return (int)ret;
        }
    }
}
