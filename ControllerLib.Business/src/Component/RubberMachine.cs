/*
 * Runs a rubber weighing scale for the work order that is in production. It loads the lowest
 * waiting section of the order's rubber formula into the scale's MeasuringSection. It then reacts
 * to the scale's receive, discharge, middle-discharge and call events by marking sections
 * complete, discharging, and moving on to the next section or batch. With a conveyor, each
 * discharged section is queued in StaySection and the oldest is unloaded by a middle discharge
 * once the queue reaches RubberSNum; without one, the scale discharges directly. listWorkOrders,
 * the scale's MeasuringSection, StaySection and the RemoteCall flag are shared by all handlers,
 * and an order is removed from listWorkOrders once it ends. Most methods catch and log exceptions
 * instead of throwing, so a failed step leaves the state as far as it got.
 */
using Common;
using ControllerLib.Business.Convert;
using ControllerLib.Business.Enum;
using ControllerLib.Business.Model;
using ControllerLib.Business.Scales;
using Opc.Ua.Reference.Client.Device;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace ControllerLib.Business.Component
{
    /// <summary>
    /// Declares no fields of its own; RubberScale, listWorkOrders, CurrentWorkOrder, arrLog and
    /// MachineAttribute are inherited from CustomMachine.
    /// </summary>
    public class RubberMachine : CustomMachine
    {
        /// <summary>
        /// The base constructor runs first, so MachineAttribute and OpcuaConfig are already set
        /// when the rubber scale is built here.
        /// </summary>
        public RubberMachine(
                Dictionary<string, string> systemConfig,
                List<Opc.Ua.Reference.Client.Device.Server> OpcServers,
                Dictionary<int, Dictionary<string, string>> AlarmLanguage,
                Dictionary<string, Hashtable> LanguageDic
            )
            : base(systemConfig, OpcServers, AlarmLanguage, LanguageDic)
        {
            try
            {
                if (MachineAttribute.ExistRubberScale)
                {
                    // FirstOrDefault yields null when no server has the machine's CommType with
                    // Num 0, and the scale is then built with that null server.
                    var FirstOpcServer = OpcServers.Where(nn => nn.CommType == MachineAttribute.CommType && nn.Num == 0).FirstOrDefault();
                    RubberScale = new RubberScale(systemConfig, new RubberScaleAttribute() { ScaleType = ScaleTypeEnum.RubberScale }, OpcuaConfig, FirstOpcServer);
                    // Four scale events drive the whole cycle: receive data marks a section
                    // weighed, discharge complete advances to the next section, middle discharge
                    // complete unloads the conveyor, and call asks for a discharge.
                    RubberScale.OnReceiveData += RubberScale_OnReceiveData;
                    RubberScale.OnDischargeComplete += RubberScale_OnDischargeComplete;
                    RubberScale.OnMiddleDischargeComplete += RubberScale_OnMiddleDischargeComplete;
                    RubberScale.OnCall += RubberScale_OnCall;
                }
            }
            catch (Exception ex)
            {
                // If construction fails here, RubberScale may stay null, which is why later
                // methods test RubberScale != null before using it.
                Log.GetIns().WriteErrorLog(ex, Log.LogType.Custom);
            }
        }

        public override void SystemRunning()
        {
            // Base processing runs before rubber weighing starts, and weighing starts only on
            // machines configured with a rubber scale.
            base.SystemRunning();
            if (MachineAttribute.ExistRubberScale)
            {
                RubberWeighRun();
            }
        }

        /// <summary>
        /// 胶料计量
        /// </summary>
        public void RubberWeighRun()
        {
            // Works on the first in-production order only. It takes the rubber-scale formula,
            // starts its lowest waiting section and copies that section into the scale's
            // MeasuringSection for weighing.
            try
            {
                var WorkOrderModel = listWorkOrders.Where(wps => wps.WorkOrderProductionEnum == WorkOrderProductionEnum.InProduction).FirstOrDefault();
                if (WorkOrderModel != null && WorkOrderModel.ScaleFormulaModels != null)
                {
                    var ScaleFormula = WorkOrderModel.ScaleFormulaModels.Where(st => st.ScaleType == ScaleTypeEnum.RubberScale).FirstOrDefault();
                    if (ScaleFormula != null && ScaleFormula.SectionFormulaModels != null)
                    {
                        // Picks the lowest section number still waiting. For example, with
                        // sections 1, 2 and 3 where 1 is Complete, section 2 is chosen.
                        var SectionFormula = ScaleFormula.SectionFormulaModels.Where(scs => scs.SectionProductionEnum == SectionProductionEnum.WaitingMeasuring).OrderBy(se => se.Section).FirstOrDefault();
                        if (SectionFormula != null)
                        {
                            // The section carries the formula's batch counters, so its state can
                            // be read without looking up the formula.
                            SectionFormula.Batch = ScaleFormula.Batch;
                            SectionFormula.CurrentBatch = ScaleFormula.CurrentBatch;
                            // The section is marked InMeasurement before the scale is checked;
                            // RubberWeighComplete later finds it by this state.
                            SectionFormula.SectionProductionEnum = SectionProductionEnum.InMeasurement;
                            // Batch feedback is sent only when the order has scales beyond the rubber scale,
                            // and only when this scale has moved past the order's batch. For
                            // example, scale batch 4 against order batch 3 reports 4, and equal
                            // values report nothing.
                            if (WorkOrderModel.ScaleFormulaModels.Count(ft => ft.ScaleType > ScaleTypeEnum.RubberScale) > 0)
                            {
                                if (ScaleFormula.CurrentBatch > WorkOrderModel.CurrentBatch)
                                {
                                    //更新工单反馈轮次
                                    OnWorkOrderBatchChange(WorkOrderModel.WorkOrderNo, ScaleFormula.CurrentBatch, true);
                                }
                            }
                            if (MachineAttribute.ExistRubberScale && RubberScale != null)
                            {
                                // MeasuringSection is the scale's own record of what it is
                                // weighing; the discharge handlers read its batch and section
                                // numbers to decide when the order ends.
                                RubberScale.MeasuringSection.SectionProductionEnum = SectionProductionEnum.InMeasurement;
                                RubberScale.MeasuringSection.FormulaName = WorkOrderModel.FormulaName;
                                RubberScale.MeasuringSection.FormulaNo = WorkOrderModel.FormulaNo;
                                RubberScale.MeasuringSection.WorkOrderNo = WorkOrderModel.WorkOrderNo;
                                RubberScale.MeasuringSection.CurrentBatch = ScaleFormula.CurrentBatch;
                                RubberScale.MeasuringSection.Batch = ScaleFormula.Batch;
                                RubberScale.MeasuringSection.Section = SectionFormula.Section;
                                // MaxSection is the highest section number in the formula. For
                                // sections 1 to 3 it is 3, and the last section is the one where
                                // Section equals MaxSection.
                                RubberScale.MeasuringSection.MaxSection = ScaleFormula.SectionFormulaModels.Max(s => s.Section);
                                // The existing detail list is cleared and reused when present, so
                                // details from the previous section never carry over.
                                if (RubberScale.MeasuringSection.FormulaDetailModels != null)
                                    RubberScale.MeasuringSection.FormulaDetailModels.Clear();
                                else
                                    RubberScale.MeasuringSection.FormulaDetailModels = new AsyncObservableCollection<RubberFormulaDetailModel>();

                                foreach (var item in SectionFormula.FormulaDetailModels)
                                {
                                    // Each detail is rebuilt with scanning and metering reset, so
                                    // a repeated batch starts every material from WaitMetering.
                                    RubberScale.MeasuringSection.FormulaDetailModels.Add(new RubberFormulaDetailModel() { Section = item.Section, MaterialNo = item.MaterialNo, MaterialName = item.MaterialName, SetValue = item.SetValue, RubberBarcodeScanEnum = RubberBarcodeScanEnum.NotScanning, MeteringEnum = MeteringEnum.WaitMetering, Drop = item.Drop, OverproofDown = item.OverproofDown, OverproofUp = item.OverproofUp, MaterialType = item.MaterialType });
                                }
                                if (RubberScale.MeasuringSection.FormulaDetailModels.Count > 0)
                                {
                                    // Only the first material is set to Metering, and FormulaWrite
                                    // is called with index 0 to start weighing from that entry.
                                    RubberScale.MeasuringSection.FormulaDetailModels[0].MeteringEnum = MeteringEnum.Metering;
                                    RubberScale.FormulaWrite(0);
                                }
                                else
                                {
                                    // With no materials, nothing is written to the scale, and the
                                    // section stays InMeasurement with nothing to weigh.
                                    arrLog = new ArrayList();
                                    arrLog.Add("没有原料需要计量" + nameof(RubberMachine) + "_" + nameof(RubberWeighRun));
                                    Log.GetIns().WriteReadmeLog(arrLog, Log.LogType.Custom, ScaleTypeEnum.RubberScale.ToString());
                                }
                            }
                            else
                            {
                                // Reached when the machine has no rubber scale or it failed to
                                // build; the order's section has already been set to InMeasurement
                                // at this point.
                                arrLog = new ArrayList();
                                arrLog.Add("未查询到当前磅秤信息" + nameof(RubberMachine) + "_" + nameof(RubberWeighRun));
                                Log.GetIns().WriteReadmeLog(arrLog, Log.LogType.Custom, ScaleTypeEnum.RubberScale.ToString());
                            }
                        }
                        else
                        {
                            // Every section is either in measurement or complete, so there is
                            // nothing new to start.
                            arrLog = new ArrayList();
                            arrLog.Add("未查询到需要下载段配方" + nameof(RubberMachine) + "_" + nameof(RubberWeighRun));
                            Log.GetIns().WriteReadmeLog(arrLog, Log.LogType.Custom, ScaleTypeEnum.RubberScale.ToString());
                        }
                    }
                    else
                    {
                        // The order has no rubber formula or no sections for it.
                        arrLog = new ArrayList();
                        arrLog.Add(string.Format("工单{0}未查询到需要下载段配方" + nameof(RubberMachine) + "_" + nameof(RubberWeighRun), WorkOrderModel.WorkOrderNo));
                        Log.GetIns().WriteReadmeLog(arrLog, Log.LogType.Custom, ScaleTypeEnum.RubberScale.ToString());
                    }
                }
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, Log.LogType.Custom);
            }
        }
        /// <summary>
        /// Called after each discharge. It starts the next waiting section, or, when all sections
        /// are done, rewinds them and starts the next batch.
        /// </summary>
        private void RubberNextWeighRun()
        {
            try
            {
                var WorkOrderModel = listWorkOrders.Where(wps => wps.WorkOrderProductionEnum == WorkOrderProductionEnum.InProduction).FirstOrDefault();
                if (WorkOrderModel != null && WorkOrderModel.ScaleFormulaModels != null)
                {
                    var ScaleFormula = WorkOrderModel.ScaleFormulaModels.Where(st => st.ScaleType == ScaleTypeEnum.RubberScale).FirstOrDefault();
                    if (ScaleFormula != null && ScaleFormula.SectionFormulaModels != null)
                    {
                        // No ordering is needed here because only existence is tested;
                        // RubberWeighRun itself picks the lowest section.
                        var SectionFormula = ScaleFormula.SectionFormulaModels.Where(kr => kr.SectionProductionEnum == SectionProductionEnum.WaitingMeasuring).FirstOrDefault();
                        if (SectionFormula != null)
                        {
                            RubberWeighRun();
                        }
                        else
                        {
                            // All sections go back to WaitingMeasuring, even on the last batch.
                            // This lets WorkOrderEnd's host path later see no Complete or
                            // InMeasurement sections.
                            ScaleFormula.SectionFormulaModels.ForEach(sds => sds.SectionProductionEnum = SectionProductionEnum.WaitingMeasuring);
                            // For example, with batch 2 of 5 the batch becomes 3 and section
                            // weighing restarts. With batch 5 of 5 the sections are only rewound,
                            // and nothing further is started.
                            if (ScaleFormula.CurrentBatch < ScaleFormula.Batch)
                            {
                                ScaleFormula.CurrentBatch++;
                                RubberWeighRun();
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, Log.LogType.Custom);
            }
        }
        /// <summary>
        /// 磅秤收到数据
        /// </summary>
        /// <param name="ScaleProperty"></param>
        private void RubberScale_OnReceiveData(RubberScaleAttribute ScaleProperty)
        {
            try
            {
                // The order model is updated first, so the completion and batch bookkeeping is
                // done before any discharge is requested.
                RubberWeighComplete();
                if (MachineAttribute.ExistRubberScale && RubberScale != null)
                {
                    if (MachineAttribute.ExistRubberConveyor)
                    {
                        arrLog = new ArrayList();
                        arrLog.Add("存在输送机");
                        Log.GetIns().WriteReadmeLog(arrLog, Log.LogType.Custom, ScaleTypeEnum.RubberScale.ToString());
                        // A conveyor holding at least RubberSNum sections is full, so the scale
                        // keeps its load until a middle discharge frees a place.
                        if (RubberScale.StaySection.Count >= ScaleProperty.RubberSNum)
                        {
                            arrLog = new ArrayList();
                            arrLog.Add("输送机有料");
                            Log.GetIns().WriteReadmeLog(arrLog, Log.LogType.Custom, ScaleTypeEnum.RubberScale.ToString());
                        }
                        else
                        {
                            arrLog = new ArrayList();
                            arrLog.Add("输送机没有料");
                            Log.GetIns().WriteReadmeLog(arrLog, Log.LogType.Custom, ScaleTypeEnum.RubberScale.ToString());
                            // The scale discharges only when its MeasuringSection reports
                            // Complete. That state is not set anywhere in this class.
                            if (RubberScale.MeasuringSection.SectionProductionEnum == SectionProductionEnum.Complete)
                            {
                                arrLog = new ArrayList();
                                arrLog.Add("执行磅秤排料");
                                Log.GetIns().WriteReadmeLog(arrLog, Log.LogType.Custom, ScaleTypeEnum.RubberScale.ToString());
                                RubberScale.DischargeRun();
                            }
                        }
                    }
                    else
                    {
                        arrLog = new ArrayList();
                        arrLog.Add("没有输送机");
                        Log.GetIns().WriteReadmeLog(arrLog, Log.LogType.Custom, ScaleTypeEnum.RubberScale.ToString());
                        // Without a conveyor, the decision passes to ProcessRubberDischarge, which
                        // a derived machine can override.
                        ProcessRubberDischarge();
                    }
                }
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, Log.LogType.Custom);
            }
        }
        /// <summary>
        /// 胶料计量完成
        /// </summary>
        private void RubberWeighComplete()
        {
            // Marks the lowest in-measurement section of the order's rubber formula Complete. When
            // every section is complete, it records the finished batch and, on the last batch, the
            // order's state.
            try
            {
                var WorkOrderModel = listWorkOrders.Where(wps => wps.WorkOrderProductionEnum == WorkOrderProductionEnum.InProduction).FirstOrDefault();
                if (WorkOrderModel != null && WorkOrderModel.ScaleFormulaModels != null)
                {
                    var ScaleFormula = WorkOrderModel.ScaleFormulaModels.Where(st => st.ScaleType == ScaleTypeEnum.RubberScale).FirstOrDefault();
                    if (ScaleFormula != null && ScaleFormula.SectionFormulaModels != null)
                    {
                        // Sections are picked by number in the same way as in RubberWeighRun, so
                        // the section that was started is the one closed.
                        var SectionFormula = ScaleFormula.SectionFormulaModels.Where(scs => scs.SectionProductionEnum == SectionProductionEnum.InMeasurement).OrderBy(se => se.Section).FirstOrDefault();
                        if (SectionFormula != null)
                        {
                            SectionFormula.SectionProductionEnum = SectionProductionEnum.Complete;
                        }
                        //判断工单是否完成
                        if (CurrentWorkOrder.FormulaDetailModels.Count == 0)
                        {
                            //判断当前轮次是否完成
                            if (ScaleFormula.SectionFormulaModels.Count(kr => kr.SectionProductionEnum != SectionProductionEnum.Complete) == 0)
                            {
                                // Reached only when CurrentWorkOrder has no formula details and
                                // every rubber section of this batch is Complete.
                                var m = new ControllerModel.WorkOrderCompletionModel();
                                //工单完成统计
                                m.WorkOrderNo = WorkOrderModel.WorkOrderNo;
                                m.Batch = ScaleFormula.CurrentBatch;
                                // FinishBatch only moves forward, so each batch is recorded once.
                                // With FinishBatch 2, batch 3 is added and reported, and a second
                                // report of batch 3 is skipped.
                                if (m.Batch > WorkOrderModel.FinishBatch)
                                {
                                    WorkOrderModel.FinishBatch = m.Batch;
                                    AddWorkOrderCompletion(m);
                                    UpdateWorkOrderFinishBatch(m.WorkOrderNo, m.Batch);
                                }
                                // On the last batch the order state becomes 1 (stopped early) if
                                // TargetBatch was lowered below Batch, and 3 (finished) otherwise.
                                // For example, target 3 with batch 5 gives 1.
                                if (ScaleFormula.CurrentBatch >= ScaleFormula.Batch)
                                {
                                    OnUpdateWorkOrderState(WorkOrderModel.WorkOrderNo, ScaleFormula.TargetBatch < ScaleFormula.Batch ? 1 : 3);
                                }

                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, Log.LogType.Custom);
            }


        }
        /// <summary>
        /// 磅秤排料完成
        /// </summary>
        /// <param name="ScaleProperty"></param>
        private void RubberScale_OnDischargeComplete(RubberScaleAttribute ScaleProperty)
        {
            try
            {
                // Runs when the scale finishes discharging. It either queues the section on the
                // conveyor or checks whether the order has ended, then frees the scale for the
                // next section.
                if (MachineAttribute.ExistRubberScale && RubberScale != null)
                {
                    if (MachineAttribute.ExistRubberConveyor)
                    {
                        //输送机增加物料跟踪的逻辑，增加次数为加磅秤中物料锁定的成员变量
                        RubberScale.StaySection.Add(XMLConvert.DeepCopy<RubberSectionFormulaModel>(RubberScale.MeasuringSection));
                        // The queue has grown by one, so the conveyor may now be full, and
                        // RubberCall then starts a middle discharge.
                        ProcessRubberDischarge();
                    }
                    else
                    {
                        // The pending remote call has been served by this discharge, so the flag
                        // is cleared.
                        RubberScale.ScaleProperty.RemoteCall = false;
                        // The order ends here only after the last section of the last batch. For
                        // example, with batch 5 of 5 and section 3 of 3, WorkOrderEnd is called as
                        // a non-host scale.
                        if (RubberScale.MeasuringSection.CurrentBatch >= RubberScale.MeasuringSection.Batch)
                        {
                            if (RubberScale.MeasuringSection.Section == RubberScale.MeasuringSection.MaxSection)
                            {
                                WorkOrderEnd(false, RubberScale.MeasuringSection.WorkOrderNo);
                            }
                        }
                    }
                    // The conveyor entry is taken before this dispose, so the queued section keeps
                    // its values while MeasuringSection is released.
                    RubberScale.MeasuringSection.Dispose();
                    // Starts the next section, or the next batch, on the now empty scale.
                    RubberNextWeighRun();
                }
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, Log.LogType.Custom);
            }
        }
        /// <summary>
        /// Runs when the conveyor has unloaded. It drops the oldest queued section and lets a
        /// waiting scale discharge into the freed place.
        /// </summary>
        private void RubberScale_OnMiddleDischargeComplete(RubberScaleAttribute ScaleProperty)
        {
            try
            {
                if (MachineAttribute.ExistRubberScale && RubberScale != null)
                {
                    if (RubberScale.StaySection.Count >= RubberScale.ScaleProperty.RubberSNum)
                    {
                        // StaySection is first-in first-out, because discharges append to it and
                        // this handler removes entry 0.
                        var oldestSection = RubberScale.StaySection.FirstOrDefault();
                        // The order ends only when the section leaving the conveyor is the last
                        // section of the last batch, not when that section left the scale.
                        if (oldestSection.CurrentBatch >= oldestSection.Batch)
                        {
                            if (oldestSection.Section == oldestSection.MaxSection)
                            {
                                WorkOrderEnd(false, oldestSection.WorkOrderNo);
                            }
                        }
                        RubberScale.ScaleProperty.RemoteCall = false;
                        // Removing the oldest entry brings the count below RubberSNum again, so
                        // the next receive-data event can discharge the scale.
                        RubberScale.StaySection.RemoveAt(0);
                    }

                    // A scale that finished weighing while the conveyor was full discharges now.
                    if (RubberScale.MeasuringSection.SectionProductionEnum == SectionProductionEnum.Complete)
                    {
                        RubberScale.DischargeRun();
                    }
                }
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, Log.LogType.Custom);
            }

        }

        /// <summary>
        /// 工单完成
        /// </summary>
        public override void WorkOrderEnd(bool HostScale, string WorkOrderNo)
        {
            // Removes a finished order from listWorkOrders and reports its state. HostScale
            // chooses between checks based on the in-production order's rubber formula and checks
            // based on the named order's own batch and discharge records.
            try
            {
                var WorkOrderModel = listWorkOrders.Where(wps => wps.WorkOrderProductionEnum == WorkOrderProductionEnum.InProduction).FirstOrDefault();
                // The host path checks the in-production order but removes the order with the
                // WorkOrderNo passed in.
                if (HostScale)
                {
                    if (WorkOrderModel != null && WorkOrderModel.ScaleFormulaModels != null)
                    {
                        var ScaleFormula = WorkOrderModel.ScaleFormulaModels.Where(st => st.ScaleType == ScaleTypeEnum.RubberScale).FirstOrDefault();
                        if (ScaleFormula != null && ScaleFormula.SectionFormulaModels != null)
                        {
                            if (ScaleFormula.CurrentBatch >= ScaleFormula.Batch)
                            {
                                // Both conditions must hold: the rubber formula is on its last
                                // batch, and every section has been rewound to waiting. For
                                // example, batch 5 of 5 with sections rewound by
                                // RubberNextWeighRun passes, while a section still InMeasurement
                                // fails.
                                if (ScaleFormula.SectionFormulaModels.Count(ss => ss.SectionProductionEnum == SectionProductionEnum.Complete || ss.SectionProductionEnum == SectionProductionEnum.InMeasurement) == 0)
                                {
                                    if (MachineAttribute.ExistRubberScale && RubberScale != null)
                                    {
                                        if (MachineAttribute.ExistRubberConveyor)
                                        {
                                            // With a conveyor, the order also waits until the
                                            // conveyor is empty and the scale is not holding a
                                            // section.
                                            if (RubberScale.StaySection.Count == 0 && RubberScale.MeasuringSection.SectionProductionEnum == SectionProductionEnum.WaitingMeasuring)
                                            {
                                                // State is reported only once the target batch is
                                                // reached; otherwise the order is removed without a
                                                // state update.
                                                if (ScaleFormula.CurrentBatch >= ScaleFormula.TargetBatch)
                                                {
                                                    OnUpdateWorkOrderState(WorkOrderModel.WorkOrderNo, ScaleFormula.TargetBatch < ScaleFormula.Batch ? 1 : 3);
                                                }
                                                listWorkOrders.RemoveAll(w => w.WorkOrderNo == WorkOrderNo);
                                                // An empty order number with batch 0 reports that no
                                                // order is in progress.
                                                OnWorkOrderBatchChange("", 0, true);
                                            }
                                        }
                                        else
                                        {
                                            if (ScaleFormula.CurrentBatch >= ScaleFormula.TargetBatch)
                                            {
                                                OnUpdateWorkOrderState(WorkOrderModel.WorkOrderNo, ScaleFormula.TargetBatch < ScaleFormula.Batch ? 1 : 3);
                                            }
                                            listWorkOrders.RemoveAll(w => w.WorkOrderNo == WorkOrderNo);
                                            OnWorkOrderBatchChange("", 0, true);
                                        }
                                    }
                                }
                            }
                        }
                        else
                        {
                            // An order without a rubber formula or sections is removed at once,
                            // without a state update.
                            listWorkOrders.RemoveAll(w => w.WorkOrderNo == WorkOrderNo);
                            OnWorkOrderBatchChange("", 0, true);
                        }
                    }
                }
                else
                {
                    // The order that ends is the one named, whether or not it is the order in
                    // production.
                    WorkOrderModel = listWorkOrders.Where(wps => wps.WorkOrderNo == WorkOrderNo).FirstOrDefault();
                    // When the order has scales other than the rubber scale, it ends only at its target batch
                    // with no section still waiting for discharge.
                    if (WorkOrderModel != null && WorkOrderModel.ScaleFormulaModels != null && WorkOrderModel.ScaleFormulaModels.Count(st => st.ScaleType != ScaleTypeEnum.RubberScale) > 0)
                    {
                        if (WorkOrderModel.CurrentBatch >= WorkOrderModel.TargetBatch)
                        {
                            if (WorkOrderModel.SectionDischarges.Count(kr => kr.SectionDischargeStatus == SectionDischargeEnum.WaitingDischarge) == 0)
                            {
                                OnUpdateWorkOrderState(WorkOrderModel.WorkOrderNo, WorkOrderModel.TargetBatch < WorkOrderModel.Batch ? 1 : 3);
                                listWorkOrders.RemoveAll(w => w.WorkOrderNo == WorkOrderNo);
                                OnWorkOrderBatchChange("", 0, true);
                            }
                        }
                    }
                    else
                    {
                        // Orders that use only the rubber scale end at once, with state 1 when
                        // TargetBatch was lowered below Batch and 3 otherwise.
                        OnUpdateWorkOrderState(WorkOrderModel.WorkOrderNo, WorkOrderModel.TargetBatch < WorkOrderModel.Batch ? 1 : 3);
                        listWorkOrders.RemoveAll(w => w.WorkOrderNo == WorkOrderNo);
                        OnWorkOrderBatchChange("", 0, true);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, Log.LogType.Custom);
            }
        }
        /// <summary>
        /// 磅秤计数
        /// </summary>
        /// <param name="ScaleProperty"></param>
        private void RubberScale_OnCall(RubberScaleAttribute ScaleProperty)
        {
            // A call from the scale is handled the same way as a call from the mixer, except that
            // the result is ignored.
            RubberCall();
        }

        /// <summary>
        /// 胶料计数
        /// </summary>
        private bool RubberCall()
        {
            // Returns true only when a discharge was started. A false result, including after a
            // logged exception, tells OnMixerCallRubber to remember the call.
            bool IsDischarge = false;
            try
            {
                if (MachineAttribute.ExistRubberScale && RubberScale != null)
                {
                    if (MachineAttribute.ExistRubberConveyor)
                    {
                        // With a conveyor, the call unloads the conveyor when it is full, not the
                        // scale itself.
                        if (RubberScale.StaySection.Count >= RubberScale.ScaleProperty.RubberSNum)
                        {
                            RubberScale.MiddleDischargeRun();
                            IsDischarge = true;
                        }
                    }
                    else
                    {
                        // Without a conveyor, the scale discharges directly once its section is
                        // complete.
                        if (RubberScale.MeasuringSection.SectionProductionEnum == SectionProductionEnum.Complete)
                        {
                            RubberScale.DischargeRun();
                            IsDischarge = true;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, Log.LogType.Custom);
            }
            return IsDischarge;
        }

        /// <summary>
        /// 有放料信号后执行的逻辑（本地模式）
        /// </summary>
        protected virtual void ProcessRubberDischarge()
        {
            try
            {
                // The default hook ignores whether a discharge started; an override can act on
                // that result or replace the logic.
                RubberCall();
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, Log.LogType.Custom);
            }
        }

        /// <summary>
        /// Makes the current batch the last one. It returns the higher of the order's batch and the
        /// rubber formula's batch, and updates the order and its formulas to that value.
        /// </summary>
        public override int UpdateWorkOrderBatch(bool WorkOrderEnd)
        {
            try
            {
                int CurrentBatch = 0;
                WorkOrderModel workOrderModel = listWorkOrders.Where(wps => wps.WorkOrderProductionEnum == WorkOrderProductionEnum.InProduction).FirstOrDefault();
                if (workOrderModel != null)
                {
                    if (workOrderModel.ScaleFormulaModels.Count(s => s.ScaleType == ScaleTypeEnum.RubberScale) > 0)
                    {
                        // For example, order batch 3 with rubber formula batch 4 gives 4, and
                        // equal values give that value.
                        int ScaleCurrentBatch = workOrderModel.ScaleFormulaModels.Where(s => s.ScaleType == ScaleTypeEnum.RubberScale).FirstOrDefault().CurrentBatch;
                        if (workOrderModel.CurrentBatch > ScaleCurrentBatch)
                        {
                            CurrentBatch = workOrderModel.CurrentBatch;
                        }
                        else
                        {
                            CurrentBatch = ScaleCurrentBatch;
                        }

                        // The scale's section is updated at once so the discharge handlers see the
                        // new last batch. Its CurrentBatch then meets its Batch, and the order can
                        // end at the scale's last section.
                        if (RubberScale.MeasuringSection.WorkOrderNo == workOrderModel.WorkOrderNo)
                        {
                            RubberScale.MeasuringSection.Batch = CurrentBatch;
                        }

                        // The model updates run on a background worker, so the value returned
                        // below can be seen before those fields change.
                        using (var BgWorker = new BackgroundWorker())
                        {
                            BgWorker.DoWork += delegate (object send, DoWorkEventArgs args)
                            {
                                try
                                {
                                    if (WorkOrderEnd)
                                    {
                                        // Only when ending the order does its total Batch shrink
                                        // too. Otherwise TargetBatch falls below Batch, and the
                                        // non-host end path reports state 1.
                                        workOrderModel.Batch = CurrentBatch;
                                    }
                                    workOrderModel.TargetBatch = CurrentBatch;
                                    if (CurrentWorkOrder.WorkOrderNo == workOrderModel.WorkOrderNo)
                                    {
                                        CurrentWorkOrder.Batch = CurrentBatch;
                                    }
                                    if (workOrderModel.ScaleFormulaModels != null)
                                    {
                                        // Every scale formula gets Batch and TargetBatch equal to
                                        // CurrentBatch. RubberNextWeighRun then starts no further
                                        // batch, and RubberWeighComplete reports state 3.
                                        workOrderModel.ScaleFormulaModels.ForEach(fb => fb.Batch = CurrentBatch);
                                        workOrderModel.ScaleFormulaModels.ForEach(fb => fb.TargetBatch = CurrentBatch);
                                    }
                                }
                                catch (Exception ex)
                                {
                                    Log.GetIns().WriteErrorLog(ex, Log.LogType.Custom);
                                }
                            };
                            BgWorker.RunWorkerCompleted += delegate (object send, RunWorkerCompletedEventArgs args)
                            {
                                BgWorker.Dispose();
                            };
                            BgWorker.RunWorkerAsync();
                        }
                    }
                    else
                    {
                        // Orders without a rubber formula fall back to the base handling.
                        CurrentBatch = base.UpdateWorkOrderBatch(WorkOrderEnd);
                    }

                    return CurrentBatch;
                }
                else
                {
                    // Returns 0 when no order is in production, and also when an exception is
                    // logged.
                    return 0;
                }
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, Log.LogType.Custom);
                return 0;
            }
        }
        /// <summary>
        /// 叫胶料
        /// </summary>
        protected virtual void OnMixerCallRubber()
        {
            try
            {
                // Acts only in remote mode; in local mode the mixer's call is ignored here.
                if (this.SystemState.Remote)
                {
                    arrLog = new ArrayList();
                    arrLog.Add("密炼机叫胶料信号，胶料秤远端");
                    Log.GetIns().WriteReadmeLog(arrLog, Log.LogType.Custom, "Process");
                    if (RubberCall())
                    {

                    }
                    else
                    {
                        // When no discharge could start, the call is kept in RemoteCall until a
                        // later discharge clears it.
                        RubberScale.ScaleProperty.RemoteCall = true;
                    }
                }
            }
            catch (Exception ex)
            {

                Log.GetIns().WriteErrorLog(ex, Log.LogType.Custom);
            }
        }

        public override void Restart(bool Stop = false)
        {
            // The scale is disposed before the base restart, and the base is always called with
            // false whatever Stop is.
            if (RubberScale != null)
            {
                RubberScale.Dispose();
            }
            base.Restart(false);
        }
    }
}
