/*
 * Controls one feed-port scale through its own PlcConnection reading the Live and Conduit groups.
 * Live points are mirrored onto ScaleProperty and Conduit points into ConduitStateValues, while
 * rising Signal points become events, with DischargeDone withheld for middle-bucket scales. The
 * owner answers those events through the command methods: FormulaWrite sends MeasuringSection, and
 * the other methods set Command points. MeasuringSection and StaySection are reused objects that
 * Dispose resets in place.
 */
using ControllerLib.Business.Model;
using Opc.Ua.Reference.Client;
using Opc.Ua.Reference.Client.Device;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ControllerLib.Business.Scales
{
    /// <summary>
    /// 主机秤（加料口秤）：通过自己的设备服务器与 PLC 交互
    /// 计量旗标 → PLC 请求配方（OnSendFormula）→ 写入段配方 → 称量结束（OnReceiveData）
    /// → 排料方向（DischargeStart）→ 进料翻板完成（OnDischargeFlagComplete）→ 排料（DischargeRun / MiddleDischargeRun）
    /// → 排料完成（OnDischargeComplete）/ 中间桶检重完成（OnCheckComplete）/ 中间桶排料完成（OnMiddleDischargeComplete）
    /// </summary>
    public class ScaleEx : IDisposable
    {
        public delegate void ScaleEventArgs(ScaleAttribute ScaleProperty);
        public event ScaleEventArgs OnSendFormula;
        public event ScaleEventArgs OnReceiveData;
        public event ScaleEventArgs OnDischargeFlagComplete;
        public event ScaleEventArgs OnDischargeComplete;
        public event ScaleEventArgs OnCheckComplete;
        public event ScaleEventArgs OnMiddleDischargeComplete;
        public event ScaleEventArgs OnBucketStockChangeComplete;

        /// <summary>
        /// PLC 报警指示的数量
        /// </summary>
        private const int AlarmCount = 16;

        public ScaleAttribute ScaleProperty { get; }
        /// <summary>
        /// 正在计量的段（工单段配方的副本）
        /// </summary>
        public SectionFormulaModel MeasuringSection { get; set; } = new SectionFormulaModel();
        /// <summary>
        /// 中间桶里的段
        /// </summary>
        public SectionFormulaModel StaySection { get; set; } = new SectionFormulaModel();
        /// <summary>
        /// 管道阀门状态，有打开的即为配料中
        /// </summary>
        public List<BoolNotify> ConduitStateValues { get; } = new List<BoolNotify>();
        public List<BoolNotify> AlarmStateValues { get; } = new List<BoolNotify>();

        private readonly PlcConnection plc;

        public ScaleEx(WorkOrderModel currentWorkOrder, Dictionary<string, string> systemConfig, ScaleAttribute scaleProperty, IOpcuaConfig opcuaConfig, Server server)
        {
            ScaleProperty = scaleProperty;
            // Without a Conduit group the list stays empty, and no conduit values are subscribed.
            Group conduit = server.Groups.FirstOrDefault(g => g.Name == "Conduit");
            if (conduit != null)
                ConduitStateValues.AddRange(conduit.Items.Select(i => new BoolNotify()));
            for (int i = 0; i < AlarmCount; i++)
                AlarmStateValues.Add(new BoolNotify());
            // The Signal group is subscribed in addition to these two.
            plc = new PlcConnection(opcuaConfig, server, new[] { "Live", "Conduit" }, Plc_OnValue, Plc_OnSignal);
        }

        private void Plc_OnValue(string groupName, Item item)
        {
            if (groupName == "Conduit")
                ConduitStateValues[item.ClientHandle - 1].Value = item.Value is bool && (bool)item.Value;
            else
                PlcConnection.SetProperty(ScaleProperty, item);
        }

        private void Plc_OnSignal(string signal)
        {
            switch (signal)
            {
                case "Request": OnSendFormula?.Invoke(ScaleProperty); break;
                case "WeighDone": WeighDone(); break;
                case "DischargeFlagDone": OnDischargeFlagComplete?.Invoke(ScaleProperty); break;
                // 中间桶秤的进中间桶以检重完成结束，不是排料完成
                case "DischargeDone": if (!ScaleProperty.IsMiddleScale) OnDischargeComplete?.Invoke(ScaleProperty); break;
                case "CheckDone": OnCheckComplete?.Invoke(ScaleProperty); break;
                case "MiddleDischargeDone": OnMiddleDischargeComplete?.Invoke(ScaleProperty); break;
                case "StockChanged": OnBucketStockChangeComplete?.Invoke(ScaleProperty); break;
            }
        }

        /// <summary>
        /// Virtual, so a derived scale can add work before raising OnReceiveData or replace it.
        /// </summary>
        protected virtual void WeighDone()
        {
            OnReceiveData?.Invoke(ScaleProperty);
        }

        /// <summary>
        /// 下载正在计量的段配方
        /// </summary>
        public void FormulaWrite()
        {
            SectionFormulaModel section = MeasuringSection;
            // Null strings become empty strings, so none of these points is written as null.
            List<object> values = new List<object>() { "WorkOrderNo", section.WorkOrderNo ?? "", "FormulaNo", section.FormulaNo ?? "",
                "Batch", section.Batch, "CurrentBatch", section.CurrentBatch, "Section", section.Section };
            for (int row = 1; row <= 4; row++)
            {
                // Missing rows are filled from a blank model; e.g. with two materials, Row3 and
                // Row4 are written with an empty material and zeros, replacing what the PLC held.
                // Materials beyond the fourth are not sent.
                FormulaDetailModel f = section.FormulaDetailModels.Count >= row ? section.FormulaDetailModels[row - 1] : new FormulaDetailModel();
                values.AddRange(new object[] { "Row" + row + ".MaterialNo", f.MaterialNo ?? "", "Row" + row + ".SetValue", f.SetValue, "Row" + row + ".Speed", f.Speed,
                    "Row" + row + ".Drop", f.Drop, "Row" + row + ".StopValue", f.StopValue, "Row" + row + ".OverproofUp", f.OverproofUp,
                    "Row" + row + ".OverproofDown", f.OverproofDown, "Row" + row + ".Inch", f.Inch, "Row" + row + ".ChannelNo", f.ChannelNo,
                    "Row" + row + ".ConduitNo", f.ConduitNo ?? "", "Row" + row + ".BucketNo", f.BucketNo ?? "" });
            }
            // One write of 5 header and 44 row points; if any name is missing from the Formula
            // group, nothing is sent and the error is logged.
            plc.Write("Formula", values.ToArray());
        }

        /// <summary>
        /// 写入计量旗标
        /// </summary>
        public virtual void MeasurementStart(int flag)
        {
            // Virtual, so a derived scale can change how the start flag is written.
            plc.Write("Command", "MeasurementStart", flag);
        }

        /// <summary>
        /// 排料方向：1 第一条线，2 第二条线，0 单线
        /// </summary>
        public void DischargeStart(short lineIndex)
        {
            // The short line index is widened to int before writing.
            plc.Write("Command", "DischargeLine", (int)lineIndex);
        }

        /// <summary>
        /// 秤斗排料（中间桶秤排入中间桶）
        /// </summary>
        public void DischargeRun()
        {
            plc.Write("Command", "DischargeRun", true);
        }

        /// <summary>
        /// 中间桶排料
        /// </summary>
        public void MiddleDischargeRun()
        {
            plc.Write("Command", "MiddleDischargeRun", true);
        }

        /// <summary>
        /// 复位运行状态，对象继续使用
        /// </summary>
        public virtual void Dispose()
        {
            // Both section objects are cleared in place, so anyone holding them sees empty lists;
            // the PLC connection and ScaleProperty are kept.
            MeasuringSection.Dispose();
            StaySection.Dispose();
        }
    }
}
