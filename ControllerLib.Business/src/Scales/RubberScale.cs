/*
 * Drives the rubber weighing scale one material at a time. MeasuringSection holds the section and
 * its materials; FormulaWrite downloads one material and records its index, and each WeighDone
 * signal marks that material complete and writes the next, until after the last one the section
 * becomes Complete and OnReceiveData fires. Discharge, conveyor and call signals are passed
 * straight through as events. StaySection is a plain list that this class only clears in Dispose.
 */
using ControllerLib.Business.Enum;
using ControllerLib.Business.Model;
using Opc.Ua.Reference.Client;
using Opc.Ua.Reference.Client.Device;
using System;
using System.Collections.Generic;

namespace ControllerLib.Business.Scales
{
    /// <summary>
    /// 胶料上料电子小秤：一种物料一种物料地称量，全部称完后段完成（OnReceiveData）
    /// 排料完成（OnDischargeComplete），输送机交料完成（OnMiddleDischargeComplete），叫料（OnCall）
    /// </summary>
    public class RubberScale : IDisposable
    {
        public delegate void RubberScaleEventArgs(RubberScaleAttribute ScaleProperty);
        public event RubberScaleEventArgs OnReceiveData;
        public event RubberScaleEventArgs OnDischargeComplete;
        public event RubberScaleEventArgs OnMiddleDischargeComplete;
        public event RubberScaleEventArgs OnCall;

        /// <summary>
        /// Live points are mirrored onto this instance by name, and every event passes this same
        /// object.
        /// </summary>
        public RubberScaleAttribute ScaleProperty { get; }
        /// <summary>
        /// 秤上正在称量的段
        /// </summary>
        public RubberSectionFormulaModel MeasuringSection { get; } = new RubberSectionFormulaModel();
        /// <summary>
        /// 输送机上的段（先进先出）
        /// </summary>
        public List<RubberSectionFormulaModel> StaySection { get; } = new List<RubberSectionFormulaModel>();

        private readonly PlcConnection plc;
        /// <summary>
        /// 正在称量的物料
        /// </summary>
        private int materialIndex;

        public RubberScale(Dictionary<string, string> systemConfig, RubberScaleAttribute scaleProperty, IOpcuaConfig config, Server server)
        {
            ScaleProperty = scaleProperty;
            // Only the Live group is read; its points go straight into ScaleProperty.
            plc = new PlcConnection(config, server, new[] { "Live" }, (groupName, item) => PlcConnection.SetProperty(ScaleProperty, item), Plc_OnSignal);
        }

        private void Plc_OnSignal(string signal)
        {
            switch (signal)
            {
                case "WeighDone": WeighDone(); break;
                case "DischargeDone": OnDischargeComplete?.Invoke(ScaleProperty); break;
                case "ConveyorDone": OnMiddleDischargeComplete?.Invoke(ScaleProperty); break;
                case "Call": OnCall?.Invoke(ScaleProperty); break;
            }
        }

        /// <summary>
        /// 一种物料称完：写下一种物料，全部称完则段完成
        /// </summary>
        private void WeighDone()
        {
            AsyncObservableCollection<RubberFormulaDetailModel> details = MeasuringSection.FormulaDetailModels;
            // Ignored when there is no list, the index is past the end, or the section is not
            // InMeasurement, so a repeated WeighDone after the section has completed does nothing.
            if (details == null || materialIndex >= details.Count || MeasuringSection.SectionProductionEnum != SectionProductionEnum.InMeasurement)
                return;
            details[materialIndex].MeteringEnum = MeteringEnum.MeteringComplete;
            // E.g. with three materials: done at index 0 marks 0 complete, sets 1 to Metering and
            // writes it; done at index 2 finds no next material and completes the section.
            if (materialIndex + 1 < details.Count)
            {
                details[materialIndex + 1].MeteringEnum = MeteringEnum.Metering;
                FormulaWrite(materialIndex + 1);
            }
            else
            {
                // The state is set before the event, so handlers already see Complete.
                MeasuringSection.SectionProductionEnum = SectionProductionEnum.Complete;
                OnReceiveData?.Invoke(ScaleProperty);
            }
        }

        /// <summary>
        /// 下载段中第 materialIndex 种物料
        /// </summary>
        public void FormulaWrite(int materialIndex)
        {
            // Stored before writing, so the next WeighDone refers to this material even if the
            // write fails and is only logged.
            this.materialIndex = materialIndex;
            // A null list or out-of-range index throws here, before anything is written.
            RubberFormulaDetailModel f = MeasuringSection.FormulaDetailModels[materialIndex];
            // A null MaterialNo is sent as an empty string; all five points go out in one write.
            plc.Write("Formula", "MaterialNo", f.MaterialNo ?? "", "SetValue", f.SetValue, "Drop", f.Drop, "OverproofUp", f.OverproofUp, "OverproofDown", f.OverproofDown);
        }

        /// <summary>
        /// 秤排料
        /// </summary>
        public void DischargeRun()
        {
            plc.Write("Command", "DischargeRun", true);
        }

        /// <summary>
        /// 输送机把最早的段交给密炼机
        /// </summary>
        public void MiddleDischargeRun()
        {
            plc.Write("Command", "MiddleDischargeRun", true);
        }

        /// <summary>
        /// 复位，对象继续使用
        /// </summary>
        public void Dispose()
        {
            // StaySection entries are dropped, and the MeasuringSection object is reset rather
            // than replaced, so existing references to it stay valid; the RemoteCall flag on the
            // shared ScaleProperty is cleared as well.
            StaySection.Clear();
            MeasuringSection.Dispose();
            ScaleProperty.RemoteCall = false;
        }
    }
}
