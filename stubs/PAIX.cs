// Stand-in for PAIX's NMF library (a LAN IO board driver, not to be had here): one board of 32
// inputs and 32 outputs kept in memory, which answers at any loopback (127.x.x.x) address while
// it is present; no network is used. Only the calls the plug-in makes, plus NMF.BoardPresent
// and NMF.SetInput for tests.
namespace PAIX_NMF_DEV
{
    public static class NMF
    {
        private const short OK = 0;
        private const short NO_ANSWER = -1;
        private const short NOT_CONNECTED = -2;
        private const short BAD_POINT = -3;
        private const int POINT_COUNT = 32;

        private static readonly short[] s_inputs = new short[POINT_COUNT];
        private static readonly short[] s_outputs = new short[POINT_COUNT];
        private static short s_connectedNo = -1;

        /// <summary>A test sets it false to take the board away: it no longer answers.</summary>
        public static bool BoardPresent { get; set; } = true;

        /// <summary>A sensor on input pin nPinNo switches on or off.</summary>
        public static void SetInput(short nPinNo, bool on)
        {
            s_inputs[nPinNo] = (short)(on ? 1 : 0);
        }

        public static short nmf_PingCheck(short nNmfNo, short nIp0, short nIp1, short nIp2, short nIp3)
        {
            return BoardPresent && nIp0 == 127 ? OK : NO_ANSWER;
        }

        public static short nmf_Connect(short nNmfNo, short nIp0, short nIp1, short nIp2)
        {
            if (!BoardPresent || nIp0 != 127)
                return NO_ANSWER;
            s_connectedNo = nNmfNo;
            return OK;
        }

        public static short nmf_Disconnect(short nNmfNo)
        {
            if (nNmfNo != s_connectedNo)
                return NOT_CONNECTED;
            s_connectedNo = -1;
            return OK;
        }

        public static short nmf_DIGet(short nNmfNo, short[] pnInStatus)
        {
            return Copy(nNmfNo, s_inputs, pnInStatus);
        }

        public static short nmf_DOGet(short nNmfNo, short[] pnOutStatus)
        {
            return Copy(nNmfNo, s_outputs, pnOutStatus);
        }

        public static short nmf_DOSetPin(short nNmfNo, short nPinNo, short nOutStatus)
        {
            short ret = Check(nNmfNo, nPinNo + 1);
            if (ret == OK)
                s_outputs[nPinNo] = (short)(nOutStatus != 0 ? 1 : 0);
            return ret;
        }

        private static short Copy(short nNmfNo, short[] points, short[] status)
        {
            short ret = Check(nNmfNo, status.Length);
            if (ret == OK)
                System.Array.Copy(points, status, status.Length);
            return ret;
        }

        private static short Check(short nNmfNo, int points)
        {
            if (!BoardPresent || nNmfNo != s_connectedNo)
                return NOT_CONNECTED;
            return points < 1 || points > POINT_COUNT ? BAD_POINT : OK;
        }
    }
}
