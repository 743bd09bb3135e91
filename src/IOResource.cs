/*
 * Describes I/O points and the abstract board interface. InfoIO is one row of a mapping table
 * (index, address, ID, description) and also parses condition strings into ConditionInfo items.
 * IOUnit holds four InfoIO lists that the device fills and provides lookups between IDs and
 * indexes over them. Opening the unit and reading or writing bits are left to board-specific
 * subclasses. InterruptCallbackFunction reads the interrupting input bit through CAXD.
 */
using System;
using System.Collections.Generic;
using Aurora.Api;
using AuroraDeviceCommon.Utils;

namespace AuroraIO
{
    public class InfoIO
    {
        /// <summary>
        /// Each accessor locks the instance, so a single read or write is atomic, but a sequence of
        /// them is not.
        /// </summary>
        public int Index { get { lock (this) { return _Index; } } set { lock (this) { _Index = value; } } }
        public string Address { get { lock (this) { return _Address; } } set { lock (this) { _Address = value; } } }
        public string ID { get { lock (this) { return _ID; } } set { lock (this) { _ID = value; } } }
        public string Description { get { lock (this) { return _Description; } } set { lock (this) { _Description = value; } } }

        /// <summary>
        /// Splits on '&amp;' and '|' only, so the operators are dropped and the result is a flat
        /// list with no AND/OR grouping. Terms without an underscore are skipped. Each kept term
        /// must be TYPE_VALUE_BOOL; for example "DI_3_true&amp;STATE_RUN_false" gives input 3
        /// expecting true and state RUN expecting false. A wrong part count throws, and Int32.Parse
        /// and Boolean.Parse throw on bad text.
        /// </summary>
        public List<ConditionInfo> GetConditionList(string conditions)
        {
            List<ConditionInfo> list = new List<ConditionInfo>();
            char[] SplitWord = { '&', '|' };
            string[] Condition = conditions.Split(SplitWord);
            for (int i = 0; i < Condition.Length; i++)
            {
                if (Condition[i].Contains("_"))
                {
                    string[] IOInfomation = Condition[i].Split('_');


                    if (!(IOInfomation.Length == 3))
                    {
                        throw new Exception("IO Condition Data Length wrong!!");
                    }

                    int j = 0;
                    string temp = IOInfomation[j++];

                    // Any unrecognised prefix becomes STATE.
                    ConditionInfo.eConditionType ConditionType
                        = temp == ConditionInfo.eConditionType.DI.ToString() ? ConditionInfo.eConditionType.DI :
                            temp == ConditionInfo.eConditionType.DO.ToString() ? ConditionInfo.eConditionType.DO :
                            temp == ConditionInfo.eConditionType.AI.ToString() ? ConditionInfo.eConditionType.AI :
                            temp == ConditionInfo.eConditionType.AO.ToString() ? ConditionInfo.eConditionType.AO : ConditionInfo.eConditionType.STATE;


                    temp = IOInfomation[j++];

                    int ioNumber = -1;
                    eReactiveLayerStateType StateNumber = eReactiveLayerStateType.IDLE;

                    if (ConditionType == ConditionInfo.eConditionType.STATE)
                    {
                        // Any unrecognised state name becomes READY.
                        StateNumber = (temp == eReactiveLayerStateType.IDLE.ToString() ? eReactiveLayerStateType.IDLE :
                            temp == eReactiveLayerStateType.RUN.ToString() ? eReactiveLayerStateType.RUN :
                            temp == eReactiveLayerStateType.HEAVYALARM.ToString() ? eReactiveLayerStateType.HEAVYALARM :
                            temp == eReactiveLayerStateType.LIGHTALARM.ToString() ? eReactiveLayerStateType.LIGHTALARM :
                            temp == eReactiveLayerStateType.PAUSE.ToString() ? eReactiveLayerStateType.PAUSE : eReactiveLayerStateType.READY);
                    }
                    else
                    {

                        // For STATE terms ioNumber stays -1; for IO terms StateNumber stays IDLE.
                        ioNumber = Int32.Parse(temp);

                    }

                    temp = IOInfomation[j++];
                    Boolean logicType = Boolean.Parse(temp);

                    ConditionInfo condition = new ConditionInfo(ConditionType,
                                                           StateNumber,
                                                           ioNumber,
                                                           logicType);
                    list.Add(condition);

                }
            }
            return list;
        }
        /// <summary>
        /// The public fields machineState and ioNumber can be read and written without the lock
        /// that their properties take.
        /// </summary>
        public class ConditionInfo
        {
            private ConditionInfo.eConditionType _conditionType = ConditionInfo.eConditionType.STATE;
            public ConditionInfo.eConditionType ConditionType
            {
                get { lock (this) { return _conditionType; } }
                set { lock (this) { _conditionType = value; } }
            }
            private Boolean _logicType = true;
            public Boolean LogicType
            {
                get { lock (this) { return _logicType; } }
                set { lock (this) { _logicType = value; } }
            }
            public eReactiveLayerStateType machineState = eReactiveLayerStateType.IDLE;
            public eReactiveLayerStateType MachineState
            {
                get { lock (this) { return machineState; } }
                set { lock (this) { machineState = value; } }
            }
            public int ioNumber = -1;
            public int IoNumber
            {
                get { lock (this) { return ioNumber; } }
                set { lock (this) { ioNumber = value; } }
            }
            public ConditionInfo(ConditionInfo.eConditionType type, eReactiveLayerStateType state, int no, bool logic)
            {
                _conditionType = type;
                ioNumber = no;
                machineState = state;
                _logicType = logic;
            }

