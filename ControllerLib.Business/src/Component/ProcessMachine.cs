/*
 * Adapts the rubber machine to a line with a mixer. The constructor finds the mixer's OPC server,
 * builds a MixerEx on it, subscribes to its batch, call and alarm events, and then starts creating
 * the half-year process databases in the background. Mixer calls for host or rubber discharge are
 * acted on only while MixerControlMode is set, and the discharge overrides add a remote-mode check
 * before using the base behavior. Batch counts are shared with the mixer: UpdateWorkOrderBatch
 * copies the base count into the mixer's work order, and each mixer batch signal either advances
 * CurrentBatch toward that total or ends the order.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Opc.Ua.Reference.Client.Device;
using Opc.Ua.Reference.Client;
using ControllerModel;
using ControllerLib.Business.Model;
using ControllerDAL;
using System.Threading.Tasks;
using Common;

namespace ControllerLib.Business.Component
{
    public class ProcessMachine:RubberMachine
    {
        /// <summary>
        /// 混炼机的OpcServer
        /// </summary>
        private Server MixerMachineOpcServer;

        /// <summary>
        /// 混炼机的Opcua配置
        /// </summary>
        public IOpcuaConfig MixerOpcuaConfig;

        /// <summary>
        /// 是否新增01数据库
        /// </summary>
        private bool isAdd01 = false;
        /// <summary>
        /// 是否新增07数据库
        /// </summary>
        private bool isAdd07 = false;
        /// <summary>
        /// 新增的数据库名称
        /// </summary>
        private string dbName = string.Empty;

        public ProcessMachine(Dictionary<string, string> systemConfig, List<Server> OpcServers,
            Dictionary<int, Dictionary<string, string>> AlarmLanguage, Dictionary<string, Hashtable> LanguageDic) :
            base(systemConfig,  OpcServers, AlarmLanguage, LanguageDic)
        {
            try
            {
                // Picks the first server whose CommType equals MachineAttribute.CommType and whose
                // Num is 10. If none matches, FirstOrDefault returns null and the next line
                // throws. The catch logs it, and neither the mixer nor the database creation is
                // set up.
                MixerMachineOpcServer = OpcServers.Where
                          (nn => nn.CommType == MachineAttribute.CommType && nn.Num == 10)
                    .FirstOrDefault();

                // Only a ZJ server gets its own ZJConfig, stored in MixerOpcuaConfig. Otherwise
                // the mixer uses the inherited OpcuaConfig, and MixerOpcuaConfig stays null.
                if (MixerMachineOpcServer.CommType == OPCServerCommTypeEnum.ZJ)
                {
                    MixerOpcuaConfig = new ZJConfig(MixerMachineOpcServer);
                    MixerMachine = new ControllerLib.Business.Scales.MixerEx(systemConfig, MixerOpcuaConfig,
                        MixerMachineOpcServer, LanguageDic);
                    MixerMachine.OnReceiveData += MixerMachine_OnReceiveData;
                    MixerMachine.OnHostCALL += MixerMachine_OnHostCALL;
                    MixerMachine.OnRubberCALL += MixerMachine_OnRubberCALL;
                    MixerMachine.OnAlarm += MixerMachine_OnAlarm;
                }
                else
                {
                    MixerMachine = new ControllerLib.Business.Scales.MixerEx(systemConfig, OpcuaConfig,
                        MixerMachineOpcServer, LanguageDic);
                    MixerMachine.OnReceiveData += MixerMachine_OnReceiveData;
                    MixerMachine.OnHostCALL += MixerMachine_OnHostCALL;
                    MixerMachine.OnRubberCALL += MixerMachine_OnRubberCALL;
                    MixerMachine.OnAlarm += MixerMachine_OnAlarm;
                }

                // Runs only after the mixer is created and subscribed, and only if nothing above
                // threw.
                CreateProcessDataBase();
            }
            catch (Exception ex)
            {
                Common.Log.GetIns().WriteErrorLog(ex, Common.Log.LogType.ERROR);
            }
        }

        /// <summary>
        /// 混炼机下显信号
        /// </summary>
        private void MixerMachine_OnReceiveData(Scales.MixerAttribute MixerProperty)
        {
            try
            {
                // Worked example with Batch 5: a signal at CurrentBatch 4 raises it to 5,
                // refreshes the batch process and writes flag 1. The next signal finds 5 >= 5,
                // disposes the work order and writes flag 3.
                short NextFlagType = 1;
                if (MixerMachine.CurrentWorkOrder.CurrentBatch >= MixerMachine.CurrentWorkOrder.Batch)
                {
                    MixerMachine.CurrentWorkOrder.Dispose();
                    NextFlagType = 3;
                }
                else
                {
                    MixerMachine.CurrentWorkOrder.CurrentBatch++;
                    MixerMachine.RefreshCurrentBatchProcess();
                }
                // Both branches reach this call, so each received signal leads to exactly one
                // NextFlagWrite unless an earlier step throws.
                MixerMachine.NextFlagWrite(NextFlagType);
            }
            catch (Exception ex)
            {
                Common.Log.GetIns().WriteErrorLog(ex, Common.Log.LogType.ERROR);
            }
        }

        private void MixerMachine_OnRubberCALL(Scales.MixerAttribute MixerProperty)
        {
            //远程模式下才执行开排胶门
            if (MixerMachine.MixerValveState.MixerControlMode)
            {
                OnMixerCallRubber();
            }
        }

        protected override void OnMixerCallRubber()
        {
            // Adds no behavior of its own; the control-mode check is made in
            // MixerMachine_OnRubberCALL before this is reached.
            base.OnMixerCallRubber();
        }

        protected override void ProcessRubberDischarge()
        {
            try
            {
                // All four conditions must hold: mixer control mode, remote system state, a rubber
                // scale present and its RemoteCall set. Otherwise the call does nothing.
                if (MixerMachine.MixerValveState.MixerControlMode &&
                    SystemState.Remote && RubberScale != null && RubberScale.ScaleProperty.RemoteCall)
                {
                    //远程排料
                    base.ProcessRubberDischarge();
                }
            }
            catch (Exception ex)
            {
                Common.Log.GetIns().WriteErrorLog(ex, Common.Log.LogType.ERROR);
            }
        }

        private void MixerMachine_OnHostCALL(Scales.MixerAttribute MixerProperty)
        {
            //远程模式下才执行开排胶门
            if (MixerMachine.MixerValveState.MixerControlMode)
            {
                OnMixerCallHost();
            }
        }

        protected override void ProcessHostDischarge()
        {
            try
            {
                if (MixerMachine.MixerValveState.MixerControlMode && SystemState.Remote)
                {
                    //远程排料
                    arrLog = new ArrayList();
                    arrLog.Add("密炼机工控执行自动排料判断，主磅远端");
                    Common.Log.GetIns().WriteReadmeLog(arrLog, Common.Log.LogType.FATAL, "Process");

                    // Uses the first entry of MachineAttribute.Lines, so that array must hold at
                    // least one line; its default has exactly one.
                    bool hostReady = ButtonDischargeJudge(MachineAttribute.Lines[0], true, false);

                    if (hostReady)
                    {
                        arrLog = new ArrayList();
                        arrLog.Add("主磅备妥,密炼机已提前叫料，执行排料");
                        Common.Log.GetIns().WriteReadmeLog(arrLog, Common.Log.LogType.FATAL, "Process");

                        DischargeRun();
                    }
                    else
                    {
                        arrLog = new ArrayList();
                        arrLog.Add("密炼机已提前叫料，没有段可以排料");
                        Common.Log.GetIns().WriteReadmeLog(arrLog, Common.Log.LogType.FATAL, "Process");
                    }
                }
            }
            catch (Exception ex)
            {
                Common.Log.GetIns().WriteErrorLog(ex, Common.Log.LogType.ERROR);
            }
        }

        protected override bool HostReadyDischargeJudge(bool SectionDischargeRemoteCall, bool RemoteCall)
        {
            try
            {
                // Returns true in local mode whatever the flags are. In any other mode, either a
                // section remote call or a scale remote call is enough. It returns false only when
                // all three are false, or when an exception is caught.
                if (SystemState.Loacl || SectionDischargeRemoteCall || RemoteCall)
                {
                    return true;
                }
                return false;
            }
            catch (Exception ex)
            {
                Common.Log.GetIns().WriteErrorLog(ex, Common.Log.LogType.ERROR);
                return false;
            }
        }

        protected override void OnMixerCallHost()
        {

            // Adds no behavior of its own; the control-mode check is made in
            // MixerMachine_OnHostCALL.
            base.OnMixerCallHost();
        }

        /// <summary>
        /// 手动开始搅拌用的
        /// </summary>
        public override void MixerStart()
        {
            try
            {
                // Only the first in-production order is used; any others marked as in production
                // are ignored here.
                WorkOrderModel WorkOrderModel = listWorkOrders.Where(wps => wps.WorkOrderProductionEnum == Enum.WorkOrderProductionEnum.InProduction).FirstOrDefault();
                if (WorkOrderModel != null)
                {
                    arrLog = new ArrayList();
                    arrLog.Add("主磅工单号" + WorkOrderModel.WorkOrderNo);
                    Common.Log.GetIns().WriteReadmeLog(arrLog, Common.Log.LogType.FATAL, "Mixer");

                    // Because of the null-conditional call, with no mixer the order number is
                    // still logged but nothing starts.
                    MixerMachine?.MixerStart(WorkOrderModel.WorkOrderNo, WorkOrderModel.CurrentBatch);
                }
                else
                {
                    arrLog = new ArrayList();
                    arrLog.Add("没有正在生产的工单");
                    Common.Log.GetIns().WriteReadmeLog(arrLog, Common.Log.LogType.FATAL, "Mixer");
                }
            }
            catch (Exception ex)
            {
                Common.Log.GetIns().WriteErrorLog(ex, Common.Log.LogType.ERROR);
            }
        }

        /// <summary>
        /// 手动复位搅拌用的
        /// </summary>
        public override void MixerReset()
        {
            try
            {
                // Remote-call flags are cleared first, on the rubber scale and on every section
                // discharge of the in-production orders, so all of them are false before the mixer
                // is restarted.
                if (RubberScale != null)
                {
                    RubberScale.ScaleProperty.RemoteCall = false;
                }

                if (listWorkOrders != null && listWorkOrders.Count > 0)
                {
                    foreach (var Work in listWorkOrders)
                    {
                        if (Work != null && Work.WorkOrderProductionEnum == Enum.WorkOrderProductionEnum.InProduction)
                        {
                            if (Work.SectionDischarges != null)
                            {
                                Work.SectionDischarges.ForEach(rc => rc.RemoteCall = false);
                            }
                        }
                    }
                }
                // Dispose runs before Restart on the same instance, and both are skipped when
                // MixerMachine is null.
                MixerMachine?.Dispose();
                MixerMachine?.Restart();
            }
            catch (Exception ex)
            {
                Common.Log.GetIns().WriteErrorLog(ex, Common.Log.LogType.ERROR);
            }
        }

        /// <summary>
        /// 改变语言
        /// </summary>
        public override void ChangeLanguage()
        {
            try
            {
                // The base language change runs first, then the mixer's.
                base.ChangeLanguage();
                MixerMachine?.ChangeLanguage();
            }
            catch (Exception ex)
            {
                Common.Log.GetIns().WriteErrorLog(ex, Common.Log.LogType.ERROR);
            }
        }

        protected override void OnWorkOrderBatchChange(string WorkOrderNo, int Batch, bool IsHost = true)
        {
            try
            {
                // In mixer control mode, only non-host changes (IsHost false) reach the base and
                // host batch changes are dropped. Outside control mode, every change is passed
                // through. A null MixerMachine throws here, and the exception is logged.
                if (MixerMachine.MixerValveState.MixerControlMode)
                {
                    if(IsHost== false)
                    {
                        base.OnWorkOrderBatchChange(WorkOrderNo, Batch, IsHost);
                    }
                }
                else
                {
                    base.OnWorkOrderBatchChange(WorkOrderNo, Batch, IsHost);
                }
            }
            catch (Exception ex)
            {
                Common.Log.GetIns().WriteErrorLog(ex, Common.Log.LogType.ERROR);
            }
        }

        private void MixerMachine_OnAlarm(Item AlarmItem)
        {
            try
            {
                SysAlarmModel model = new SysAlarmModel();
                model.AlarmGroup = AlarmItem.Name;
                model.AlarmCode = AlarmItem.LanguageCode;
                model.MachineID = MachineAttribute.MachineID;
                // AlarmMsg.AlarmChange is called for every alarm change, whether raised or
                // cleared, but a machine alarm record is added only when the value is true. A
                // Value that is not a bool makes the cast throw, and the exception is logged.
                AlarmMsg.AlarmChange(10, AlarmItem);
                if ((bool)AlarmItem.Value)
                {
                    AddMachineAlarm(model);
                }
            }
            catch (Exception ex)
            {
                Common.Log.GetIns().WriteErrorLog(ex, Common.Log.LogType.ERROR);
            }
        }

        public override int UpdateWorkOrderBatch(bool WorkOrderEnd)
        {
            try
            {
                int CurrentBatch = 0;
                var WorkOrderModel = listWorkOrders.Where(wps => wps.WorkOrderProductionEnum == Enum.WorkOrderProductionEnum.InProduction).FirstOrDefault();
                if (WorkOrderModel != null)
                {
                    // This method returns the base result unchanged; the lookup above only decides
                    // whether the base is called and whether the mixer is updated.
                    CurrentBatch= base.UpdateWorkOrderBatch(WorkOrderEnd);

                    // When the mixer is working on the same order, its Batch is set to the base
                    // result. MixerMachine_OnReceiveData compares CurrentBatch against this Batch
                    // to decide when the order ends.
                    if (WorkOrderModel.WorkOrderNo == MixerMachine.CurrentWorkOrder.WorkOrderNo)
                    {
                        MixerMachine.CurrentWorkOrder.Batch = CurrentBatch;
                    }

                    return CurrentBatch;
                }
                // With no in-production order the base is not called and 0 is returned; the catch
                // also returns 0.
                return 0;
            }
            catch (Exception ex)
            {
                Common.Log.GetIns().WriteErrorLog(ex, Common.Log.LogType.ERROR);
                return 0;
            }
        }

        /// <summary>
        /// 进来新增数据库
        /// 在7月的时候根据日期来判断是否要生成上半年或者下半年的数据库
        /// </summary>
        public void CreateProcessDataBase()
        {
            try
            {
                // The work runs on the thread pool, so the constructor does not wait for it. The
                // outer catch only covers scheduling the task, and failures inside the task are
                // logged as WARN.
                Task.Run(() =>
                {
                    try
                    {
                        DateTime dt = DateTime.Now;
                        // After midnight starting December 1, next year's January database is
                        // created; before July 1, this year's January database is created. Both
                        // use isAdd01, so once either succeeds on this instance the other is not
                        // attempted.
                        if (dt> new DateTime(dt.Year, 12, 1))
                        {
                            if (!isAdd01)
                            {
                                dbName = "AMMWS" + (dt.Year+1) + "0101";
                                // Each flag holds the return value of
                                // dboCommon.CreateProcessDataBase, so a false result lets a later
                                // call try again.
                                isAdd01 = dboCommon.CreateProcessDataBase(dbName);
                            }
                        }
                        else if (dt< new DateTime(dt.Year, 7, 1))
                        {
                            if (!isAdd01)
                            {
                                dbName = "AMMWS" + dt.Year + "0101";
                                isAdd01 = dboCommon.CreateProcessDataBase(dbName);
                            }
                        }

                        // The upper bound holds for every date in the current year, so only the
                        // June 1 bound matters. Example for year Y: in March only the Y0101 name
                        // is tried, in mid-June both Y0101 and Y0701, in August only Y0701, and in
                        // mid-December (Y+1)0101 and Y0701.
                        if (dt > new DateTime(dt.Year, 6, 1) && dt<= new DateTime(dt.Year+1, 1, 1))
                        {
                            if (!isAdd07)
                            {
                                // dbName is a shared field that each branch overwrites, so after
                                // both branches run it holds the July name.
                                dbName = "AMMWS" + dt.Year + "0701";
                                isAdd07 = dboCommon.CreateProcessDataBase(dbName);
                            }
                        }
                        

                    }
                    catch (Exception ex)
                    {
                        Common.Log.GetIns().WriteErrorLog(ex, Common.Log.LogType.WARN);
                    }
                });
            }
            catch (Exception ex)
            {
                Common.Log.GetIns().WriteErrorLog(ex, Common.Log.LogType.ERROR);
            }
        }
    }
}
