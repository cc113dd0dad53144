/*
 * Turns OPC data-change batches from the PLC into machine state. One callback copies status flags
 * and handshake bits into SystemState and the handshake objects by client handle, and two others
 * turn alarm items into scale indicator updates and stored alarm records. The two Init methods
 * build the alarm subscriptions: one on the ZJ system session for PC alarms, and one on the OPC UA
 * session split into blocks of 100 items. They rely on the server configuration and sessions being
 * set first. Every callback skips items whose ResultID is false, logs any exception, and routes UI
 * changes through BeginInvokeUI so they run on the WPF dispatcher.
 */
#pragma warning disable IDE1006 // 命名样式
#pragma warning restore IDE1006 // 命名样式
using ControllerLib.Business.Model;
using ControllerLib.Business.Scales;
using Common;
using ControllerDAL;
using ControllerModel;
using Opc.Ua.Reference.Client;
using Opc.Ua.Reference.Client.Device;
using Opc.Ua.Reference.Client.Event.ReceiveEvent;
using Opc.Ua.Reference.Client.Handshake;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace ControllerLib.Business.Component
{
    /// <summary>
    /// 事件处理
    /// </summary>
    public partial class CustomMachine
    {
        /// <summary>
        /// PC请求数据反馈
        /// </summary>
        /// <param name="values"></param>
        /// <param name="requestHandle"></param>
        private void DataChangeHandshakeSubscription(Opc.Ua.Reference.Client.Device.Item[] values, object requestHandle)
        {
            // Any exception, including a failed (bool) cast on an item's Value, is logged and ends
            // processing of the rest of this batch; items already handled keep their new values.
            try
            {
                foreach (var value in values)
                {
                    // Items whose ResultID is false are skipped, so their targets keep the last
                    // good value.
                    if (value.ResultID)
                    {
                        // The client handle is the routing key. Handles 0 to 15 are single status
                        // flags. From 101 on, the hundreds digit picks a handshake object (1 A
                        // call, 2 B call, 3 A discharge complete, 4 restart, 5 stop, 6 B discharge
                        // complete) and the units digit picks the step (1 Start, 2 Request, 3
                        // Receive, 4 Complete). For example, 503 sets PCRequestHandshakeStop's
                        // Receive. Handles not listed are ignored.
                        switch (value.ClientHandle)
                        {
                            case 0://PLC通信异常
                                SystemState.PLCError = (bool)value.Value;
                                break;
                            case 1://PC运行中 
                                // The running flag feeds both RunningHandshakeValue.SinglePoint
                                // and SystemState.Running from the same value.
                                RunningHandshakeValue.SinglePoint = (bool)value.Value;
                                SystemState.Running = (bool)value.Value;
                                break;
                            case 2://PC暂停中
                                SystemState.Pause = (bool)value.Value;
                                break;
                            case 3://就绪中
                                SystemState.Ready = (bool)value.Value;
                                break;
                            case 4://自动模式
                                SystemState.Auto = (bool)value.Value;
                                break;
                            case 5://手动模式
                                SystemState.Manual = (bool)value.Value;
                                break;
                            case 6://就地模式
                                SystemState.Loacl = (bool)value.Value;
                                break;
                            case 7://远程模式
                                SystemState.Remote = (bool)value.Value;
                                break;
                            case 8://A呼叫状态
                                SystemState.ACallLight = (bool)value.Value;
                                break;
                            case 9://B呼叫状态
                                SystemState.BCallLight = (bool)value.Value;
                                break;
                            case 10://A计量状态
                                SystemState.AMeteringlLight = (bool)value.Value;
                                break;
                            case 11://B计量状态
                                SystemState.BMeteringlLight = (bool)value.Value;
                                break;
                            case 12://A卸料状态指示灯
                                SystemState.ADischargeLight = (bool)value.Value;
                                break;
                            case 13://B卸料状态指示灯
                                SystemState.BDischargeLight = (bool)value.Value;
                                break;
                            case 14: //A就位状态
                                SystemState.AReadyLight = (bool)value.Value;
                                break;
                            case 15://B就位状态
                                SystemState.BReadyLight = (bool)value.Value;
                                break;
                            //PLC_A主机请求信号(PLC提供)
                            case 101:
                                // The handshake objects only receive the PLC's current bits here;
                                // this callback takes no further action when a step changes.
                                PLCRequestHandshakeA_Call.handshakeValue.Start = (bool)value.Value;
                                break;
                            case 102:
                                PLCRequestHandshakeA_Call.handshakeValue.Request = (bool)value.Value;
                                break;
                            case 103:
                                PLCRequestHandshakeA_Call.handshakeValue.Receive = (bool)value.Value;
                                break;
                            case 104:
                                PLCRequestHandshakeA_Call.handshakeValue.Complete = (bool)value.Value;
                                break;
                            //PLC_B主机标签(PLC提供)
                            case 201:
                                // The B call handshake uses the same four-step layout as A, offset
                                // by 100 in the handle.
                                PLCRequestHandshakeB_Call.handshakeValue.Start = (bool)value.Value;
                                break;
                            case 202:
                                PLCRequestHandshakeB_Call.handshakeValue.Request = (bool)value.Value;
                                break;
                            case 203:
                                PLCRequestHandshakeB_Call.handshakeValue.Receive = (bool)value.Value;
                                break;
                            case 204:
                                PLCRequestHandshakeB_Call.handshakeValue.Complete = (bool)value.Value;
                                break;
                            //1.PC请求A卸料完成标签
                            case 301:
                                // The PC-request handshakes (300 to 600) are fed the same way, so
                                // the PLC's view of each step is mirrored into handshakeValue.
                                PCRequestHandshakeA_DischargeComplete.handshakeValue.Start = (bool)value.Value;
                                break;
                            case 302:
                                PCRequestHandshakeA_DischargeComplete.handshakeValue.Request = (bool)value.Value;
                                break;
                            case 303:
                                PCRequestHandshakeA_DischargeComplete.handshakeValue.Receive = (bool)value.Value;
                                break;
                            case 304:
                                PCRequestHandshakeA_DischargeComplete.handshakeValue.Complete = (bool)value.Value;
                                break;
                            //2.PC请求重启标签
                            case 401:
                                PCRequestHandshakeRestart.handshakeValue.Start = (bool)value.Value;
                                break;
                            case 402:
                                PCRequestHandshakeRestart.handshakeValue.Request = (bool)value.Value;
                                break;
                            case 403:
                                PCRequestHandshakeRestart.handshakeValue.Receive = (bool)value.Value;
                                break;
                            case 404:
                                PCRequestHandshakeRestart.handshakeValue.Complete = (bool)value.Value;
                                break;
                            //3.PC请求停机标签
                            case 501:
                                PCRequestHandshakeStop.handshakeValue.Start = (bool)value.Value;
                                break;
                            case 502:
                                PCRequestHandshakeStop.handshakeValue.Request = (bool)value.Value;
                                break;
                            case 503:
                                PCRequestHandshakeStop.handshakeValue.Receive = (bool)value.Value;
                                break;
                            case 504:
                                PCRequestHandshakeStop.handshakeValue.Complete = (bool)value.Value;
                                break;
                            //4.PC请求B卸料完成标签
                            case 601:
                                PCRequestHandshakeB_DischargeComplete.handshakeValue.Start = (bool)value.Value;
                                break;
                            case 602:
                                PCRequestHandshakeB_DischargeComplete.handshakeValue.Request = (bool)value.Value;
                                break;
                            case 603:
                                PCRequestHandshakeB_DischargeComplete.handshakeValue.Receive = (bool)value.Value;
                                break;
                            case 604:
                                PCRequestHandshakeB_DischargeComplete.handshakeValue.Complete = (bool)value.Value;
                                break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Logged under the metering equipment alarm log type, as in every catch of this
                // class.
                Log.GetIns().WriteErrorLog(ex, Log.LogType.计量设备报警);
            }
        }
        /// <summary>
        /// 初始化订阅PC报警
        /// </summary>
        private void InitPCAlarmSubscription()
        {
            try
            {
                // Without a ZJ server, or without an Alarm group numbered 1 that has items,
                // nothing is created and PCAlarmScalesSubscription and ZJGroupAlarm keep whatever
                // they held.
                if (MachineZJServer != null)
                {
                    // FirstOrDefault takes the first match, so a second group with the same name
                    // and number is ignored.
                    var alarmGroup = MachineZJServer.Groups.Where(n => n.Name == "Alarm" && n.Num == 1).FirstOrDefault();
                    if (alarmGroup != null)
                    {
                        if (alarmGroup.Items != null)
                        {
                            // The subscription sends changes of these items to
                            // DataChangePCAlarmSubscription, while a separate group over the same
                            // items is created on MachineSystemSession for writes, whose
                            // completions go to ZJGroupAlarm_AsyncWriteComplete.
                            PCAlarmScalesSubscription = new ZJSubscription(MachineSystemSession, alarmGroup.Items, "PCAlarm", DataChangePCAlarmSubscription);
                            ZJGroupAlarm = MachineSystemSession.CreateGroup(alarmGroup.Items, "PCAlarm");
                            ZJGroupAlarm.AsyncWriteComplete += ZJGroupAlarm_AsyncWriteComplete;
                        }
                    }

                }
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, Log.LogType.计量设备报警);
            }
        }



        /// <summary>
        /// PC报警订阅
        /// </summary>
        /// <param name="values"></param>
        /// <param name="requestHandle"></param>
        private void DataChangePCAlarmSubscription(Opc.Ua.Reference.Client.Device.Item[] values, object requestHandle)
        {
            try
            {
                foreach (var AlarmItem in values)
                {
                    if (AlarmItem.ResultID)
                    {
                        // A fresh record is built for each good item but stored further down only
                        // when the item's value is true.
                        SysAlarmModel AlarmModel = new SysAlarmModel();
                        AlarmModel.AlarmGroup = AlarmItem.Name;
                        AlarmModel.AlarmCode = AlarmItem.LanguageCode;
                        AlarmModel.MachineID = MachineAttribute.MachineID;
                        // Only client handle 1 also mirrors the remote database connection state
                        // into SystemState; every item, whatever its handle, still goes on to
                        // AlarmChange.
                        switch (AlarmItem.ClientHandle)
                        {
                            case 1://远程数据库连接
                                SystemState.RemoteDatabaseConnection = (bool)AlarmItem.Value;
                                break;
                        }
                        // This path passes 1000 to AlarmChange, while DataChangeAlarmSubscription
                        // passes 100 for the OPC UA alarms.
                        AlarmMsg.AlarmChange(1000, AlarmItem);
                        // A false value, a cleared alarm, is still passed to AlarmChange above but
                        // adds no record.
                        if ((bool)AlarmItem.Value)
                        {
                            AddMachineAlarm(AlarmModel);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, Log.LogType.计量设备报警);
            }
        }
        private void ZJGroupAlarm_AsyncWriteComplete(Opc.Ua.Reference.Client.Device.Item[] ItemValues, object requestHandle)
        {

        }

        /// <summary>
        /// 初始化订阅报警
        /// </summary>
        private void InitAlarmSubscription()
        {
            try
            {
                // Alarm items come from the first group named Alarm with Num 1 on
                // MachineOpcServer; if the server, group or items are missing, no subscription
                // array is created.
                if (MachineOpcServer != null)
                {
                    var alarmGroup = MachineOpcServer.Groups.Where(n => n.Name == "Alarm" && n.Num == 1).FirstOrDefault();
                    if (alarmGroup != null)
                    {
                        if (alarmGroup.Items != null)
                        {
                            int ZJTake = 0;
                            if (MachineOpcServer.CommType == OPCServerCommTypeEnum.ZJ)
                            {
                                ZJTake = alarmGroup.Items.Count();
                            }
                            else
                            {
                                ZJTake = 100;
                            }
                            // The items are split into blocks of 100. On each pass take is skip +
                            // 100, so Take then Skip yields items skip to skip + 99. With 250
                            // items, skip runs 0, 100, 200 and the blocks hold 100, 100 and 50
                            // items.
                            List<List<Opc.Ua.Reference.Client.Device.Item>> alarmItemBlocks = new List<List<Opc.Ua.Reference.Client.Device.Item>>();
                            var take = 100;
                            for (var skip = 0; skip < alarmGroup.Items.Count; skip += 100)
                            {
                                alarmItemBlocks.Add(alarmGroup.Items.Take(take).Skip(skip).ToList());
                                take += 100;
                            }
                            // There is one subscription per block, so the array length equals the
                            // block count; with zero items the array is empty and nothing is
                            // subscribed.
                            OpcuaAlarmScalesSubscription = new IOpcuaSubscription[alarmItemBlocks.Count()];
                            for (int i = 0; i < OpcuaAlarmScalesSubscription.Length; i++)
                            {
                                // The server's CommType chooses the subscription class for every
                                // block, and every block reports to DataChangeAlarmSubscription
                                // over MachineOpcuaSession.
                                if (MachineOpcServer.CommType == OPCServerCommTypeEnum.ZJ)
                                {
                                    OpcuaAlarmScalesSubscription[i] = new ZJSubscription(MachineOpcuaSession, alarmItemBlocks[i], "Alarm", DataChangeAlarmSubscription);
                                }
                                else
                                {
                                    OpcuaAlarmScalesSubscription[i] = new OpcuaSubscription(MachineOpcuaSession, alarmItemBlocks[i], "Alarm", DataChangeAlarmSubscription);
                                }
                            }

                        }
                    }

                }
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, Log.LogType.计量设备报警);
            }
        }


        /// <summary>
        /// 报警订阅
        /// </summary>
        /// <param name="values"></param>
        /// <param name="requestHandle"></param>
        private void DataChangeAlarmSubscription(Opc.Ua.Reference.Client.Device.Item[] values, object requestHandle)
        {
            try
            {
                foreach (var AlarmItem in values)
                {
                    if (AlarmItem.ResultID)
                    {
                        // The record carries the item's Name as group and LanguageCode as code,
                        // and work order and batch are added below when a scale matches.
                        SysAlarmModel AlarmModel = new SysAlarmModel();
                        AlarmModel.AlarmGroup = AlarmItem.Name;
                        AlarmModel.AlarmCode = AlarmItem.LanguageCode;
                        AlarmModel.MachineID = MachineAttribute.MachineID;
                        // The item's Type picks the host scale: "1", "2" and "3" map to
                        // HostScales[0], [1] and [2]. If that scale is absent, the record has no
                        // work order or batch and no indicator is set. Other Type values skip this
                        // step entirely.
                        if(AlarmItem.Type== "1")
                        {
                            if (HostScales.Count() > 0)
                            {
                                // Work order and batch are copied only when the scale has a
                                // MeasuringSection; otherwise they stay at the SysAlarmModel
                                // defaults.
                                if (HostScales[0].MeasuringSection != null)
                                {
                                    AlarmModel.WorkOrderNo = HostScales[0].MeasuringSection.WorkOrderNo;
                                    AlarmModel.Batch = HostScales[0].MeasuringSection.CurrentBatch;
                                }
                                // The indicator update runs later, on the UI thread. The work order
                                // and batch are copied above, before AddMachineAlarm below is called
                                // from this thread.
                                BeginInvokeUI(new Action(() =>
                                {
                                    // ServerHandle is a 1-based position in AlarmStateValues:
                                    // handle 3 sets element 2, and only when the list has at least
                                    // 3 entries.
                                    if (HostScales[0].AlarmStateValues.Count() >= AlarmItem.ServerHandle)
                                    {
                                        HostScales[0].AlarmStateValues[AlarmItem.ServerHandle - 1].Value = (bool)AlarmItem.Value;
                                    }
                                }));
                            }
                            
                        }
                        else if (AlarmItem.Type == "2")
                        {
                            // Same steps as for the first scale, applied to HostScales[1], which
                            // exists only when there are at least two scales.
                            if (HostScales.Count() > 1)
                            {
                                if (HostScales[1].MeasuringSection != null)
                                {
                                    AlarmModel.WorkOrderNo = HostScales[1].MeasuringSection.WorkOrderNo;
                                    AlarmModel.Batch = HostScales[1].MeasuringSection.CurrentBatch;
                                }
                                BeginInvokeUI(new Action(() =>
                                {
                                    if (HostScales[1].AlarmStateValues.Count() >= AlarmItem.ServerHandle)
                                    {
                                        HostScales[1].AlarmStateValues[AlarmItem.ServerHandle - 1].Value = (bool)AlarmItem.Value;
                                    }
                                }));
                            }
                            
                        }
                        else if (AlarmItem.Type == "3")
                        {
                            // Same steps again for HostScales[2], which needs at least three
                            // scales.
                            if (HostScales.Count() > 2)
                            {
                                if (HostScales[2].MeasuringSection != null)
                                {
                                    AlarmModel.WorkOrderNo = HostScales[2].MeasuringSection.WorkOrderNo;
                                    AlarmModel.Batch = HostScales[2].MeasuringSection.CurrentBatch;
                                }
                                BeginInvokeUI(new Action(() =>
                                {
                                    if (HostScales[2].AlarmStateValues.Count() >= AlarmItem.ServerHandle)
                                    {
                                        HostScales[2].AlarmStateValues[AlarmItem.ServerHandle - 1].Value = (bool)AlarmItem.Value;
                                    }
                                }));
                            }
                            
                        }
                        // Every good item reaches AlarmChange, whether set or cleared and whether
                        // or not its Type matched a scale.
                        AlarmMsg.AlarmChange(100,AlarmItem);

                        // Only raised alarms are stored; as in the PC alarm path, a false value
                        // adds no record.
                        if ((bool)AlarmItem.Value)
                        {
                            AddMachineAlarm(AlarmModel);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, Log.LogType.计量设备报警);
            }
        }

        /// <summary>
        /// 在界面线程执行（WPF 应用的 Dispatcher）；没有 WPF 应用时只记录日志，不更新界面
        /// </summary>
        private void BeginInvokeUI(Action action)
        {
            // Failures in scheduling are logged here, and the action then never runs. These
            // include having no current WPF application or the WPF assembly failing to load when
            // DispatcherBeginInvoke is compiled.
            try
            {
                // BeginInvoke only queues the action, so exceptions thrown later by the action on
                // the dispatcher thread are not caught by this try.
                DispatcherBeginInvoke(action);
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, Log.LogType.计量设备报警);
            }
        }

        /// <summary>
        /// 用到 WPF 类型的一行单独成方法：没有 WPF 时编译此方法的异常由调用方捕获
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static void DispatcherBeginInvoke(Action action)
        {
            // Application.Current is null when no WPF application is running, which throws here
            // and is caught by BeginInvokeUI.
            Application.Current.Dispatcher.BeginInvoke(action);
        }
    }
}
