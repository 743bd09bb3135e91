/*
 * Activates an I/O device by building the IOUnit that matches the configured board type, opening
 * it and filling its digital input and output lists from CSV mapping files. DoActivate picks the
 * unit. In simulation it skips Open and Initialize but still loads the tables. On hardware it
 * loads the tables only after Open returns 0. LoadIOTable passes DI and DO to MappingDIO, which
 * reads the file paths from the connection config stored during activation. ChangeChecker is a
 * separate static change detector keyed by resource name.
 */
using System;
using System.Collections.Generic;
using Aurora;
using Aurora.Api;
using AuroraDeviceCommon.Utils;

namespace AuroraIO
{
    public class IODevice : Aurora.Api.Device
    {
        /// <summary>
        /// Set in DoActivate and cast to IOUnitConnConfig by MappingDIO to get the DI and DO paths,
        /// so the tables can only be loaded after activation has stored it.
        /// </summary>
        private IConnConfig _ConnConfig;
        protected readonly IAuroraEnvironment _AuroraEnv;
        public IOUnit _iOUnit { get; set; }

        /// <summary>
        /// Keeps the last boolean per resource name in one static dictionary. Every caller and
        /// every IODevice instance shares it, so two callers using the same name see each other's
        /// updates.
        /// </summary>
        public class ChangeChecker
        {
            static private Dictionary<string, bool> mapping = new Dictionary<string, bool>();
            /// <summary>
            /// Returns true only when value differs from the stored value, and then stores it. The
            /// first call for a name stores defaultVal, not value, and returns false. For example,
            /// a first call ("X", true) stores false, so a second call ("X", true) returns true.
            /// </summary>
            public static bool IsChangedBool(string Resource, bool value, bool defaultVal = false)
            {
                if (!mapping.ContainsKey(Resource))
                {
                    mapping[Resource] = defaultVal;
                    return false;
                }
                if (mapping[Resource] == value)
                {
                    // 상태변화없음
                    return false;
                }
                // 상태변화있음
                mapping[Resource] = value;
                return true;
            }

            /// <summary>
            /// Detects changes the same way as IsChangedBool but reports only those that land on
            /// MonitoringValue. With MonitoringValue true and false stored, a call with true
            /// returns true. A later call with false updates the store but returns false.
            /// </summary>
            public static bool IsChangedBoolMonitoring(string Resource, bool value, bool MonitoringValue, bool defaultVal = false)
            {
                if (!mapping.ContainsKey(Resource))
                {
                    mapping[Resource] = defaultVal;
                    return false;
                }
                if (mapping[Resource] == value)
                {
                    // 상태변화없음
                    return false;
                }
                // 상태변화있음
                mapping[Resource] = value;
                // The entry was just set to value, so this compares value with MonitoringValue.
                if (mapping[Resource] == MonitoringValue)
                    return true;
                else
                    return false;
            }
        }

        private Logger Log = new Logger("IODevcie");
        public MicroTimer _MonitorIOInterfaceMap = new MicroTimer();

        public IODevice(IAuroraEnvironment auroraEnv, string deviceId)
        { 
            _AuroraEnv = auroraEnv;
            DeviceId = deviceId;
        }

        /// <summary>
        /// Returns 0, or the nonzero code from Open or Initialize. The config must be an
        /// IOUnitConfig, because the result of the cast is dereferenced without a check.
        /// </summary>
        protected override int DoActivate(IDeviceConfig config)
        {
            _ConnConfig = config.ConnConfig;
            IOUnitConfig iOUnitConfig = config as IOUnitConfig;

            // In simulation the unit is created but never opened or initialised; only the tables
            // are loaded, so ID and index lookups still work.
            if (IsSimul)
            {
                if (iOUnitConfig.BoardType == eIOBoardType.Ajin)
                    _iOUnit = new AuroraIO.AJINEXTEK.AjinIO();
                else if (iOUnitConfig.BoardType == eIOBoardType.PAIX)
                    _iOUnit = new Vendor.PAIX.PAIXIO();

                LoadIOTable();

                return 0;
            }
            else
            {

                if (iOUnitConfig.BoardType == eIOBoardType.Ajin)
                {
                    _iOUnit = new AuroraIO.AJINEXTEK.AjinIO();
                }
                else if (iOUnitConfig.BoardType == eIOBoardType.PAIX)
                {
                    _iOUnit = new AuroraIO.Vendor.PAIX.PAIXIO();
                }
                else
                {
                    Log.I($"", "DoActivate");
                }

                // DIDOIP is the address handed to the unit. A nonzero result stops activation
                // before any table is loaded.
                int ret = _iOUnit.Open(iOUnitConfig.DIDOIP);

                if (ret != 0)
                    return ret;

                // Loading between Open and Initialize means Initialize runs with ListDI and ListDO
                // already filled.
                LoadIOTable();

                ret = _iOUnit.Initialize();

                return ret;
            }
        }

