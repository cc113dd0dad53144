/*
 * Drives the PC side of the PLC handshakes for this machine over OPC UA: the material A and B
 * calls, the remote discharge-complete, stop and reset handshakes, and the auto/manual, ready,
 * pause and indicator-light groups. Handshakes the PLC starts move through a chain of event
 * handlers, where each step's completion event triggers the next call on the same handshake
 * object. Handshakes the PC starts call DeviceAction(0) and continue in their DeviceActionComplete
 * handler. Restart, the stop and reset completions and the Ready write share SystemState.Loading:
 * Restart raises it and the completion handlers clear it. WriteLight loops forever, every 1.5
 * seconds writing only the indicator lights whose SystemState flag differs from the state derived
 * from listWorkOrders and the machine lines. Every handler catches and logs its own exceptions, so
 * a failing step ends its chain without propagating.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using Opc.Ua.Reference.Client;
using Opc.Ua.Reference.Client.Device;

using System.Linq;
using System.Xml.Serialization;
using System.Threading;
using LibCommClient;
using ControllerLib.Business;
using System.Timers;
using ControllerLib.Business.Model;
using ControllerLib.Business.Event;
using ControllerLib.Business.Enum;
using ControllerLib.Business.Component;
using ControllerLib.Business.Scales;
using ControllerLib.Business.Convert;
using Opc.Ua.Reference.Client.Handshake;
using Opc.Ua.Reference.Client.Event;

namespace ControllerLib.Business.Component
{
    public partial class CustomMachine
    {
        #region 原料A,原料B下料
        /// <summary>
        /// Second stage of the A_Call handshake, raised after the PC acknowledgment has been
        /// written ON. Call_A performs the material A discharge before GetRequestOFF moves the
        /// handshake on to the PLC dropping its request. If Call_A throws, the catch skips
        /// GetRequestOFF and the chain does not advance.
        /// </summary>
        void PLCRequestHandshakeA_Call_ReceiveONComplete(object ActionEventArgs, object requestHandle)
        {
            try
            {
                // arrLog is a shared field, replaced with a fresh list for each message before
                // that list is handed to the log writer.
                arrLog = new ArrayList();
                arrLog.Add(string.Format("PC ACall信号开始写入 True 成功"));

                Common.Log.GetIns().WriteReadmeLog(arrLog, Common.Log.LogType.CustomMachine, "ACALL");

                Call_A();//原料A下料的操作

                this.PLCRequestHandshakeA_Call.GetRequestOFF();   //获取ReqeustOFF
            }
            catch (Exception ex)
            {
                Common.Log.GetIns().WriteErrorLog(ex, Common.Log.LogType.Fatal);
            }
        }
        /// <summary>
        /// Raised once the PLC's A_Call request has gone OFF. ReceiveCompleteOFF then takes the PC
        /// side down; in the B_Call chain below, the event that follows this call is
        /// ReceiveOFFComplete.
        /// </summary>
        void PLCRequestHandshakeA_Call_RequestOFFComplete(object ActionEventArgs, object requestHandle)
        {
            try
            {
                arrLog = new ArrayList();
                arrLog.Add(string.Format("获取PLC ACall Requst OFF Complete,开始写入PC ACall OFF"));
                Common.Log.GetIns().WriteReadmeLog(arrLog, Common.Log.LogType.CustomMachine, "ACALL");
                this.PLCRequestHandshakeA_Call.ReceiveCompleteOFF();
            }
            catch (Exception ex)
            {
                Common.Log.GetIns().WriteErrorLog(ex, Common.Log.LogType.Fatal);
            }
        }
        /// <summary>
        /// Last link of the A_Call chain: it only logs, and nothing further is called.
        /// </summary>
        void PLCRequestHandshakeA_Call_ReceiveOFFComplete(object ActionEventArgs, object requestHandle)
        {
            try
            {
                arrLog = new ArrayList();
                arrLog.Add(string.Format("PC ACall信号开始写入 False 成功"));
                Common.Log.GetIns().WriteReadmeLog(arrLog, Common.Log.LogType.CustomMachine, "ACALL");
            }
            catch (Exception ex)
            {
                Common.Log.GetIns().WriteErrorLog(ex, Common.Log.LogType.Fatal);
            }
        }
        /// <summary>
        /// Creates the B_Call handshake on the PLC group named B_Call. The ZJ variant is used when
        /// CommType is ZJPLCAndPC and the standard PLCRepuestHandshake otherwise. It then
        /// subscribes the four handlers that form the chain DeviceActionComplete,
        /// ReceiveONComplete, RequestOFFComplete, ReceiveOFFComplete. These subscriptions are what
        /// connect the B_Call handlers below to the handshake object.
        /// </summary>
        void InitLoadHandshakeB_Call()
        {
            try
            {
                if (MachineOpcServer.CommType == (int)DevicePartType.ZJPLCAndPC)
                {
                    // The group is matched by exact name, and FirstOrDefault takes the first match
                    // if several groups share it.
                    this.PLCRequestHandshakeB_Call = new Opc.Ua.Reference.Client.Handshake.ZJPLCRepuestHandshake(MachineOpcuaSession, MachineOpcServer.Groups.Where(n => n.Name == "B_Call").FirstOrDefault());
                }
                else 
                {
                    this.PLCRequestHandshakeB_Call = new Opc.Ua.Reference.Client.Handshake.PLCRepuestHandshake(MachineOpcuaSession, MachineOpcServer.Groups.Where(n => n.Name == "B_Call").FirstOrDefault());
                }

                // Each event is wired to the handler for its own stage, and each handler calls the
                // method whose completion raises the next event.
                this.PLCRequestHandshakeB_Call.DeviceActionComplete += new Opc.Ua.Reference.Client.Event.ReceiveEvent.DeviceActionEventArgs(PLCRequestHandshakeB_Call_DeviceActionComplete);
                this.PLCRequestHandshakeB_Call.ReceiveONComplete += new Opc.Ua.Reference.Client.Event.ReceiveEvent.DeviceActionEventArgs(PLCRequestHandshakeB_Call_ReceiveONComplete);
                this.PLCRequestHandshakeB_Call.RequestOFFComplete += new Opc.Ua.Reference.Client.Event.ReceiveEvent.DeviceActionEventArgs(PLCRequestHandshakeB_Call_RequestOFFComplete);
                this.PLCRequestHandshakeB_Call.ReceiveOFFComplete += new Opc.Ua.Reference.Client.Event.ReceiveEvent.DeviceActionEventArgs(PLCRequestHandshakeB_Call_ReceiveOFFComplete);
            }
            catch (Exception ex)
            {
                Common.Log.GetIns().WriteErrorLog(ex, Common.Log.LogType.Fatal);
            }
        }

        /// <summary>
        /// First stage of the B_Call chain, raised when the PLC's B_Call request comes ON. The
        /// handler logs, then calls ReceiveCompleteON to acknowledge, and that call completes in
        /// PLCRequestHandshakeB_Call_ReceiveONComplete.
        /// </summary>
        void PLCRequestHandshakeB_Call_DeviceActionComplete(object ActionEventArgs, object requestHandle)
        {
            try
            {
                arrLog = new ArrayList();
                arrLog.Add(string.Format("PLC B_Call点位同时ON"));
                Common.Log.GetIns().WriteReadmeLog(arrLog, Common.Log.LogType.CustomMachine, "B_Call");
                arrLog = new ArrayList();
                arrLog.Add(string.Format("开始写入PC B_Call TRUE"));
                Common.Log.GetIns().WriteReadmeLog(arrLog, Common.Log.LogType.CustomMachine, "B_Call");
                this.PLCRequestHandshakeB_Call.ReceiveCompleteON();
            }
            catch (Exception ex)
            {
                Common.Log.GetIns().WriteErrorLog(ex, Common.Log.LogType.Fatal);
            }
        }
        /// <summary>
        /// Runs the material B discharge between the PC acknowledgment going ON and the wait for
        /// the PLC request to go OFF, so Call_B returns before the handshake moves on. An exception
        /// in Call_B skips GetRequestOFF and leaves the chain at this stage.
        /// </summary>
        void PLCRequestHandshakeB_Call_ReceiveONComplete(object ActionEventArgs, object requestHandle)
        {
            try
            {
                arrLog = new ArrayList();
                arrLog.Add(string.Format("PC B_Call信号开始写入 True 成功"));
                Common.Log.GetIns().WriteReadmeLog(arrLog, Common.Log.LogType.CustomMachine, "B_Call");
                this.Call_B();//原料B下料的操作
                this.PLCRequestHandshakeB_Call.GetRequestOFF();   //获取ReqeustOFF
            }
            catch (Exception ex)
            {
                Common.Log.GetIns().WriteErrorLog(ex, Common.Log.LogType.Fatal);
            }
        }

        /// <summary>
        /// Answers the PLC dropping its B_Call request by taking the PC acknowledgment OFF;
        /// completion arrives in PLCRequestHandshakeB_Call_ReceiveOFFComplete.
        /// </summary>
        void PLCRequestHandshakeB_Call_RequestOFFComplete(object ActionEventArgs, object requestHandle)
        {
            try
            {
                arrLog = new ArrayList();
                arrLog.Add(string.Format("获取PLC B_Call Requst OFF Complete,开始写入PC B_Call OFF"));
                Common.Log.GetIns().WriteReadmeLog(arrLog, Common.Log.LogType.CustomMachine, "B_Call");
                this.PLCRequestHandshakeB_Call.ReceiveCompleteOFF();
            }
            catch (Exception ex)
            {
                Common.Log.GetIns().WriteErrorLog(ex, Common.Log.LogType.Fatal);
            }
        }

        /// <summary>
        /// Last link of the B_Call chain; it only logs.
        /// </summary>
        void PLCRequestHandshakeB_Call_ReceiveOFFComplete(object ActionEventArgs, object requestHandle)
        {
            try
            {
                arrLog = new ArrayList();
                arrLog.Add(string.Format("PC B_Call信号开始写入 False 成功"));
                Common.Log.GetIns().WriteReadmeLog(arrLog, Common.Log.LogType.CustomMachine, "B_Call");
            }
            catch (Exception ex)
            {
                Common.Log.GetIns().WriteErrorLog(ex, Common.Log.LogType.Fatal);
            }
        }
        #endregion
        #region 单料远端排料完成 PC写给PLC 1 表示完成
        /// <summary>
        /// PC-started handshake for line B telling the PLC that the remote discharge has finished.
        /// DeviceAction(0) starts it, and the PLC's acknowledgment is handled in
        /// PCRequestHandshakeB_DischargeComplete_DeviceActionComplete.
        /// </summary>
        void B_DischargeComplete()
        {
            try
            {
                arrLog = new ArrayList();
                arrLog.Add(string.Format("开始执行远端排料完成交握"));
                Common.Log.GetIns().WriteReadmeLog(arrLog, Common.Log.LogType.CustomMachine, "BCALL");
                this.PCRequestHandshakeB_DischargeComplete.DeviceAction(0);
            }
            catch (Exception ex)
            {
                Common.Log.GetIns().WriteErrorLog(ex, Common.Log.LogType.Fatal);
            }
        }

        /// <summary>
        /// Once the PLC acknowledges, follow-up runs through RemoteSectionDischargeComplete, which
        /// is shared with the A variant. The work done afterwards is therefore the same whichever
        /// line finished.
        /// </summary>
        void PCRequestHandshakeB_DischargeComplete_DeviceActionComplete(object ActionEventArgs, object requestHandle)
        {
            try
            {
                arrLog = new ArrayList();
                arrLog.Add(string.Format("远端排料完成交握完成"));
                Common.Log.GetIns().WriteReadmeLog(arrLog, Common.Log.LogType.CustomMachine, "BCALL");

                RemoteSectionDischargeComplete();
            }
            catch (Exception ex)
            {
                Common.Log.GetIns().WriteErrorLog(ex, Common.Log.LogType.Fatal);
            }
        }
        /// <summary>
        /// Same handshake as B_DischargeComplete, but on the A handshake object and logged under
        /// ACALL.
        /// </summary>
        void A_DischargeComplete()
        {
            try
            {
                arrLog = new ArrayList();
                arrLog.Add(string.Format("开始执行远端排料完成交握"));
                Common.Log.GetIns().WriteReadmeLog(arrLog, Common.Log.LogType.CustomMachine, "ACALL");
                this.PCRequestHandshakeA_DischargeComplete.DeviceAction(0);
            }
            catch (Exception ex)
            {
                Common.Log.GetIns().WriteErrorLog(ex, Common.Log.LogType.Fatal);
            }
        }

        void PCRequestHandshakeA_DischargeComplete_DeviceActionComplete(object ActionEventArgs, object requestHandle)
        {
            try
            {
                arrLog = new ArrayList();
                arrLog.Add(string.Format("远端排料完成交握完成"));
                Common.Log.GetIns().WriteReadmeLog(arrLog, Common.Log.LogType.CustomMachine, "ACALL");

                // Converges on the same routine as the B completion.
                RemoteSectionDischargeComplete();
            }
            catch (Exception ex)
            {
                Common.Log.GetIns().WriteErrorLog(ex, Common.Log.LogType.Fatal);
            }
        }

        /// <summary>
        /// 远端排料完成
        /// </summary>
        void RemoteSectionDischargeComplete()
        {
            try
            {
                // Takes the first work order whose state is InProduction. When no order is in
                // production, WorkOrder is null and is passed on as it stands.
                WorkOrderModel WorkOrder = listWorkOrders.Where(wps => wps.WorkOrderProductionEnum == WorkOrderProductionEnum.InProduction).FirstOrDefault();
                //所有计量设备全部计量完成
                HostScaleALLSectionDischargeComplete(WorkOrder);
            }
            catch (Exception ex)
            {
                Common.Log.GetIns().WriteErrorLog(ex, Common.Log.LogType.Fatal);
            }
        }
        #endregion


        #region 计量停止交握
        /// <summary>
        /// Starts the stop handshake, called from the stop path of
        /// OpcGroupReset_AsyncWriteComplete. Its completion handler clears the Loading flag that
        /// Restart raised.
        /// </summary>
        void SystemStop()
        {
            try
            {
                arrLog = new ArrayList();
                arrLog.Add(string.Format("执行计量停止交握"));
                Common.Log.GetIns().WriteReadmeLog(arrLog, Common.Log.LogType.CustomMachine, "Station");

                this.PCRequestHandshakeStop.DeviceAction(0);
            }
            catch (Exception ex)
            {
                Common.Log.GetIns().WriteErrorLog(ex, Common.Log.LogType.Fatal);
            }
        }
        /// <summary>
        /// 计量停止交握完成
        /// </summary>
        void PCRequestHandshakeStop_DeviceActionComplete(object ActionEventArgs, object requestHandle)
        {
            try
            {

                arrLog = new ArrayList();
                arrLog.Add(string.Format("计量停止交握完成"));
                Common.Log.GetIns().WriteReadmeLog(arrLog, Common.Log.LogType.CustomMachine, "Station");
                // Ends the Loading period begun by Restart(true).
                this.SystemState.Loading = false;
            }
            catch (Exception ex)
            {
                Common.Log.GetIns().WriteErrorLog(ex, Common.Log.LogType.Fatal);
            }
        }
        #endregion

        #region RESET---任控复位交握信号
        /// <summary>
        /// 执行计量任控的reset复位
        /// </summary>
        /// <param name="Stop">是否请求分料机停机</param>
        public virtual void Restart(bool Stop = false)
        {
            try
            {
                // Loading is raised first and is cleared only by a later completion handler. On
                // the stop path that is PCRequestHandshakeStop_DeviceActionComplete, and on the
                // reset path PCRequestHandshakeRestart_DeviceActionComplete.
                this.SystemState.Loading = true;

                // Local state is discarded before the PLC is told: all work orders are cleared,
                // and the current order and every non-null host scale are disposed.
                listWorkOrders.Clear();
                this.CurrentWorkOrder.Dispose();

                if (this.HostScales != null)
                {
                    for (int i = 0; i < HostScales.Count(); i++)
                    {
                        if (this.HostScales[i] != null)
                        {
                            this.HostScales[i].Dispose();
                        }
                    }
                }
                // Every item in the reset group is set to false, and the whole group is written.
                List<Item> items = OpcGroupReset.Items.ToList();
                items.ForEach(v => v.Value = false);

                // The stop choice travels as the write's requestHandle, 1 when Stop is true and 0
                // otherwise. OpcGroupReset_AsyncWriteComplete reads it back to choose between the
                // stop and reset handshakes.
                OpcGroupReset.AsyncWrite(OpcGroupReset.Items.ToArray(), Stop ? 1 : 0);
            }
            catch (Exception ex)
            {
                Common.Log.GetIns().WriteErrorLog(ex, Common.Log.LogType.Fatal);
            }
        }
        void OpcGroupReset_AsyncWriteComplete(Opc.Ua.Reference.Client.Device.Item[] ItemValues, object requestHandle)
        {
            try
            {
                // The cast expects the boxed int passed by Restart. A value of 1 takes the stop
                // path, and any other integer takes the reset path. For example, Restart(true)
                // sends 1 and leads to SystemStop, while Restart() sends 0 and leads to the
                // restart handshake.
                int StopFlag = (int)requestHandle;
                if (StopFlag == 1)
                {
                    arrLog = new ArrayList();
                    arrLog.Add(string.Format("执行计量停止交握"));
                    Common.Log.GetIns().WriteReadmeLog(arrLog, Common.Log.LogType.CustomMachine, "Station");
                    SystemStop();
                }
                else 
                {
                    arrLog = new ArrayList();
                    arrLog.Add(string.Format("执行计量复位交握"));
                    Common.Log.GetIns().WriteReadmeLog(arrLog, Common.Log.LogType.CustomMachine, "Station");

                    // The work order state update is issued before the restart handshake starts,
                    // so it happens even if that handshake never completes.
                    OnUpdateWorkOrderState("", 1);
                    this.PCRequestHandshakeRestart.DeviceAction(0);
                }


            }
            catch (Exception ex)
            {
                Common.Log.GetIns().WriteErrorLog(ex, Common.Log.LogType.Fatal);
            }
        }
        void PCRequestHandshakeRestart_DeviceActionComplete(object ActionEventArgs, object requestHandle)
        {
            try
            {
                // Closes the reset path begun by Restart(false), clearing Loading whatever the
                // outcome of the PLC side.
                this.SystemState.Loading = false;
                arrLog = new ArrayList();
                arrLog.Add(string.Format("复位交握完成"));
                Common.Log.GetIns().WriteReadmeLog(arrLog, Common.Log.LogType.CustomMachine, "Station");
            }
            catch (Exception ex)
            {
                Common.Log.GetIns().WriteErrorLog(ex, Common.Log.LogType.Fatal);
            }
        }
        #endregion

        #region 设备指示灯
        /// <summary>
        /// Never returns, so the caller's thread is occupied for good. Each pass builds a change
        /// list for the indicator-light group, writes it if it is non-empty, checks the database
        /// connection, then sleeps 1500 ms. The inner catch logs a failed pass and lets the loop
        /// continue. The outer catch is reached only if something outside the inner try throws,
        /// which ends the loop.
        /// </summary>
        void WriteLight()
        {
            try
            {
                while (true)
                {
                    try
                    {
                        List<Item> items = new List<Item>();
                        // With no work orders, every lit light is switched off. With orders, two
                        // or more configured lines use the double rules and exactly one line uses
                        // the single rules. A null or empty Lines with orders present produces no
                        // items.
                        if (listWorkOrders.Count > 0)
                        {
                            if (MachineAttribute.Lines != null && MachineAttribute.Lines.Count() > 1)
                            {
                                items.AddRange(DoubleLight());
                            }
                            else if (MachineAttribute.Lines != null && MachineAttribute.Lines.Count() == 1)
                            {
                                items.AddRange(SingleLight());
                            }
                        }
                        else
                        {
                            items.AddRange(ClearLight());
                        }
                        // An empty change list skips the write, so a pass with no differences
                        // sends nothing to the PLC.
                        if (items.Count > 0)
                        {
                            OpcGroupLight.AsyncWrite(items.ToArray(), 0);
                        }
                        ///设备指示灯间隔自检测数据库是否连通
                        TestDBConn();
                    }
                    catch (Exception ex)
                    {
                        Common.Log.GetIns().WriteErrorLog(ex, Common.Log.LogType.Fatal);
                    }
                    Thread.Sleep(1500);
                }
            }
            catch (Exception ex)
            {
                Common.Log.GetIns().WriteErrorLog(ex, Common.Log.LogType.Fatal);
            }
            finally
            { }
        }
        /// <summary>
        /// 双料指示灯
        /// </summary>
        /// <returns></returns>
        private List<Item> DoubleLight()
        {
            // Checks each item in OpcGroupLight by its ClientHandle and adds an item only when
            // SystemState differs from the desired state. Lines[0] drives the A lights and
            // Lines[1] the B lights. Because an item is added only on a mismatch, writing the
            // negated current flag equals writing the desired value. For example, AMeteringlLight
            // false with MeteringJudge() true adds Value true, and both true adds nothing.
            List<Item> items = new List<Item>();
            try
            {
                foreach (var item in OpcGroupLight.Items)
                {
                    switch (item.ClientHandle)
                    {
                        case 3:    //原料A计量指示灯
                            // A metering light follows MeteringJudge only while its line has an
                            // InProduction work order; without one, the light is just turned off
                            // if it is lit. MeteringJudge takes no line, so lights A and B compare
                            // against the same result.
                            WorkOrderModel AMetering = listWorkOrders.Where(wps => wps.LineNo == MachineAttribute.Lines[0] && wps.WorkOrderProductionEnum== WorkOrderProductionEnum.InProduction).FirstOrDefault() ;
                            if (AMetering != null)
                            {
                                if (this.SystemState.AMeteringlLight != MeteringJudge())
                                {
                                    items.Add(new Item { ClientHandle = item.ClientHandle, NodeId = item.NodeId, Value = !this.SystemState.AMeteringlLight });
                                }
                            }
                            else
                            {
                                if (this.SystemState.AMeteringlLight)
                                {
                                    items.Add(new Item { ClientHandle = item.ClientHandle, NodeId = item.NodeId, Value = false });
                                }
                            }
                            break;
                        case 4:    //原料B计量指示灯
                            WorkOrderModel BMetering = listWorkOrders.Where(wps => wps.LineNo == MachineAttribute.Lines[1] && wps.WorkOrderProductionEnum == WorkOrderProductionEnum.InProduction).FirstOrDefault();
                            if (BMetering != null)
                            {
                                if (this.SystemState.BMeteringlLight != MeteringJudge())
                                {
                                    items.Add(new Item { ClientHandle = item.ClientHandle, NodeId = item.NodeId, Value = !this.SystemState.BMeteringlLight });
                                }
                            }
                            else
                            {
                                if (this.SystemState.BMeteringlLight)
                                {
                                    items.Add(new Item { ClientHandle = item.ClientHandle, NodeId = item.NodeId, Value = false });
                                }
                            }
                            break;
                        case 5: //原料A计量操作完成
                            // Ready lights (handles 5 and 6) and discharge lights (7 and 8) depend
                            // only on their judge method for the line, with no work order check
                            // here.
                            if (this.SystemState.AReadyLight != ButtonDischargeJudge(MachineAttribute.Lines[0]))
                            {
                                items.Add(new Item { ClientHandle = item.ClientHandle, NodeId = item.NodeId, Value = !this.SystemState.AReadyLight });
                            }
                            break;
                        case 6: //原料B计量操作完成
                            if (this.SystemState.BReadyLight != ButtonDischargeJudge(MachineAttribute.Lines[1]))
                            {
                                items.Add(new Item { ClientHandle = item.ClientHandle, NodeId = item.NodeId, Value = !this.SystemState.BReadyLight });
                            }
                            break;
                        case 7://原料A下料指示灯
                            if (this.SystemState.ADischargeLight != DischargingJudge(MachineAttribute.Lines[0]))
                            {
                                items.Add(new Item { ClientHandle = item.ClientHandle, NodeId = item.NodeId, Value = !this.SystemState.ADischargeLight });
                            }
                            break;
                        case 8://原料B下料指示灯
                            if (this.SystemState.BDischargeLight != DischargingJudge(MachineAttribute.Lines[1]))
                            {
                                items.Add(new Item { ClientHandle = item.ClientHandle, NodeId = item.NodeId, Value = !this.SystemState.BDischargeLight });
                            }
                            break;
                        case 1: //原料A呼叫
                            // Only the first work order on the line, in any state, is examined.
                            // The call light is on only if that order has Call set, and later
                            // orders on the same line are not considered.
                            WorkOrderModel Acall = listWorkOrders.Where(wps => wps.LineNo == MachineAttribute.Lines[0]).FirstOrDefault();
                            if (Acall != null && Acall.Call)
                            {
                                if (this.SystemState.ACallLight != true)
                                {
                                    items.Add(new Item { ClientHandle = item.ClientHandle, NodeId = item.NodeId, Value = !this.SystemState.ACallLight });
                                }
                            }
                            else
                            {
                                if (this.SystemState.ACallLight)
                                {
                                    items.Add(new Item { ClientHandle = item.ClientHandle, NodeId = item.NodeId, Value = false });
                                }
                            }
                            break;
                        case 2: //原料B呼叫
                            WorkOrderModel Bcall = listWorkOrders.Where(wps => wps.LineNo == MachineAttribute.Lines[1]).FirstOrDefault();
                            if (Bcall != null && Bcall.Call)
                            {
                                if (this.SystemState.BCallLight != true)
                                {
                                    items.Add(new Item { ClientHandle = item.ClientHandle, NodeId = item.NodeId, Value = !this.SystemState.BCallLight });
                                }
                            }
                            else
                            {
                                if (this.SystemState.BCallLight)
                                {
                                    items.Add(new Item { ClientHandle = item.ClientHandle, NodeId = item.NodeId, Value = false });
                                }
                            }
                            break;
                        // Handles outside 1 to 8 are ignored and never written by this method.
                        default:
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                // If an exception stops the loop part way, the items gathered so far are still
                // returned and written by WriteLight.
                Common.Log.GetIns().WriteErrorLog(ex, Common.Log.LogType.Fatal);
            }
            return items;
        }
        /// <summary>
        /// 单料指示灯
        /// </summary>
        /// <returns></returns>
        private List<Item> SingleLight()
        {
            // Single-line rules: the A metering, ready and discharge lights follow their judge
            // methods for Lines[0]. Unlike DoubleLight, the metering light is not gated on an
            // in-production order. Both call lights and every B light are only switched off when
            // lit, so they stay dark on a one-line machine.
            List<Item> items = new List<Item>();
            try
            {
                foreach (var item in OpcGroupLight.Items)
                {
                    switch (item.ClientHandle)
                    {
                        case 3:    //原料A计量指示灯
                            if (this.SystemState.AMeteringlLight != MeteringJudge())
                            {
                                items.Add(new Item { ClientHandle = item.ClientHandle, NodeId = item.NodeId, Value = !this.SystemState.AMeteringlLight });
                            }
                            break;
                        case 5: //原料A计量操作完成
                            if (this.SystemState.AReadyLight != ButtonDischargeJudge(MachineAttribute.Lines[0]))
                            {
                                items.Add(new Item { ClientHandle = item.ClientHandle, NodeId = item.NodeId, Value = !this.SystemState.AReadyLight });
                            }
                            break;
                        case 7://原料A下料指示灯
                            if (this.SystemState.ADischargeLight != DischargingJudge(MachineAttribute.Lines[0]))
                            {
                                items.Add(new Item { ClientHandle = item.ClientHandle, NodeId = item.NodeId, Value = !this.SystemState.ADischargeLight });
                            }
                            break;
                        //非相关线体全部重置
                        case 1: //原料A呼叫
                            // The A call light is handled like the B lights here: it is only ever
                            // turned off, never on.
                            if (this.SystemState.ACallLight)
                            {
                                items.Add(new Item { ClientHandle = item.ClientHandle, NodeId = item.NodeId, Value = false });
                            }
                            break;
                        case 2: //原料B呼叫
                            if (this.SystemState.BCallLight)
                            {
                                items.Add(new Item { ClientHandle = item.ClientHandle, NodeId = item.NodeId, Value = false });
                            }
                            break;
                        case 4:    //原料B计量指示灯
                            if (this.SystemState.BMeteringlLight)
                            {
                                items.Add(new Item { ClientHandle = item.ClientHandle, NodeId = item.NodeId, Value = false });
                            }
                            break;
                        case 6: //原料B计量操作完成
                            if (this.SystemState.BReadyLight)
                            {
                                items.Add(new Item { ClientHandle = item.ClientHandle, NodeId = item.NodeId, Value = false });
                            }
                            break;
                        case 8://原料B下料指示灯
                            if (this.SystemState.BDischargeLight)
                            {
                                items.Add(new Item { ClientHandle = item.ClientHandle, NodeId = item.NodeId, Value = false });
                            }
                            break;
                        default:
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                Common.Log.GetIns().WriteErrorLog(ex, Common.Log.LogType.Fatal);
            }
            return items;
        }
        /// <summary>
        /// 清除所有指示灯信号
        /// </summary>
        /// <returns></returns>
        private List<Item> ClearLight()
        {
            // Used when there are no work orders. It adds an OFF item for each of handles 1 to 8
            // whose SystemState flag is still true, so lights that are already off are not
            // rewritten.
            List<Item> items = new List<Item>();
            try
            {
                foreach (Item item in OpcGroupLight.Items)
                {
                    switch (item.ClientHandle)
                    {
                        case 1: //原料A呼叫
                            if (this.SystemState.ACallLight)
                            {
                                items.Add(new Item { ClientHandle = item.ClientHandle, NodeId= item.NodeId, Value = false });
                            }
                            break;
                        case 2: //原料B呼叫
                            if (this.SystemState.BCallLight)
                            {
                                items.Add(new Item { ClientHandle = item.ClientHandle, NodeId = item.NodeId, Value = false });
                            }
                            break;
                        case 3:    //原料A计量指示灯
                            if (this.SystemState.AMeteringlLight)
                            {
                                items.Add(new Item { ClientHandle = item.ClientHandle, NodeId = item.NodeId, Value = false });
                            }
                            break;
                        case 4:    //原料B计量指示灯
                            if (this.SystemState.BMeteringlLight)
                            {
                                items.Add(new Item { ClientHandle = item.ClientHandle, NodeId = item.NodeId, Value = false });
                            }
                            break;
                        case 5: //原料A计量操作完成
                            if (this.SystemState.AReadyLight)
                            {
                                items.Add(new Item { ClientHandle = item.ClientHandle, NodeId = item.NodeId, Value = false });
                            }
                            break;
                        case 6: //原料B计量操作完成
                            if (this.SystemState.BReadyLight)
                            {
                                items.Add(new Item { ClientHandle = item.ClientHandle, NodeId = item.NodeId, Value = false });
                            }
                            break;
                        case 7://原料A下料指示灯
                            if (this.SystemState.ADischargeLight)
                            {
                                items.Add(new Item { ClientHandle = item.ClientHandle, NodeId = item.NodeId, Value = false });
                            }
                            break;
                        case 8://原料B下料指示灯
                            if (this.SystemState.BDischargeLight)
                            {
                                items.Add(new Item { ClientHandle = item.ClientHandle, NodeId = item.NodeId, Value = false });
                            }
                            break;
                        default:
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                Common.Log.GetIns().WriteErrorLog(ex, Common.Log.LogType.Fatal);
            }
            return items;
        }

        void OpcGroupLight_AsyncWriteComplete(Opc.Ua.Reference.Client.Device.Item[] ItemValues, object requestHandle)
        {

        }
        #endregion
        #region Machine Status
        /// <summary>
        /// Writes the auto/manual pair from SystemState.Auto: handle 1 gets !Auto and handle 2 gets
        /// Auto, so exactly one of them is true. Items with any other handle keep their current
        /// Value but are written along with the pair.
        /// </summary>
        public void AM()
        {
            try
            {
                bool isAuto = this.SystemState.Auto;
                foreach (var item in this.OpcGroupAM.Items)
                {
                    if (item.ClientHandle == 1)
                    {
                        item.Value = !isAuto;
                    }
                    else if (item.ClientHandle == 2)
                    {
                        item.Value = (isAuto);
                    }
                }
                OpcGroupAM.AsyncWrite(OpcGroupAM.Items.ToArray(), 0);
            }
            catch (Exception ex)
            {
                Common.Log.GetIns().WriteErrorLog(ex, Common.Log.LogType.Fatal);
            }
        }

        void OpcGroupAM_AsyncWriteComplete(Opc.Ua.Reference.Client.Device.Item[] ItemValues, object requestHandle)
        {
            try
            {

            }
            catch (Exception ex)
            {
                Common.Log.GetIns().WriteErrorLog(ex, Common.Log.LogType.Fatal);
            }
        }
        #endregion

        #region Ready
        /// <summary>
        /// Sets every item in the Ready group to the same value and writes the group. The
        /// completion handler clears SystemState.Loading whatever value was written.
        /// </summary>
        void Ready(bool Value)
        {
            try
            {
                List<Item> items = OpcGroupReady.Items.ToList();
                items.ForEach(v => v.Value = Value);
                OpcGroupReady.AsyncWrite(OpcGroupReady.Items.ToArray(), 0);
            }
            catch (Exception ex)
            {
                Common.Log.GetIns().WriteErrorLog(ex, Common.Log.LogType.Fatal);
            }
        }

        void OpcGroupReady_AsyncWriteComplete(Opc.Ua.Reference.Client.Device.Item[] ItemValues, object requestHandle)
        {
            try
            {
                this.SystemState.Loading = false;
            }
            catch (Exception ex)
            {
                Common.Log.GetIns().WriteErrorLog(ex, Common.Log.LogType.Fatal);
            }
        }
        #endregion

        #region Pause

        /// <summary>
        /// Same pattern as Ready, applied to the Pause group, but its completion handler does
        /// nothing further.
        /// </summary>
        public void Pause(bool Value)
        {
            try
            {
                List<Item> items = OpcGroupPause.Items.ToList();
                items.ForEach(v => v.Value = Value);
                OpcGroupPause.AsyncWrite(OpcGroupPause.Items.ToArray(), 0);
            }
            catch (Exception ex)
            {
                Common.Log.GetIns().WriteErrorLog(ex, Common.Log.LogType.Fatal);
            }
        }

        void OpcGroupPause_AsyncWriteComplete(Opc.Ua.Reference.Client.Device.Item[] ItemValues, object requestHandle)
        {
            try
            {

            }
            catch (Exception ex)
            {
                Common.Log.GetIns().WriteErrorLog(ex, Common.Log.LogType.Fatal);
            }
        }
        #endregion
        #region  Handshake快速订阅
        /// <summary>
        /// Creates the fast subscription for handshake points from the group named RealTime with
        /// Num 1, delivering changes to DataChangeHandshakeSubscription. The ZJ subscription class
        /// is used when CommType is ZJPLCAndPC and OpcuaSubscription otherwise. If the server, the
        /// group or its Items is missing, no subscription is created and
        /// OpcuaHandshakeScalesSubscription is left unchanged.
        /// </summary>
        void InitHandshakeSubscription()
        {
            try
            {
                if (this.MachineOpcServer != null)
                {
                    var OpcGroupRealTime = this.MachineOpcServer.Groups.Where(n => n.Name == "RealTime" && n.Num == 1).FirstOrDefault();
                    if (OpcGroupRealTime != null && OpcGroupRealTime.Items != null)
                    {
                        if (this.MachineOpcServer.CommType == (int)DevicePartType.ZJPLCAndPC)
                        {
                            this.OpcuaHandshakeScalesSubscription = new Opc.Ua.Reference.Client.ZJSubscription(MachineOpcuaSession, OpcGroupRealTime.Items, "MachineHandshake", DataChangeHandshakeSubscription);
                        }
                        else
                        {
                            this.OpcuaHandshakeScalesSubscription = new Opc.Ua.Reference.Client.OpcuaSubscription(MachineOpcuaSession, OpcGroupRealTime.Items, "MachineHandshake", DataChangeHandshakeSubscription);
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                Common.Log.GetIns().WriteErrorLog(ex, Common.Log.LogType.Fatal);
            }
        }
        #endregion

    }
}
