/*
 * Implements IOUnit for a PAIX NMF board over its library: Open splits the dotted IP into four
 * shorts, keeps the last as the board number, then ping-checks and connects, and every later call
 * names the board by that number. Close and IsConnected reuse what Open stored, which is all zeros
 * before Open runs. Reads fetch all 32 points of one side at once and count only a status of
 * exactly 1 as on; a single bit is picked out of such a fetch. Writes set one output pin, analog
 * counts are 0 and Initialize does nothing.
 */
using System;
using PAIX_NMF_DEV;

namespace AuroraIO.Vendor.PAIX
{
    /// <summary>
    /// PAIX NMF LAN IO board. The board number is the last part of its IP address; channel index =
    /// pin number; return codes are the library's, 0 is success.
    /// </summary>
    public class PAIXIO : IOUnit
    {
        /// <summary>
        /// Serves as both the DI and the DO count and as the size of the array a single-bit read
        /// fetches into.
        /// </summary>
        private const int IO_POINT_COUNT = 32;

        /// <summary>
        /// Filled by Open; IsConnected sends all four parts to the ping check again.
        /// </summary>
        private short[] _ip = new short[4];
        private short _nmfNo = 0;

        public PAIXIO() : base() {}

        public override void ClearList()
        {
            ListDI.Clear();
            ListDO.Clear();
            ListAI.Clear();
            ListAO.Clear();
        }

        /// <summary>
        /// iP is a dotted IPv4 address; the board must answer the ping check before it is connected.
        /// </summary>
        public override int Open(string iP)
        {
            // short.Parse throws on a part that is not a number or does not fit a short, an
            // address with fewer than four parts throws at _ip[3], and parts past the fourth are
            // ignored.
            _ip = Array.ConvertAll(iP.Split('.'), short.Parse);
            _nmfNo = _ip[3];

            // The ping comes first, so an unreachable board returns the library's code without a
            // connect attempt.
            short ret = NMF.nmf_PingCheck(_nmfNo, _ip[0], _ip[1], _ip[2], _ip[3]);
            if (ret != 0)
            {
                Log.W($"Ping check of {iP} failed : {ret}", "Open");
                return ret;
            }

            // Connect takes only the first three parts; the fourth reaches the library as the
            // board number.
            ret = NMF.nmf_Connect(_nmfNo, _ip[0], _ip[1], _ip[2]);
            if (ret != 0)
                Log.W($"Connect to {iP} failed : {ret}", "Open");
            return ret;
        }

        public override void Close()
        {
            NMF.nmf_Disconnect(_nmfNo);
        }

        public override bool IsConnected()
        {
            // Connection is judged by whether the board answers a ping now, not by whether Connect
            // once succeeded.
            return NMF.nmf_PingCheck(_nmfNo, _ip[0], _ip[1], _ip[2], _ip[3]) == 0;
        }

        public override int Initialize()
        {
            // The board needs no setup, so this always reports success.
            return 0;
        }

        public override void Instance(string mappingFolder)
        {
            IOMappingFolder = mappingFolder;
        }

        public override int GetDICount()
        {
            return IO_POINT_COUNT;
        }

        public override int GetDOCount()
        {
            return IO_POINT_COUNT;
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
            // The index is cast to short without a range check, and the library's code is passed
            // back.
            short ret = NMF.nmf_DOSetPin(_nmfNo, (short)index, (short)(bit ? 1 : 0));
            if (ret != 0)
                Log.W($"DO {index} write failed : {ret}", "WriteDoBit");
            return ret;
        }

        /// <summary>
        /// The board reports all its points at once, so one bit is read through the whole array.
        /// </summary>
        private int ReadBit(bool input, int index, ref bool bit)
        {
            // One bit costs a full 32-point fetch; after a failed fetch the array is still all
            // false, so bit becomes false while the code is returned, and an index outside 0 to 31
            // throws.
            bool[] array = new bool[IO_POINT_COUNT];
            int ret = GetArray(input, array);
            bit = array[index];
            return ret;
        }

        private int GetArray(bool input, bool[] array)
        {
            // The library is asked for as many points as the caller's array holds.
            short[] status = new short[array.Length];
            short ret = input ? NMF.nmf_DIGet(_nmfNo, status) : NMF.nmf_DOGet(_nmfNo, status);
            if (ret != 0)
            {
                // On failure the caller's array is left untouched.
                Log.W($"{(input ? "DI" : "DO")} read failed : {ret}", "GetArray");
                return ret;
            }
            for (int i = 0; i < array.Length; i++)
                array[i] = status[i] == 1;
            return 0;
        }
    }
}