        protected override int DoDeactivate()
        {
            // Both calls are skipped when activation never created a unit.
            if (_iOUnit != null)
            {
                _iOUnit.ClearList();
                _iOUnit.Close();
            }
            return 0;
        }

        /// <summary>
        /// Reports false before a unit exists; otherwise it defers to the unit's own link check.
        /// </summary>
        public bool IsConnected()
        {
            if (_iOUnit == null)
            {
                return false;
            }
            else
                return _iOUnit.IsConnected();
          
        }

        /// <summary>
        /// Always returns 0. AI, AO and the EnumSize sentinel are skipped, so only DI and then DO
        /// are loaded. Any exception from MappingDIO propagates to the caller.
        /// </summary>
        public int LoadIOTable()
        {
            foreach (InfoIO.IoType iotype in Enum.GetValues(typeof(InfoIO.IoType)))
            {
                if (iotype == InfoIO.IoType.EnumSize || iotype == InfoIO.IoType.AO || iotype == InfoIO.IoType.AI)
                    continue;
                MappingDIO(iotype);
            }

            return 0;
        }

        /// <summary>
        /// Reads one mapping CSV and appends an InfoIO for each data line to ListDI or ListDO. The
        /// first line is a title and is discarded. A line such as "0,X000,START_SW,Start" gives
        /// Index 0, Address X000 and ID START_SW. Returns 0 when the file does not exist.
        /// </summary>
        public int MappingDIO(InfoIO.IoType type)
        {
            System.IO.StreamReader sr = null;
            try
            {
                string addr = "";
                IOUnitConnConfig config = _ConnConfig as IOUnitConnConfig;
                switch (type)
                {
                    case InfoIO.IoType.DI:
                        addr = config.IOInterfaceMapDI;
                        break;
                    case InfoIO.IoType.DO:
                        addr = config.IOInterfaceMapDO;
                        break;
                    case InfoIO.IoType.EnumSize:
                        break;
                    default:
                        break;
                }

                // A missing folder is created before the existence check, so a bad path still
                // leaves an empty directory behind and the method then returns 0 without loading
                // anything; an empty path (the default) loads nothing either.
                System.IO.FileInfo finfo = string.IsNullOrEmpty(addr) ? null : new System.IO.FileInfo(addr);

                if (finfo != null && !finfo.Directory.Exists)
                {
                    finfo.Directory.Create();
                }

                if (!System.IO.File.Exists(addr))
                {
                    Log.I($"파일("+addr+")이 존재하지 않습니다. Device Config의 File 경로를 확인하세요.","MappingDIO");
                    return 0;
                }

                // Encoding.Default uses the system's default code page, so the CSV must be saved
                // in that encoding for non-ASCII descriptions to read correctly.
                sr = new System.IO.StreamReader(addr, System.Text.Encoding.Default);

                sr.ReadLine(); //Title String 

                int cnt = 0;
                // Peek returns -1 at end of stream. A trailing empty line splits into one field
                // and makes ConvertIOInfo throw.
                while (sr.Peek() > -1)
                {
                    InfoIO info = new InfoIO();


                    string[] data = sr.ReadLine().Split(',');

                    if (!info.ConvertIOInfo(data))
                    {
                        throw new Exception(string.Format("{0}.csv file {1}line data length wrong!!"));
                    }
                    if (type == InfoIO.IoType.DI)
                        _iOUnit.ListDI.Add(info);
                    else if (type == InfoIO.IoType.DO)
                        _iOUnit.ListDO.Add(info);
                    cnt++;
                }

                sr.Close();

                return 0;
            }
            catch
            {
                // The reader is null when the failure happened before the file was opened, hence
                // the null-conditional close before rethrowing.
                sr?.Close();
                throw;
            }
        }
    }
}
