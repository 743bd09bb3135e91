/*
 * Exposes the digital I/O of an ACS controller through the IOUnit interface, where each board's
 * ports are packed as bits of one integer in a controller variable. Input and output states are
 * cached in two bool lists sized boards × ports. GetDiArray and GetDoArray refresh those caches
 * from the controller, while the ReadDiBit and ReadDoBit overloads read only the cache, so they
 * show the state as of the last refresh. WriteDoBit goes straight to the controller and leaves
 * OutputBuffer unchanged until the next GetDoArray. Separate locks guard the input and output
 * sides, and simulation mode skips the controller for DI refresh and for DO reads and writes.
 */
using Aurora;
using Aurora.Api;
using Aurora.DeviceInterface;
using AuroraACS;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;

namespace AuroraIO.Vendor.ACS
{
    public class ACSIO : IOUnit
    {
        public List<bool> InputBuffer { get; set; }
        public List<bool> OutputBuffer { get; set; }
        private readonly ACSDevice _core;
        private readonly IOUnitConfig _config;

        private System.Threading.CancellationTokenSource _cts = null;
        public ACSIO(Device dev, IOUnitConfig config) : base()
        {
            _core = dev as ACSDevice;
            _config = config;
            // Slots are indexed by channel number, so with 2 input boards of 16 ports each there
            // are 32 slots, and every listed Index must fall below that count.
            InputBuffer = Enumerable.Repeat(false, _config.InputBoardCount * _config.BoardPortCount).ToList();
            OutputBuffer = Enumerable.Repeat(false, _config.OutputBoardCount * _config.BoardPortCount).ToList();
        }
        int _failCount = 0;
        object _LockInputObject = new object();
        object _LockOutputObject = new object();
        public override void ClearList()
        {
        }
        public override void Close()
        {
        }
        public override int GetAICount()
        {
            return 0;
        }

        public override int GetAOCount()
        {
            return 0;
        }

        public override int GetDoArray(ref bool[] array)
        {
            try
            {
                // An inactive device returns -2000 and leaves both the array and the cache
                // untouched.
                if (!_core.IsActivated)
                    return -2000;
                var io = _config.OutputIOName;
                // One call fetches board words 0 through OutputBoardCount-1, one int per board.
                var buffers = (int[])_core.ReadVariable(io, global::ACS.SPiiPlusNET.ProgramBuffer.ACSC_NONE, 0, _config.OutputBoardCount - 1);
                lock (_LockOutputObject)
                {
                    // Only channels listed in ListDO are refreshed, and any other slot keeps its
                    // earlier value. With 16 ports per board, Index 35 reads bit 35%16=3 of word
                    // 35/16=2.
                    for (int i = 0; i < ListDO.Count; i++)
                        OutputBuffer[ListDO[i].Index] = ((buffers[ListDO[i].Index / _config.BoardPortCount] & (1 << ListDO[i].Index % _config.BoardPortCount)) > 0);
                    // ToArray hands back a new array, so the caller cannot alter the cache through
                    // it.
                    array = OutputBuffer.ToArray(); return 0;
                }
            }
            catch (global::ACS.SPiiPlusNET.ACSException e) { Log.I(e.Message, "GetDoArray"); throw; }
        }

        public override int GetDICount()
        {
            return ListDI.Count;
        }

        public override int GetDiArray(ref bool[] array)
        {
            // In simulation the input cache is never refreshed, so ReadDiBit keeps returning
            // whatever the list already holds.
            if (_config.IsDeviceSimul)
                return 0;
            try
            {
                var io = _config.InputIOName;
                var buffers = (int[])_core.ReadVariable(io, global::ACS.SPiiPlusNET.ProgramBuffer.ACSC_NONE, 0, _config.InputBoardCount - 1);
                lock (_LockInputObject)
                {
                    // Each entry's bit lands in the buffer slot of its Index, the channel that
                    // ReadDiBit takes.
                    for (int i = 0; i < ListDI.Count; i++)
                    {
                        InputBuffer[ListDI[i].Index] = ((buffers[ListDI[i].Index / _config.BoardPortCount] & (1 << ListDI[i].Index % _config.BoardPortCount)) > 0);
                    }
                    array = InputBuffer.ToArray(); return 0;
                }
            }
            catch (global::ACS.SPiiPlusNET.ACSException e)
            { Log.I(e.Message, "GetDiArray"); return -2000; }
        }

        public override int GetDOCount()
        {
            return ListDO.Count;
        }

        public override int Initialize()
        {
            return 0;
        }

        public override void Instance(string mappingFolder)
        {

        }

        public override bool IsConnected()
        {
            return _core.IsActivated;
        }

        public override int Open(string iP)
        {
            // The address argument is ignored, and only the device's activation state decides
            // between 0 and -4000000.
            return _core.IsActivated ? 0 : -4000000;
        }

        public override int ReadDiBit(int index, ref bool bit)
        {

            // This reads the cache only, so call GetDiArray first to see current inputs.
            bit = InputBuffer[index];
            return 0;
        }

        public override bool ReadDiBit(int index)
        {
            return InputBuffer[index];
        }

        public override int ReadDoBit(int index, ref bool bit)
        {
            if (_config.IsDeviceSimul)
            {
                bit = false;
                return 0;
            }
            bit = OutputBuffer[index];
            return 0;
        }

        public override bool ReadDoBit(int index)
        {
            if (_config.IsDeviceSimul)
                return false;
            return OutputBuffer[index];
        }
        public override int WriteDoBit(int index, bool bit)
        {
            if (_config.IsDeviceSimul)
                return 0;
            // With 16 ports per board, channel 35 maps to board 2 and bit position 3.
            int board = index / _config.BoardPortCount;
            int pos = index % _config.BoardPortCount;
            var io = _config.OutputIOName;
            try
            {
                // Read-modify-write of the whole board word keeps the other channels' states; the
                // output lock keeps a concurrent write from landing between read and write.
                lock (_LockOutputObject)
                {
                    // Only this board's single word is read, using the range board to board.
                    int data = (int)(_core?.ReadVariable(io, global::ACS.SPiiPlusNET.ProgramBuffer.ACSC_NONE, board, board));

                    if (bit)
                        data |= 1 << pos;
                    else
                        data &= ~(1 << pos);
                    // A false result from WriteVariable yields the same -1000000 code as an ACS
                    // exception.
                    if (!_core.WriteVariable(io, data, global::ACS.SPiiPlusNET.ProgramBuffer.ACSC_NONE, board))
                        return -1000000;
                    return 0;
                }
            }
            catch (global::ACS.SPiiPlusNET.ACSException e)
            {
                Log.W(e.Message, "WriteDoBit");
                return -1000000;
            }
        }
    }
}