            public enum ConditionInfoName
            {
                ConditionType,
                LogicType,
                ioNumber,
                EnumSize
            }
            public enum eMachineStateType
            {
                IDLE,
                READY,
                RUN,
                PAUSE,
                HEAVYALARM,
                LIGHTALARM
            }

            /// <summary>
            /// Values mirror IoType: DI through AO share its numbers, and STATE takes EnumSize,
            /// which is 4. This keeps casts between the two enums consistent.
            /// </summary>
            public enum eConditionType
            {
                DI = IoType.DI,
                DO = IoType.DO,
                AI = IoType.AI,
                AO = IoType.AO,
                STATE = IoType.EnumSize
            }
        }

        public enum InfoName
        {
            Index,
            Address,
            Description,
            ID,
            EnumSize
        }
        public enum IoType
        {
            DI,
            DO,
            AI,
            AO,
            EnumSize
        }

        public enum ActiveLevelType
        {
            High,
            Low,
            EnumSize
        }

        private int _Index = 0;
        private string _Address = string.Empty;
        private string _ID = string.Empty;
        private string _Description = string.Empty;


        /// <summary>
        /// Requires exactly four fields in the order index, address, ID, description. It either
        /// returns true or throws; it never returns false. A non-integer index throws from
        /// Int32.Parse.
        /// </summary>
        public bool ConvertIOInfo(params string[] data)
        {
            try
            {
                if (!(data.Length == 4))
                {
                    throw new Exception("IO Data Length wrong!!");

                }
                int j = 0;

                Index = Int32.Parse(data[j++]);
                Address = data[j++];
                ID = data[j++];
                _Description = data[j++];

                return true;
            }
            catch
            {
                throw;
            }
        }
        public const int WAIT_FOR_INTERLOCK_TIMEOUT = 1;
        public const int WAIT_FOR_SENSOR_TIMEOUT = 2;
        public const int DISABLE_TO_SET_IO = 3;

        public enum eReactiveLayerOperationType
        {
            None,
            Manual,
            SemiAuto,
            DryRun,
            Auto
        }

        public enum eReactiveLayerStateType
        {
            IDLE,
            READY,
            RUN,
            PAUSE,
            HEAVYALARM,
            LIGHTALARM
        }

    }
    /// <summary>
    /// The base class owns the lists shared with IODevice, which adds entries through the getters.
    /// Each getter locks only while it returns the reference, so adding and iterating happen
    /// outside that lock.
    /// </summary>
    public abstract class IOUnit
    {
        protected IConnConfig _connConfig;
        protected Logger Log = new Logger("IO_Unit");


