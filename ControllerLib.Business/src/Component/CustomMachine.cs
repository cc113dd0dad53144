/*
 * Coordinates a mixing machine over OPC: the constructor picks servers from the given list by
 * number (1000 for the central ZJ server, 100 for the device, 1 to N for the scales), builds the
 * configs, one scale object per configured scale type, the data-access objects, and then two
 * sessions. When the device session reports it has connected, the handshakes and write groups are
 * built from named server groups, subscriptions start, the work-order and bucket lists are
 * refreshed, barcode scanning is loaded, and a thread writes the light state. A scale asking for a
 * formula gets the lowest-numbered waiting section of the in-production work order. Every step
 * logs its exceptions instead of throwing them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using ControllerLib.Business.Convert;
using ControllerLib.Business.Enum;
using ControllerLib.Business.Model;
using ControllerLib.Business.Scales;
using ControllerLib.Business.ScanBarcodeProofing;
using Opc.Ua.Reference.Client;
using Opc.Ua.Reference.Client.Device;
using Opc.Ua.Reference.Client.Handshake;

namespace ControllerLib.Business.Component
{
    public partial class CustomMachine
    {
        /// <summary>
        /// Built in the constructor from the Num 1000 server and used only by MachineSystemSession.
        /// </summary>
        public IOpcuaConfig SystemZJConfig;
        // 系统配置中间部分描述OPC中的ZJ的Item
        public IOpcuaSession MachineSystemSession;
        // 中间部分描述OPC中的ZJ的Server
        private Server MachineZJServer;
        // 中间部分描述OPC中的ZJ的Item
        private IOpcuaSubscription PCAlarmScalesSubscription;
        #region "设备的OPC"
        /// <summary>
        /// Either a ZJConfig or an OpcuaConfig, chosen by the device server's CommType; the same
        /// instance is passed to every scale and to MachineOpcuaSession.
        /// </summary>
        public IOpcuaConfig OpcuaConfig;
        private IOpcuaSession MachineOpcuaSession; // 搅拌主机设备连接
        private IOpcuaSubscription OpcuaHandshakeScalesSubscription; // 握手电子称实例连接
        private IOpcuaSubscription[] OpcuaAlarmScalesSubscription; // OPC报警
        private Server MachineOpcServer;
        #endregion
        /// <summary>
        /// PLC与PC心跳
        /// </summary>
        public IPLCRepuestHandshake PLCRequestHandshakeA_Call;
        /// <summary>
        /// Set by InitLoadHandshakeB_Call when the device session connects, right after the A side.
        /// </summary>
        public IPLCRepuestHandshake PLCRequestHandshakeB_Call;
        /// <summary>
        /// PC对PLC的第一类通知指令
        /// </summary>
        public IPCRequestHandshake PCRequestHandshakeRestart; // 再启动
        public IPCRequestHandshake PCRequestHandshakeStop; // 停止
        public IPCRequestHandshake PCRequestHandshakeA_DischargeComplete; // A端排料完成
        public IPCRequestHandshake PCRequestHandshakeB_DischargeComplete; // B端排料完成
        /// <summary>
        /// Created again on every device connection; a true value on its ValueChange event calls
        /// SystemRunning.
        /// </summary>
        public HandshakeValue RunningHandshakeValue; // PCReady状态

        /// <summary>
        /// PC对PLC的第二类关键术语点启动与停止
        /// </summary>
        private IOpcuaGroup OpcGroupReady;
        /// <summary>
        /// These groups stay null until MachineOpcuaSession_ConnectComplete builds them from the
        /// server groups of the same name.
        /// </summary>
        private IOpcuaGroup OpcGroupPause;
        private IOpcuaGroup OpcGroupReset;
        private IOpcuaGroup OpcGroupAM;
        private IOpcuaGroup OpcGroupLight;
        /// <summary>
        /// PC对PLC的第三类报警和系统状态提示
        /// </summary>
        private IOpcuaGroup ZJGroupAlarm;
        /// <summary>
        /// 收到PLC的按键信息
        /// </summary>
        private IOpcuaGroup OpcGroupBucketStock;
        /// <summary>
        /// 名称标识共用的部分
        /// </summary>
        private string bsLogName = "BarcodeScanning";
        private bool isBarcodeCodeScanning = true;
        /// <summary>
        /// OPC扫描条码器
        /// </summary>
        private IOpcuaGroup OpcGroupBarcodeScanning;
        protected BarcodeScanning BarcodeScanning;
        private System.Timers.Timer ScanBarcodeOKTimer;
        private System.Timers.Timer BucketNOTimer;
        /// <summary>
        /// 写Log
        /// </summary>
        protected ArrayList arrLog;
        /// <summary>
        /// 系统配置
        /// </summary>
        private Dictionary<string, string> systemConfig;
        /// <summary>
        /// 线程
        /// </summary>
        private Thread threadControl;
        /// <summary>
        /// 数据库操作
        /// </summary>
        protected ControllerDAL.WorkOrder dboWorkOrder;
        /// <summary>
        /// All six are built in the constructor, with a formatted connection string when both
        /// config keys exist and with parameterless constructors otherwise.
        /// </summary>
        protected ControllerDAL.BucketStock dboBucketStock;
        protected ControllerDAL.WeighingRecord dboWeighingRecord;
        protected ControllerDAL.SysAlarmLog dboSysAlarmLog;
        protected ControllerDAL.D_AppConfig dboAppConfig;
        protected ControllerDAL.D_Common dboCommon;

        /// <summary>
        /// 机台状态
        /// </summary>
        public SystemState SystemState { get; set; }
        #region "任务列表"


        /// <summary>
        /// Its OnDeleteALL and OnInsert handlers are attached in the constructor before anything is
        /// added; Scale_OnSendFormula searches it for the order that is in production.
        /// </summary>
        protected PList<WorkOrderModel> listWorkOrders { get; set; }

        #endregion
        #region "UI相关操作"

        /// <summary>
        /// Both UI collections are created in the constructor and never replaced, so bindings to
        /// them stay valid.
        /// </summary>
        public AsyncObservableCollection<WorkOrderModel> ScheduleModels { get; }
        public AsyncObservableCollection<BucketStockModel> BucketStockModels { get; }
        #endregion

        /// <summary>
        /// 工单开始时设置
        /// </summary>
        public event WorkOrderBatchEventArgs WorkOrderBatchChange;


        #region "当前工单"

        /// <summary>
        /// 最后处理的工单
        /// </summary>
        public WorkOrderModel CurrentWorkOrder { get; set; }

        #endregion
        /// <summary>
        /// The outer key is an int language index and the inner dictionary holds that language's
        /// alarm texts; it is also handed to AlarmNotify.
        /// </summary>
        protected Dictionary<int, Dictionary<string, string>> AlarmLanguage { get; set; } // 语言种类报警信息

        /// <summary>
        /// 界面投料料仓筒仓重量Notify
        /// </summary>
        public TanksNotify TanksRealTime { get; set; } // 筒仓料仓重量

        /// <summary>
        /// Get-only, so it is assigned once in the constructor from the alarm languages and the
        /// system config.
        /// </summary>
        public AlarmNotify AlarmMsg { get; }

        public event ManualWinEventArgs ManualWinShow;

        /// <summary>
        /// Sized by MachineAttribute.HostScaleType.Count; index i serves ScaleTypeEnum value i + 1
        /// and the server with Num i + 1. A slot stays null when no such server exists, which is
        /// why lookups skip null entries.
        /// </summary>
        public ScaleEx[] HostScales { get; }
        //胶料上料电子小秤
        public RubberScale RubberScale { get; set; }
        public MixerEx MixerMachine { get; set; }

        /// <summary>
        ///  数据格式转换通用对象
        /// </summary>
        private Common.ConvertHelper<FormulaDetailModel> chFormulaDetailModel =
            new Common.ConvertHelper<FormulaDetailModel>();
        #region 构造
        /// <summary>
        /// 初始化中央控制模块
        /// </summary>
        public CustomMachine(Dictionary<string, string> systemConfig,
            List<Server> OpcServers, 
            Dictionary<int, Dictionary<string, string>> AlarmLanguage,
            Dictionary<string, Hashtable> LanguageDic)
        {
            // The whole setup sits in one try: an exception at any step is only logged, and every
            // member after that step keeps its default value, including the sessions.
            try
            {
                this.systemConfig = systemConfig;

                #region "工单列表"

                listWorkOrders = new PList<WorkOrderModel>();
                listWorkOrders.OnDeleteALL += ListWorkOrders_OnDeleteALL;
                // Handlers are attached before the list is used, so the first insert already
                // raises ListWorkOrders_OnInsert.
                listWorkOrders.OnInsert += ListWorkOrders_OnInsert;

                // Must exist before the scale loop, because each scale is constructed with this
                // same instance.
                CurrentWorkOrder = new WorkOrderModel();
                // Starts with an empty formula-detail collection so code reading it does not meet
                // null before an order is loaded.
                CurrentWorkOrder.FormulaDetailModels = new AsyncObservableCollection<FormulaDetailModel>();

                #endregion
                this.AlarmLanguage = AlarmLanguage;
                this.SystemState = new SystemState();

                // Gets the language table and the config so it can turn alarms into texts.
                AlarmMsg = new AlarmNotify(AlarmLanguage, systemConfig);

                #region "系统配置中间部分描述OPC中的ZJ的Server和Item保持中心通信"

                // 系统配置中间部分描述OPC中的ZJ的Server和Item保持中心通信
                MachineZJServer = OpcServers.Where(nn => nn.Num == 1000).FirstOrDefault();
                // FirstOrDefault yields null when no server has Num 1000, and that null goes
                // straight into ZJConfig.
                SystemZJConfig = new ZJConfig(MachineZJServer);
                // The device server must match both the machine's CommType and Num 100. If none
                // matches, the next line throws a NullReferenceException, the outer catch logs it,
                // and no scales or sessions get built.
                MachineOpcServer = OpcServers.Where(nn => nn.CommType == MachineAttribute.CommType && nn.Num == 100).FirstOrDefault();
                // ZJ devices get a ZJConfig; any other CommType gets the generic OpcuaConfig.
                if (MachineOpcServer.CommType == OPCServerCommTypeEnum.ZJ)
                {
                    // 设备的OPC
                    OpcuaConfig = new ZJConfig(MachineOpcServer);
                }
                else
                {
                    OpcuaConfig = new OpcuaConfig(MachineOpcServer);
                }
                #endregion

                #region "UI相关操作"
                ScheduleModels = new AsyncObservableCollection<WorkOrderModel>();
                BucketStockModels = new AsyncObservableCollection<BucketStockModel>();
                #endregion

                #region "秤对象初始化"


                // 上料站电子秤（料车秤）二行一料仓 8个
                // 排料站电子秤（料斗秤）一行一料仓 8个
                //  组织生产电子秤
                HostScales = new ScaleEx[MachineAttribute.HostScaleType.Count];
                // Example: with three HostScaleType entries the loop visits indexes 0, 1 and 2 and
                // looks up servers 1, 2 and 3.
                for (int i = 0; i < HostScales.Count(); i++)
                {
                    // Only servers with the machine's CommType count, so a server with the right
                    // Num but another CommType leaves the slot null.
                    Server scaleServer = OpcServers.Where(nn => nn.CommType == MachineAttribute.CommType && nn.Num == i + 1).FirstOrDefault();
                    if (scaleServer != null)
                    {
                        // SamePipeline picks the ScaleSamePipeline subclass; both branches fill
                        // the ScaleAttribute with the same fields from HostScaleType[i].
                        if (MachineAttribute.HostScaleType[i].SamePipeline)
                        {
                            HostScales[i] = new ScaleSamePipeline(CurrentWorkOrder, systemConfig,
                                new ScaleAttribute()
                                {
                                    ScaleType = (ScaleTypeEnum)(i + 1),
                                    PORL = MachineAttribute.HostScaleType[i].PL,//硅烷、油的秤没有具有所在仓的属性，他俩都属于主机秤
                                    BlankingWay = MachineAttribute.HostScaleType[i].BlankingWay,
                                    IsMiddleScale = MachineAttribute.HostScaleType[i].MiddleBucket,
                                    SamePipeline = MachineAttribute.HostScaleType[i].SamePipeline,
                                }, OpcuaConfig, scaleServer);
                        }
                        else
                        {
                            HostScales[i] = new ScaleEx(CurrentWorkOrder, systemConfig,
                                new ScaleAttribute()
                                {
                                    ScaleType = (ScaleTypeEnum)(i + 1),
                                    PORL = MachineAttribute.HostScaleType[i].PL,//硅烷、油的秤没有具有所在仓的属性，他俩都属于主机秤
                                    BlankingWay = MachineAttribute.HostScaleType[i].BlankingWay,
                                    IsMiddleScale = MachineAttribute.HostScaleType[i].MiddleBucket,
                                    SamePipeline = MachineAttribute.HostScaleType[i].SamePipeline,
                                }, OpcuaConfig, scaleServer);
                        }

                        // Every scale reports back through these seven events, so one set of
                        // handlers serves all scales and tells them apart by the ScaleAttribute
                        // they pass.
                        HostScales[i].OnSendFormula += Scale_OnSendFormula;
                        HostScales[i].OnReceiveData += Scale_OnReceiveData;
                        HostScales[i].OnDischargeFlagComplete += CustomMachine_OnDischargeFlagComplete;
                        HostScales[i].OnDischargeComplete += Scale_OnDischargeComplete;
                        HostScales[i].OnCheckComplete += CustomMachine_OnCheckComplete;
                        HostScales[i].OnMiddleDischargeComplete += Scale_OnMiddleDischargeComplete;
                        HostScales[i].OnBucketStockChangeComplete += CustomMachine_OnBucketStockChangeComplete;
                    }
                }
                #endregion

                #region "数据库操作"
                // Both keys are required: connstring is used as a format string with DBIP as
                // argument {0} and 15 as argument {1}.
                if (systemConfig.ContainsKey("connstring") && systemConfig.ContainsKey("DBIP"))
                {
                    dboWorkOrder = new ControllerDAL.WorkOrder(string.Format(systemConfig["connstring"], systemConfig["DBIP"], 15));
                    dboWeighingRecord = new ControllerDAL.WeighingRecord(
                        string.Format(systemConfig["connstring"], systemConfig["DBIP"], 15));
                    dboSysAlarmLog = new ControllerDAL.SysAlarmLog(string.Format(systemConfig["connstring"], systemConfig["DBIP"], 15));
                    dboAppConfig = new ControllerDAL.D_AppConfig(string.Format(systemConfig["connstring"], systemConfig["DBIP"], 15));
                    dboCommon = new ControllerDAL.D_Common(string.Format(systemConfig["connstring"], systemConfig["DBIP"], 15));
                    dboBucketStock = new ControllerDAL.BucketStock(string.Format(systemConfig["connstring"], systemConfig["DBIP"], 15));
                }
                else
                {
                    // Without both keys, each data-access object is created with its parameterless
                    // constructor.
                    dboWorkOrder = new ControllerDAL.WorkOrder();
                    dboWeighingRecord = new ControllerDAL.WeighingRecord();
                    dboSysAlarmLog = new ControllerDAL.SysAlarmLog();
                    dboAppConfig = new ControllerDAL.D_AppConfig();
                    dboCommon = new ControllerDAL.D_Common();
                    dboBucketStock = new ControllerDAL.BucketStock();
                }
                #endregion
                #region "连接机器人远程控制"
                // The session type follows CommType just like OpcuaConfig. ConnectComplete is
                // attached before Create() so the connection result reaches the handler that sets
                // up all device I/O.
                if (MachineOpcServer.CommType == OPCServerCommTypeEnum.ZJ)
                {
                    // 设备的OPC
                    MachineOpcuaSession = new ZJSession(OpcuaConfig, MachineOpcServer);
                    MachineOpcuaSession.ConnectComplete += MachineOpcuaSession_ConnectComplete;

                    MachineOpcuaSession.Create();
                }
                else
                {
                    MachineOpcuaSession = new OpcuaSession(OpcuaConfig, MachineOpcServer, "");
                    MachineOpcuaSession.ConnectComplete += MachineOpcuaSession_ConnectComplete;
                    MachineOpcuaSession.Create();
                }

                // The central session is always a ZJSession, whatever the device's CommType, and
                // uses the config built from the Num 1000 server.
                MachineSystemSession = new ZJSession(SystemZJConfig, MachineZJServer);

                MachineSystemSession.ConnectComplete += MachineSystemSession_ConnectComplete;

                MachineSystemSession.Create();
                #endregion
                // Runs last, after both sessions have been created.
                GetAppConfigList();
            }
            catch (Exception ex)
            {
                Common.Log.GetIns().WriteErrorLog(ex, Common.Log.LogType.Controler);
            }

        }
        #endregion

        /// <summary>
        /// Any scale's bucket-stock change reloads the whole list; which scale raised it makes no
        /// difference.
        /// </summary>
        private void CustomMachine_OnBucketStockChangeComplete(ScaleAttribute ScaleProperty)
        {
            try
            {
                UpdateBucketStockList();
            }
            catch (Exception ex)
            {
                Common.Log.GetIns().WriteErrorLog(ex, Common.Log.LogType.Controler);
            }
        }


        #region 需要启动的OPC

        /// <summary>
        /// The central connection only sets up the PC alarm subscription; Status is not consulted.
        /// </summary>
        private void MachineSystemSession_ConnectComplete(bool Status)
        {
            try
            {
                InitPCAlarmSubscription();

            }
            catch (Exception ex)
            {
                Common.Log.GetIns().WriteErrorLog(ex, Common.Log.LogType.Controler);
            }
        }






        /// <summary>
        /// OPC对象连接成功事件
        /// </summary>
        private void MachineOpcuaSession_ConnectComplete(bool Status)
        {
            // Each group lookup below uses FirstOrDefault().Items, so a server missing a named
            // group throws there. Everything after it is skipped, including the control thread,
            // and the catch only logs it.
            try
            {
                #region "Handshake"

                // A fresh HandshakeValue replaces the old one on each connection, and its handler
                // is attached right away.
                RunningHandshakeValue = new HandshakeValue();
                RunningHandshakeValue.ValueChange += RunningHandshakeValue_ValueChange;

                #region "PLC对PC的请求信号PLC心跳"
                // "OPC对象连接成功"
                InitLoadHandshakeACALL(); //A端心跳
                // The A-side heartbeat is set up first, then the B side.
                InitLoadHandshakeB_Call();//B端心跳
                #endregion
                #region "对PLC的第一类通知指令"
                // 对PLC的第一类通知指令

                if (MachineOpcServer.CommType == OPCServerCommTypeEnum.ZJ)
                {
                    // Each of the four PC request handshakes is a ZJ or generic implementation,
                    // picked by CommType, bound to the server group with its own name, and given
                    // its completion handler right after.
                    PCRequestHandshakeRestart = new ZJPCRequestHandshake(MachineOpcuaSession, MachineOpcServer.Groups.Where(g => g.Name == "Restart").FirstOrDefault().Items, "Restart");
                }
                else
                {
                    PCRequestHandshakeRestart = new PCRequestHandshake(MachineOpcuaSession, MachineOpcServer.Groups.Where(g => g.Name == "Restart").FirstOrDefault().Items, "Restart");
                }
                // Attached right after creation, so a reconnect gives the new object its own
                // handler.
                PCRequestHandshakeRestart.DeviceActionComplete += PCRequestHandshakeRestart_DeviceActionComplete;

                if (MachineOpcServer.CommType == OPCServerCommTypeEnum.ZJ)
                {
                    PCRequestHandshakeStop = new ZJPCRequestHandshake(MachineOpcuaSession, MachineOpcServer.Groups.Where(g => g.Name == "Stop").FirstOrDefault().Items, "Stop");
                }
                else
                {
                    PCRequestHandshakeStop = new PCRequestHandshake(MachineOpcuaSession, MachineOpcServer.Groups.Where(g => g.Name == "Stop").FirstOrDefault().Items, "Stop");
                }
                PCRequestHandshakeStop.DeviceActionComplete += PCRequestHandshakeStop_DeviceActionComplete;

                if (MachineOpcServer.CommType == OPCServerCommTypeEnum.ZJ)
                {
                    PCRequestHandshakeA_DischargeComplete = new ZJPCRequestHandshake(MachineOpcuaSession, MachineOpcServer.Groups.Where(g => g.Name == "A_DischargeComplete").FirstOrDefault().Items, "A_DischargeComplete");
                }
                else
                {
                    PCRequestHandshakeA_DischargeComplete = new PCRequestHandshake(MachineOpcuaSession, MachineOpcServer.Groups.Where(g => g.Name == "A_DischargeComplete").FirstOrDefault().Items, "A_DischargeComplete");
                }
                PCRequestHandshakeA_DischargeComplete.DeviceActionComplete += PCRequestHandshakeA_DischargeComplete_DeviceActionComplete;

                if (MachineOpcServer.CommType == OPCServerCommTypeEnum.ZJ)
                {
                    PCRequestHandshakeB_DischargeComplete = new ZJPCRequestHandshake(MachineOpcuaSession, MachineOpcServer.Groups.Where(g => g.Name == "B_DischargeComplete").FirstOrDefault().Items, "B_DischargeComplete");
                }
                else
                {
                    PCRequestHandshakeB_DischargeComplete = new PCRequestHandshake(MachineOpcuaSession, MachineOpcServer.Groups.Where(g => g.Name == "B_DischargeComplete").FirstOrDefault().Items, "B_DischargeComplete");
                }
                PCRequestHandshakeB_DischargeComplete.DeviceActionComplete += PCRequestHandshakeB_DischargeComplete_DeviceActionComplete;

                #endregion
                #region "系统启动和停止"
                // 系统启动和停止
                OpcGroupPause = MachineOpcuaSession.CreateGroup(MachineOpcServer.Groups.Where(g => g.Name == "Pause").FirstOrDefault().Items, "Pause");
                OpcGroupPause.AsyncWriteComplete += OpcGroupPause_AsyncWriteComplete;
                // Every write group here reports finished writes through its own
                // AsyncWriteComplete handler.
                OpcGroupReady = MachineOpcuaSession.CreateGroup(MachineOpcServer.Groups.Where(g => g.Name == "Ready").FirstOrDefault().Items, "Ready");
                OpcGroupReady.AsyncWriteComplete += OpcGroupReady_AsyncWriteComplete;

                OpcGroupAM = MachineOpcuaSession.CreateGroup(MachineOpcServer.Groups.Where(g => g.Name == "AM").FirstOrDefault().Items, "AM");
                OpcGroupAM.AsyncWriteComplete += OpcGroupAM_AsyncWriteComplete;
                OpcGroupLight = MachineOpcuaSession.CreateGroup(MachineOpcServer.Groups.Where(g => g.Name == "Light").FirstOrDefault().Items, "Light");
                OpcGroupLight.AsyncWriteComplete += OpcGroupLight_AsyncWriteComplete;

                #endregion
                #region "对PLC的第三类报警和系统状态提示"
                // The Reset group belongs to the alarm and status category and is created last
                // among the groups.
                OpcGroupReset = MachineOpcuaSession.CreateGroup(MachineOpcServer.Groups.Where(g => g.Name == "Reset").FirstOrDefault().Items, "Reset");
                OpcGroupReset.AsyncWriteComplete += OpcGroupReset_AsyncWriteComplete;
                #endregion

                #endregion

                // Subscriptions start only after the handshakes and groups exist, then the
                // work-order queue and bucket-stock lists are loaded from the database.
                InitHandshakeSubscription();
                InitAlarmSubscription();
                UpdateWorkOrderSchedule();//工单队列
                UpdateBucketStockList(); //投账状态
                InitLoadBarcodeScan(); //扫码防呆
                // A new thread is started on every device connection; ControlThread makes a single
                // WriteLight call and then ends.
                threadControl = new Thread(ControlThread);
                threadControl.Start();

            }
            catch (Exception ex)
            {
                Common.Log.GetIns().WriteErrorLog(ex, Common.Log.LogType.Controler);
            }
        }
        #region 交互逻辑
        /// <summary>
        /// Only a true value triggers SystemRunning; false is ignored, and AttributeIndex is not
        /// used.
        /// </summary>
        private void RunningHandshakeValue_ValueChange(int AttributeIndex, bool Value)
        {
            try
            {
                if (Value)
                {
                    SystemRunning();
                }
            }
            catch (Exception ex)
            {
                Common.Log.GetIns().WriteErrorLog(ex, Common.Log.LogType.Controler);
            }
        }


        /// <summary>
        /// Runs once per start: the inner catch logs a failed WriteLight, and the thread then
        /// exits.
        /// </summary>
        private void ControlThread(object obj)
        {
            try
            {
                #region 气动状态写入
                try
                {

                    WriteLight();
                }
                catch (Exception ex)
                {
                    Common.Log.GetIns().WriteErrorLog(ex, Common.Log.LogType.Controler);
                }
                #endregion
            }
            finally
            {
            }
        }

        #endregion



        #region "磅秤使用"

        /// <summary>
        /// Serves a scale's formula request: it finds that scale and the in-production order, picks
        /// the scale's next waiting section, marks it in measurement, and writes it. Each failed
        /// lookup writes a readme log named after the scale type.
        /// </summary>
        private void Scale_OnSendFormula(ScaleAttribute ScaleProperty)
        {
            try
            {
                // Matched by ScaleType; null slots from scales with no server are skipped.
                ScaleEx HostScale = HostScales.Where(sp => sp != null && sp.ScaleProperty.ScaleType == ScaleProperty.ScaleType)
                    .FirstOrDefault();
                // Only the first order in InProduction state is used.
                WorkOrderModel InProductionWorkOrder = listWorkOrders.Where(wps => wps.WorkOrderProductionEnum == WorkOrderProductionEnum.InProduction).FirstOrDefault();
                if (InProductionWorkOrder != null && InProductionWorkOrder.ScaleFormulaModels != null)
                {
                    ScaleFormulaModel scaleFormulaModel =
                        InProductionWorkOrder.ScaleFormulaModels.Where(st => st.ScaleType == ScaleProperty.ScaleType).FirstOrDefault();//生产配方单里面哪个斗
                    if (scaleFormulaModel != null && scaleFormulaModel.SectionFormulaModels != null)
                    {
                        // Takes the lowest Section among those still WaitingMeasuring. Example:
                        // section 1 measured, sections 2 and 3 waiting, so section 2 is chosen.
                        SectionFormulaModel targetSection =
                            scaleFormulaModel.SectionFormulaModels.Where(scs => scs.SectionProductionEnum == SectionProductionEnum.WaitingMeasuring)
                                .OrderBy(se => se.Section)
                                .FirstOrDefault();//生产配方单里面斗里面的段
                        if (targetSection != null)
                        {
                            // Batch counters are copied from the scale formula onto the section
                            // before it is written.
                            targetSection.Batch = scaleFormulaModel.Batch;
                            targetSection.CurrentBatch = scaleFormulaModel.CurrentBatch;
                            // Marked on the work order's own section, so the next request for this
                            // scale moves on to the following waiting section.
                            targetSection.SectionProductionEnum = SectionProductionEnum.InMeasurement;
                            if (HostScale != null)
                            {
                                // The status change above is made before XMLConvert.DeepCopy, so
                                // the object given to the scale already shows InMeasurement, and
                                // FormulaWrite then sends MeasuringSection.
                                HostScale.MeasuringSection = XMLConvert.DeepCopy(targetSection);     //历史遗留问题。。。很重要
                                HostScale.FormulaWrite();
                            }
                            else
                            {
                                // A new ArrayList is built for each log entry and handed to the
                                // readme log with the scale type as its name.
                                arrLog = new System.Collections.ArrayList();
                                arrLog.Add("未查询到当前磅秤信息" + "CustomMachine_OnSendFormula");
                                Common.Log.GetIns().WriteReadmeLog(arrLog, Common.Log.LogType.WriteOPC, ScaleProperty.ScaleType.ToString());
                            }
                        }
                        else
                        {
                            // The scale has a formula, but all of its sections have left
                            // WaitingMeasuring.
                            arrLog = new System.Collections.ArrayList();
                            arrLog.Add("未查询到需要下载段配方" + "CustomMachine_OnSendFormula"
                               + " 段没有等待计量的配方");
                            Common.Log.GetIns().WriteReadmeLog(arrLog, Common.Log.LogType.WriteOPC, ScaleProperty.ScaleType.ToString());
                        }
                    }
                    else
                    {
                        // The in-production order has no formula for this scale type, or that
                        // formula has no sections.
                        arrLog = new System.Collections.ArrayList();
                        arrLog.Add("未查询到需要下载磅秤配方" + "CustomMachine_OnSendFormula"
                            + " 当前秤没有配方需要下载");
                        Common.Log.GetIns().WriteReadmeLog(arrLog, Common.Log.LogType.WriteOPC, ScaleProperty.ScaleType.ToString());
                    }
                }
                else
                {
                    // No order is in production, or that order has no scale formulas.
                    arrLog = new System.Collections.ArrayList();
                    arrLog.Add("未查询到正在下载的工单" + "CustomMachine_OnSendFormula"
                        + " 不存在生产的工单");
                    Common.Log.GetIns().WriteReadmeLog(arrLog, Common.Log.LogType.WriteOPC, ScaleProperty.ScaleType.ToString());
                }
            }
            catch (Exception ex)
            {
                Common.Log.GetIns().WriteErrorLog(ex, Common.Log.LogType.Controler);
            }
        }

        #endregion

        #endregion
    }
}
