/*
 * Wraps the mixer's PLC link. A PlcConnection subscribed to the Live and Alarm groups mirrors live
 * points into MixerProperty and MixerValveState by point name and passes alarm points straight to
 * OnAlarm, while rising edges on the Signal group become the batch-done, host-call and rubber-call
 * events. Commands go out through the Command group: MixerStart fills CurrentWorkOrder and starts
 * the mixer, and RefreshCurrentBatchProcess and NextFlagWrite report progress from that state.
 * Dispose only resets the work order; the connection stays open.
 */
using ControllerLib.Business.Model;
using Opc.Ua.Reference.Client;
using Opc.Ua.Reference.Client.Device;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace ControllerLib.Business.Scales
{
    /// <summary>
    /// 密炼机：下显信号（OnReceiveData），叫主机料（OnHostCALL），叫胶料（OnRubberCALL），报警（OnAlarm）
    /// </summary>
    public class MixerEx : IDisposable
    {
        public delegate void MixerEventArgs(MixerAttribute MixerProperty);
        public delegate void AlarmEventArgs(Item AlarmItem);
        public event MixerEventArgs OnReceiveData;
        public event MixerEventArgs OnHostCALL;
        public event MixerEventArgs OnRubberCALL;
        public event AlarmEventArgs OnAlarm;

        /// <summary>
        /// 排胶门控制方式
        /// </summary>
        public class MixerValve
        {
            /// <summary>
            /// true 为远程（PC）控制
            /// </summary>
            public bool MixerControlMode { get; set; }
        }

        /// <summary>
        /// Updated from PLC callbacks; event handlers receive this same instance, not a copy.
        /// </summary>
        public MixerAttribute MixerProperty { get; } = new MixerAttribute();
        public MixerValve MixerValveState { get; } = new MixerValve();
        /// <summary>
        /// 密炼机正在生产的工单
        /// </summary>
        public WorkOrderModel CurrentWorkOrder { get; } = new WorkOrderModel();

        /// <summary>
        /// MixerStart reads its "connstring" and "DBIP" entries; a missing key throws there.
        /// </summary>
        private readonly Dictionary<string, string> systemConfig;
        private readonly PlcConnection plc;

        public MixerEx(Dictionary<string, string> systemConfig, IOpcuaConfig config, Server server, Dictionary<string, Hashtable> LanguageDic)
        {
            this.systemConfig = systemConfig;
            // The connection starts here, but write groups exist only after the first completed
            // connect, so commands sent before then are logged as errors and dropped.
            plc = new PlcConnection(config, server, new[] { "Live", "Alarm" }, Plc_OnValue, Plc_OnSignal);
        }

        private void Plc_OnValue(string groupName, Item item)
        {
            // Alarm points are not copied into any property; subscribers get the raw Item.
            if (groupName == "Alarm")
            {
                OnAlarm?.Invoke(item);
                return;
            }
            // Each live point is offered to both objects; a point name that matches no writable
            // property on one of them is ignored there.
            PlcConnection.SetProperty(MixerProperty, item);
            PlcConnection.SetProperty(MixerValveState, item);
        }

        private void Plc_OnSignal(string signal)
        {
            switch (signal)
            {
                case "BatchDone": OnReceiveData?.Invoke(MixerProperty); break;
                case "HostCall": OnHostCALL?.Invoke(MixerProperty); break;
                case "RubberCall": OnRubberCALL?.Invoke(MixerProperty); break;
            }
        }

        /// <summary>
        /// 开始密炼：工单（计划批次取自工单计划）和批次写入密炼机
        /// </summary>
        public void MixerStart(string WorkOrderNo, int CurrentBatch)
        {
            // Finds the row whose WorkOrderNo matches among those returned by GetWorkOrderList(3);
            // this query runs before anything is written to the mixer.
            DataRow order = new ControllerDAL.WorkOrder(string.Format(systemConfig["connstring"], systemConfig["DBIP"], 15))
                .GetWorkOrderList(3).AsEnumerable().FirstOrDefault(r => r["WorkOrderNo"].ToString() == WorkOrderNo);
            CurrentWorkOrder.WorkOrderNo = WorkOrderNo;
            CurrentWorkOrder.CurrentBatch = CurrentBatch;
            // E.g. a matching row with TargetBatchNum 12 gives Batch 12; with no matching row,
            // Batch falls back to CurrentBatch.
            CurrentWorkOrder.Batch = order == null ? CurrentBatch : System.Convert.ToInt32(order["TargetBatchNum"]);
            // Order number, batch and the start flag go out together in one asynchronous write.
            plc.Write("Command", "WorkOrderNo", WorkOrderNo, "CurrentBatch", CurrentBatch, "Start", true);
        }

        /// <summary>
        /// 下一批次写入密炼机
        /// </summary>
        public void RefreshCurrentBatchProcess()
        {
            // Sends whatever CurrentWorkOrder.CurrentBatch already holds, so it has to be updated
            // before this call.
            plc.Write("Command", "CurrentBatch", CurrentWorkOrder.CurrentBatch);
        }

        /// <summary>
        /// 1 还有下一批次，3 工单完成
        /// </summary>
        public void NextFlagWrite(short flag)
        {
            // The short flag is widened to int before writing.
            plc.Write("Command", "NextFlag", (int)flag);
        }

        /// <summary>
        /// 清除密炼机工单
        /// </summary>
        public void Dispose()
        {
            // The PLC connection and its subscriptions stay active, so signals keep arriving after
            // this call.
            CurrentWorkOrder.Dispose();
        }

        /// <summary>
        /// 密炼机复位
        /// </summary>
        public void Restart()
        {
            plc.Write("Command", "Restart", true);
        }

        /// <summary>
        /// 密炼机没有自己的界面文字，报警文字由报警列表切换
        /// </summary>
        public void ChangeLanguage()
        {
        }
    }
}