        #region 변수
        protected IOUnit() {}
        private string ioMappingFolder = "";
        public string IOMappingFolder
        {
            get { lock (this) { return ioMappingFolder; } }
            set { lock (this) { ioMappingFolder = value; } }
        }

        private List<InfoIO> lstDI = new List<InfoIO>();
        public List<InfoIO> ListDI { get { lock (this) { return lstDI; } } }

        private List<InfoIO> lstDO = new List<InfoIO>();
        public List<InfoIO> ListDO { get { lock (this) { return lstDO; } } }

        private List<InfoIO> lstAI = new List<InfoIO>();
        public List<InfoIO> ListAI { get { lock (this) { return lstAI; } } }

        private List<InfoIO> lstAO = new List<InfoIO>();
        public List<InfoIO> ListAO { get { lock (this) { return lstAO; } } }
        #endregion

        #region I/O ID를 Index로...
        /// <summary>
        /// Linear search by ID. Returns the Index column from the CSV rather than the list
        /// position, or -1 when the ID is absent. With duplicate IDs, the first entry wins.
        /// </summary>
        public int GetDiIndex(string id)
        {
            int index = -1;
            foreach (InfoIO io in ListDI)
            {
                if (io.ID == id)
                {
                    return io.Index;
                }
            }
            return index;
        }
        public int GetDoIndex(string id)
        {
            int index = -1;
            foreach (InfoIO io in ListDO)
            {
                if (io.ID == id)
                {
                    return io.Index;
                }
            }
            return index;
        }
        public int GetAiIndex(string id)
        {
            int index = -1;
            foreach (InfoIO io in ListAI)
            {
                if (io.ID == id)
                {
                    return io.Index;
                }
            }
            return index;
        }
        public int GetAoIndex(string id)
        {
            int index = -1;
            foreach (InfoIO io in ListAO)
            {
                if (io.ID == id)
                {
                    return io.Index;
                }
            }
            return index;
        }
        #endregion

        #region IO ID를 반환
        /// <summary>
        /// These use the argument as a list position, not as the Index column. They line up with
        /// GetDiIndex only when the CSV indexes run 0, 1, 2 in file order. An index out of range
        /// throws ArgumentOutOfRangeException.
        /// </summary>
        public string GetDiID(int index)
        {
            return ListDI[index].ID;
        }
        public string GetDOID(int index)
        {
            return ListDO[index].ID;
        }
        public string GetAiID(int index)
        {
            return ListAI[index].ID;
        }
        public string GetAoID(int index)
        {
            return ListAO[index].ID;
        }
        #endregion


        #region IO 설정

        public abstract int Open(string iP);
        public abstract void Close();
        public abstract int Initialize();
        public abstract void Instance(string mappingFolder);
        public abstract bool IsConnected(); //Lan Cable 연결 확인

        public abstract int GetDICount();
        public abstract int GetDOCount();
        public abstract int GetAICount();
        public abstract int GetAOCount();

        public abstract int GetDoArray(ref bool[] array);
        public abstract int GetDiArray(ref bool[] array);
        public abstract int ReadDoBit(int index, ref bool bit);

        public abstract int ReadDiBit(int index, ref bool bit);
        public abstract bool ReadDoBit(int index);

        public abstract bool ReadDiBit(int index);
        public abstract int WriteDoBit(int index, bool bit);
        public abstract void ClearList();
        #endregion

        #region IO Interrupt
        public void InterruptCallbackFunction(int nModuleNo, uint uFlag)
        {
            // Ajin AXD Callback Function
            // IO 인터럽트 서비스 루틴 콜백 함수.
            //
            // @ nModuleNo : 이벤트가 발생한 장치 번호가 리턴된다.(0 base)
            // @ uFlag : 이벤트가 발생한 플래그가 리턴된다.(0 base)
            uint uData = 0x00000000;

            // Reads the interrupted input bit through the Ajin AXD library.
            // 입력비트의 상승에지(0->1) 검출
            CAXD.AxdiReadInportBit(nModuleNo, (int)uFlag, ref uData);
            if (uData == 1)
            {
            }
            else
            {
            }
        }
        #endregion
    }
}
