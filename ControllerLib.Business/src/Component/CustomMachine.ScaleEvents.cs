/*
 * Reacts to the scale events for weighing finished, feed flap finished, discharge finished,
 * check-weigh finished and middle-bucket discharge finished. Each handler finds the host scale by
 * ScaleType, then the work order named by that scale's MeasuringSection or StaySection. It moves
 * section states between WaitingMeasuring, InMeasurement and Complete, and sets the KeepReady and
 * DischargeComplete flags on the matching per-scale discharge entries. It then hands off to
 * HostScaleReadyJudge, HostScaleSectionDischargeCompleteJudge, DischargeRun, MiddleDischargeRun or
 * MeasurementStart. Handlers replace the shared arrLog field before each log write, and each
 * handler catches and logs any exception, so a failure partway through leaves the state changes
 * made so far in place. SystemRunning starts a single-line run, and RefreshCurrentBatchFormula
 * rebuilds CurrentWorkOrder's flat material list from the order in production.
 */
using Common;
using ControllerLib.Business.Convert;
using ControllerLib.Business.Enum;
using ControllerLib.Business.Model;
using ControllerLib.Business.Scales;
using System;
using System.Collections;
using System.Linq;
using static Common.Log;

namespace ControllerLib.Business.Component
{
    public partial class CustomMachine
    {

        #region 事件处理

        /// <summary>
        /// 计量磅秤称量结束
        /// </summary>
        private void Scale_OnReceiveData(ScaleAttribute ScaleProperty)
        {
            try
            {
                // arrLog is a field shared by every handler here, so each log write starts from a
                // fresh list rather than clearing the old one.
                arrLog = new ArrayList();
                arrLog.Add("称量结束，数据上传");
                Common.Log.GetIns().WriteReadmeLog(arrLog, LogType.PLCBusiness, ScaleProperty.ScaleType.ToString());

                // Null entries in HostScales are skipped, and the first scale with the event's
                // ScaleType is used; if none matches, Scale is null and the else branch below only
                // logs.
                ScaleEx Scale = HostScales.Where(sp => sp != null && sp.ScaleProperty.ScaleType == ScaleProperty.ScaleType).FirstOrDefault();
                if (Scale != null && Scale.MeasuringSection != null && !string.IsNullOrWhiteSpace(Scale.MeasuringSection.WorkOrderNo))
                {
                    // The section that just finished weighing is marked Complete at once;
                    // Scale_OnMiddleDischargeComplete later tests this state to decide whether to
                    // discharge it.
                    Scale.MeasuringSection.SectionProductionEnum = SectionProductionEnum.Complete;

                    // The work order is matched by number against the section the scale is
                    // weighing, not against the event data.
                    WorkOrderModel sectionWorkOrder = listWorkOrders.Where(wps => wps.WorkOrderNo == Scale.MeasuringSection.WorkOrderNo).FirstOrDefault();
                    if (sectionWorkOrder != null && sectionWorkOrder.ScaleFormulaModels != null)
                    {
                        ScaleFormulaModel scaleFormulaModel = sectionWorkOrder.ScaleFormulaModels.Where(st => st.ScaleType == ScaleProperty.ScaleType).FirstOrDefault();
                        if (scaleFormulaModel != null && scaleFormulaModel.SectionFormulaModels != null)
                        {
                            // Among this scale's sections still InMeasurement, the one with the
                            // lowest Section is taken as the one just weighed. For example, with
                            // sections 1 and 2 InMeasurement and 3 WaitingMeasuring, section 1 is
                            // marked Complete. If none is InMeasurement, the rest of the method is
                            // skipped.
                            SectionFormulaModel sectionFormula = scaleFormulaModel.SectionFormulaModels.Where(scs => scs.SectionProductionEnum == SectionProductionEnum.InMeasurement).OrderBy(se => se.Section).FirstOrDefault();
                            if (sectionFormula != null)
                            {
                                sectionFormula.SectionProductionEnum = SectionProductionEnum.Complete;
                                // A middle-bucket scale cannot mark the section ready here; its
                                // material still has to pass through the middle bucket, and
                                // readiness is set in CustomMachine_OnCheckComplete.
                                if (Scale.ScaleProperty.IsMiddleScale)
                                {
                                    // Discharge starts now only when a section is held in the
                                    // middle bucket with state WaitingMeasuring. Otherwise
                                    // discharge is started later, from
                                    // Scale_OnMiddleDischargeComplete.
                                    if (Scale.StaySection != null&& Scale.StaySection.SectionProductionEnum ==  SectionProductionEnum.WaitingMeasuring)
                                    {
                                        Scale.DischargeRun();
                                    }

                                }
                                else
                                {
                                    // Without a middle bucket, a finished weighing is ready for
                                    // the station at once, so this scale's entry in the section's
                                    // discharge list is flagged KeepReady.
                                    if (sectionWorkOrder.SectionDischarges != null)
                                    {
                                        SectionDischargeModel sectionDischarge = sectionWorkOrder.SectionDischarges.Where(s => s.Section == sectionFormula.Section).FirstOrDefault();
                                        if (sectionDischarge != null && sectionDischarge.ScaleDischarges != null)
                                        {
                                            foreach (ScaleDischargeModel sd in sectionDischarge.ScaleDischarges)
                                            {
                                                // Only entries for the reporting scale are flagged;
                                                // other scales sharing the section keep their own
                                                // readiness.
                                                if (sd.ScaleType == ScaleProperty.ScaleType)
                                                {
                                                    sd.KeepReady = true;
                                                    arrLog = new ArrayList();
                                                    arrLog.Add(string.Format("计量完成，不存在中间桶磅秤{3} 工单号{0},批次{1}，段{2}备妥", sectionDischarge.WorkOrderNo, sectionDischarge.CurrentBatch, sectionDischarge.Section,ScaleProperty.ScaleType.ToString()));
                                                    Common.Log.GetIns().WriteReadmeLog(arrLog, LogType.PLCBusiness, "Station");

                                                }

                                            }
                                        }

                                    }

                                    // This runs even when no discharge entry matched, so the
                                    // station readiness check is always re-run after a non-middle
                                    // scale finishes a section.
                                    HostScaleReadyJudge();

                                }


                            }
                        }
                    }

                }
                else
                {
                    arrLog = new ArrayList();
                    arrLog.Add("未查询到当前磅秤信息或正在计量的工单 CustomMachine_OnReceiveData");
                    Common.Log.GetIns().WriteReadmeLog(arrLog, LogType.PLCBusiness, ScaleProperty.ScaleType.ToString());
                }
            }
            catch (Exception Ex)
            {
                // Any exception, including one from a null model met deeper in the chain, ends the
                // handler here after logging. Changes already made above are not rolled back.
                Common.Log.GetIns().WriteErrorLog(Ex, LogType.Application);
            }
        }


        /// <summary>
        /// 磅秤进料翻板完成事件 有排料位置信号为排料，无则结束
        /// </summary>
        private void CustomMachine_OnDischargeFlagComplete(ScaleAttribute ScaleProperty)
        {
            try
            {
                // There is no null check on the lookup. An unknown ScaleType throws here and is
                // only logged by the catch below.
                ScaleEx Scale = HostScales.Where(sp => sp != null && sp.ScaleProperty.ScaleType == ScaleProperty.ScaleType).FirstOrDefault();
                // A middle-bucket scale first empties into its middle bucket (MiddleDischargeRun);
                // any other scale discharges directly (DischargeRun).
                if (Scale.ScaleProperty.IsMiddleScale)
                {
                    Scale.MiddleDischargeRun();
                }
                else
                {
                    Scale.DischargeRun();
                }

            }
            catch (Exception Ex)
            {
                Log.GetIns().WriteErrorLog(Ex, LogType.Application);
            }
        }


        /// <summary>
        /// 磅秤排料完成
        /// </summary>
        private void Scale_OnDischargeComplete(ScaleAttribute ScaleProperty)
        {
            try
            {
                arrLog = new ArrayList();
                arrLog.Add("计量磅秤排料完成");
                Common.Log.GetIns().WriteReadmeLog(arrLog, LogType.PLCBusiness, ScaleProperty.ScaleType.ToString());


                // Same lookup and guard as in Scale_OnReceiveData. The discharge is tied to the
                // section currently in MeasuringSection.
                ScaleEx Scale = HostScales.Where(sp => sp != null && sp.ScaleProperty.ScaleType == ScaleProperty.ScaleType).FirstOrDefault();
                if (Scale != null && Scale.MeasuringSection != null && !string.IsNullOrWhiteSpace(Scale.MeasuringSection.WorkOrderNo))
                {

                    WorkOrderModel sectionWorkOrder = listWorkOrders.Where(wps => wps.WorkOrderNo == Scale.MeasuringSection.WorkOrderNo).FirstOrDefault();

                    if (sectionWorkOrder != null && sectionWorkOrder.SectionDischarges != null)
                    {
                        // The section is read from MeasuringSection here, before Dispose is called
                        // on it further down, so this lookup must stay ahead of that call.
                        SectionDischargeModel sectionDischarge = sectionWorkOrder.SectionDischarges.Where(s => s.Section == Scale.MeasuringSection.Section).FirstOrDefault();
                        if (sectionDischarge != null && sectionDischarge.ScaleDischarges != null)
                        {
                            foreach (ScaleDischargeModel sd in sectionDischarge.ScaleDischarges)
                            {
                                // Only this scale's entry is flagged DischargeComplete;
                                // HostScaleSectionDischargeCompleteJudge decides whether the whole
                                // section or order is done.
                                if (sd.ScaleType == ScaleProperty.ScaleType)
                                    sd.DischargeComplete = true;
                            }
                        }
                    }
 
                    // MeasuringSection is disposed before the next-batch logic, which reads only
                    // the formula models and not the disposed section.
                    Scale.MeasuringSection.Dispose();
                    if (sectionWorkOrder != null && sectionWorkOrder.ScaleFormulaModels != null)
                    {
                        ScaleFormulaModel scaleFormulaModel = sectionWorkOrder.ScaleFormulaModels.Where(st => st.ScaleType == ScaleProperty.ScaleType).FirstOrDefault();
                        if (scaleFormulaModel != null && scaleFormulaModel.SectionFormulaModels != null)
                        {
                            // All sections count as done when the number of Complete sections
                            // equals the list size. An empty list gives 0 == 0 and is also treated
                            // as done.
                            if (scaleFormulaModel.SectionFormulaModels.Count(scs => scs.SectionProductionEnum == SectionProductionEnum.Complete) == scaleFormulaModel.SectionFormulaModels.Count)
                            {
                                arrLog = new ArrayList();
                                arrLog.Add("所有段计量完成");
                                Common.Log.GetIns().WriteReadmeLog(arrLog, LogType.PLCBusiness, ScaleProperty.ScaleType.ToString());
                                // The batch advances here only when the machine has exactly one
                                // line and continuous batching is on; other setups stop after the
                                // current batch.
                                if (MachineAttribute.Lines != null && MachineAttribute.Lines.Count()==1 && MachineAttribute.IsContinuousBatch)
                                {
                                    arrLog = new ArrayList();
                                    arrLog.Add("当前为连续生产");
                                    Common.Log.GetIns().WriteReadmeLog(arrLog, LogType.PLCBusiness, ScaleProperty.ScaleType.ToString());
                                    // Example: with CurrentBatch 2 and Batch 5, CurrentBatch
                                    // becomes 3 and every section goes back to WaitingMeasuring.
                                    // With CurrentBatch 5 and Batch 5, nothing is reset and
                                    // weighing does not restart below.
                                    if (scaleFormulaModel.CurrentBatch < scaleFormulaModel.Batch)
                                    {
                                        scaleFormulaModel.CurrentBatch += 1;
                                        arrLog = new ArrayList();
                                        arrLog.Add(string.Format("磅秤批次加 1 ,当前批次{0}",scaleFormulaModel.CurrentBatch));
                                        arrLog.Add("段计量状态修改为等待计量中");
                                        Common.Log.GetIns().WriteReadmeLog(arrLog, LogType.PLCBusiness, ScaleProperty.ScaleType.ToString());
                                        scaleFormulaModel.SectionFormulaModels.ForEach(scs => scs.SectionProductionEnum = SectionProductionEnum.WaitingMeasuring);
                                    }
                                }

                            }

                            // This test sees both sections reset just above and sections still
                            // waiting from the current batch, so weighing restarts whenever any
                            // section is left.
                            if (scaleFormulaModel.SectionFormulaModels.Count(scs => scs.SectionProductionEnum == SectionProductionEnum.WaitingMeasuring) > 0)
                            {
                                arrLog = new ArrayList();
                                arrLog.Add("有待计量的段，执行写入计量旗标");
                                Common.Log.GetIns().WriteReadmeLog(arrLog, LogType.PLCBusiness, ScaleProperty.ScaleType.ToString());
                                Scale.MeasurementStart(1);
                            }
                        }
                    }
                    //工单排料完成判断
                    HostScaleSectionDischargeCompleteJudge();

                }
                else
                {
                    arrLog = new ArrayList();
                    arrLog.Add("未查询到当前磅秤信息或正在计量的工单 CustomMachine_OnDischargeComplete");
                    Common.Log.GetIns().WriteReadmeLog(arrLog, LogType.PLCBusiness, ScaleProperty.ScaleType.ToString());
                }
            }
            catch (Exception Ex)
            {
                Common.Log.GetIns().WriteErrorLog(Ex, LogType.Application);
            }
        }

        /// <summary>
        ///  检重完成
        /// </summary>
        private void CustomMachine_OnCheckComplete(ScaleAttribute ScaleProperty)
        {
            try
            {
                arrLog = new ArrayList();
                arrLog.Add("检重完成");
                Common.Log.GetIns().WriteReadmeLog(arrLog, LogType.PLCBusiness, ScaleProperty.ScaleType.ToString());

                // Check-weigh completion follows the same scale and work-order guard as the other
                // handlers.
                ScaleEx Scale = HostScales.Where(sp => sp != null && sp.ScaleProperty.ScaleType == ScaleProperty.ScaleType).FirstOrDefault();
                if (Scale != null && Scale.MeasuringSection != null && !string.IsNullOrWhiteSpace(Scale.MeasuringSection.WorkOrderNo))
                {
                    WorkOrderModel sectionWorkOrder = listWorkOrders.Where(wps => wps.WorkOrderNo == Scale.MeasuringSection.WorkOrderNo).FirstOrDefault();

                    #region 修改段备妥
                    // After a check weigh, this scale's entry for the section is flagged
                    // KeepReady, the same flag Scale_OnReceiveData sets for scales without a
                    // middle bucket.
                    if (sectionWorkOrder != null && sectionWorkOrder.SectionDischarges != null)
                    {
                        SectionDischargeModel sectionDischargeModel = sectionWorkOrder.SectionDischarges.Where(s => s.Section == Scale.MeasuringSection.Section).FirstOrDefault();
                        if (sectionDischargeModel != null && sectionDischargeModel.ScaleDischarges != null)
                        {
                            foreach (ScaleDischargeModel scaleDischargeModel in sectionDischargeModel.ScaleDischarges)
                            {
                                if (scaleDischargeModel.ScaleType == ScaleProperty.ScaleType)
                                {
                                    scaleDischargeModel.KeepReady = true;
                                    arrLog = new ArrayList();
                                    arrLog.Add(string.Format("检重完成，磅秤{3} 工单号{0},批次{1}，段{2}备妥", sectionDischargeModel.WorkOrderNo, sectionDischargeModel.CurrentBatch, sectionDischargeModel.Section, ScaleProperty.ScaleType.ToString()));
                                    Common.Log.GetIns().WriteReadmeLog(arrLog, LogType.PLCBusiness, "Station");
                                }

                            }
                        }

                    }


                    #endregion

 
                    // The weighed section is deep-copied into StaySection before MeasuringSection
                    // is disposed, so the section keeps a record while its material waits for the
                    // middle-bucket discharge.
                    Scale.StaySection = XMLConvert.DeepCopy(Scale.MeasuringSection);
                    // Only the copy is set to Complete. A StaySection in this state does not meet
                    // the WaitingMeasuring test in Scale_OnReceiveData.
                    Scale.StaySection.SectionProductionEnum = SectionProductionEnum.Complete;
                    // Dispose is called only after the copy is taken; reversing these two lines
                    // would copy a disposed section.
                    Scale.MeasuringSection.Dispose();
                    //工位备妥判断
                    HostScaleReadyJudge();

                    // The batch-advance rules match Scale_OnDischargeComplete, except that this
                    // path checks only IsContinuousBatch and not the single-line condition.
                    if (sectionWorkOrder != null && sectionWorkOrder.ScaleFormulaModels != null)
                    {
                        ScaleFormulaModel scaleFormulaModel = sectionWorkOrder.ScaleFormulaModels.Where(st => st.ScaleType == ScaleProperty.ScaleType).FirstOrDefault();
                        if (scaleFormulaModel != null && scaleFormulaModel.SectionFormulaModels != null)
                        {
                            // An empty section list also passes this equality (0 == 0).
                            if (scaleFormulaModel.SectionFormulaModels.Count(scs => scs.SectionProductionEnum == SectionProductionEnum.Complete) == scaleFormulaModel.SectionFormulaModels.Count)
                            {
                                if (MachineAttribute.IsContinuousBatch)
                                {
                                    if (scaleFormulaModel.CurrentBatch < scaleFormulaModel.Batch)
                                    {
                                        scaleFormulaModel.CurrentBatch += 1;
                                        scaleFormulaModel.SectionFormulaModels.ForEach(scs => scs.SectionProductionEnum = SectionProductionEnum.WaitingMeasuring);
                                    }

                                }

                            }

                            // MeasurementStart(1) begins weighing the next waiting section while
                            // the previous one sits in the middle bucket.
                            if (scaleFormulaModel.SectionFormulaModels.Count(scs => scs.SectionProductionEnum == SectionProductionEnum.WaitingMeasuring) > 0)
                            {
                                Scale.MeasurementStart(1);
                            }
                        }
                    }


                }
                else
                {
                    arrLog = new ArrayList();
                    arrLog.Add("未查询到当前磅秤信息或正在计量的工单 CustomMachine_OnCheckComplete");
                    Common.Log.GetIns().WriteReadmeLog(arrLog, LogType.PLCBusiness, ScaleProperty.ScaleType.ToString());
                }

            }
            catch (Exception Ex)
            {
                Common.Log.GetIns().WriteErrorLog(Ex, LogType.Application);
            }
        }

        /// <summary>
        /// 磅秤中桶排料完成事件
        /// </summary>
        private void Scale_OnMiddleDischargeComplete(ScaleAttribute ScaleProperty)
        {
            try
            {
                ScaleEx Scale = HostScales.Where(sp => sp != null && sp.ScaleProperty.ScaleType == ScaleProperty.ScaleType).FirstOrDefault();
                if (Scale != null)
                {
                    // The finished discharge belongs to the held StaySection, not to
                    // MeasuringSection, so the work order and section are taken from StaySection.
                    if (Scale.StaySection != null && !string.IsNullOrWhiteSpace(Scale.StaySection.WorkOrderNo))
                    {

                        WorkOrderModel sectionWorkOrder = listWorkOrders.Where(wps => wps.WorkOrderNo == Scale.StaySection.WorkOrderNo).FirstOrDefault();

                        if (sectionWorkOrder != null && sectionWorkOrder.SectionDischarges != null)
                        {
                            SectionDischargeModel sectionDischarge = sectionWorkOrder.SectionDischarges.Where(s => s.Section == Scale.StaySection.Section).FirstOrDefault();
                            if (sectionDischarge != null && sectionDischarge.ScaleDischarges != null)
                            {
                                foreach (ScaleDischargeModel sd in sectionDischarge.ScaleDischarges)
                                {
                                    if (sd.ScaleType == ScaleProperty.ScaleType)
                                    {
                                        arrLog = new ArrayList();
                                        arrLog.Add("修改排料状态为排料完成");
                                        Common.Log.GetIns().WriteReadmeLog(arrLog, LogType.PLCBusiness, ScaleProperty.ScaleType.ToString());
                                        sd.DischargeComplete = true;
                                    }

                                }
                            }

                        }

                        // StaySection is disposed here, and only when it had a work order; the
                        // judge call below runs either way.
                        Scale.StaySection.Dispose();

                    }
                    //工单排料完成判断
                    HostScaleSectionDischargeCompleteJudge();

                    // A section that finished weighing while the middle bucket was full, set
                    // Complete in Scale_OnReceiveData, is discharged now that the bucket is empty.
                    if (Scale.MeasuringSection != null && !string.IsNullOrWhiteSpace(Scale.MeasuringSection.WorkOrderNo)&&Scale.MeasuringSection.SectionProductionEnum == SectionProductionEnum.Complete)
                    {
                        Scale.DischargeRun();
                    }

 
                }
            }
            catch (Exception Ex)
            {
                Common.Log.GetIns().WriteErrorLog(Ex, LogType.Application);
            }
        }
        #endregion

        #region 制造方法 主 run()
        /// <summary>
        /// 系統启动，运行.主机必须实现的方法
        /// </summary>
        public virtual void SystemRunning()
        {
            try
            {
                // Startup acts only when exactly one line is configured.
                if (MachineAttribute.Lines != null && MachineAttribute.Lines.Count() > 1)
                {
                }
                else if (MachineAttribute.Lines != null && MachineAttribute.Lines.Count() == 1)
                {
                    // With no work orders loaded, nothing is started.
                    if (listWorkOrders.Count > 0)
                    {
                        // Only the first order's number is reported through
                        // OnUpdateWorkOrderState, but every loaded order is set to InProduction on
                        // the next line.
                        OnUpdateWorkOrderState(listWorkOrders[0].WorkOrderNo, 2);
                        // The states must be set before RefreshCurrentBatchFormula, which looks
                        // for an InProduction order.
                        listWorkOrders.ForEach(ps => ps.WorkOrderProductionEnum = WorkOrderProductionEnum.InProduction);
                        //物料流入流出配方更新
                        RefreshCurrentBatchFormula();
                        // Weighing starts only after the formula view has been rebuilt.
                        WeighRun();
                    }


                }
            }
            catch (Exception Ex)
            {
                Common.Log.GetIns().WriteErrorLog(Ex, LogType.Application);
            }
        }

        protected void RefreshCurrentBatchFormula()
        {
            try
            {
                // The detail list is cleared first, so if no order qualifies below,
                // CurrentWorkOrder keeps its old header fields but has an empty material list.
                CurrentWorkOrder.FormulaDetailModels.Clear();
                WorkOrderModel InProductionWorkOrder = listWorkOrders.Where(wps => wps.WorkOrderProductionEnum == WorkOrderProductionEnum.InProduction).FirstOrDefault();

                // An order qualifies only if at least one scale formula has a ScaleType after
                // RubberScale in the enum order. An order with only a rubber-scale formula is
                // skipped.
                if (InProductionWorkOrder != null && InProductionWorkOrder.ScaleFormulaModels != null&& InProductionWorkOrder.ScaleFormulaModels.Count(ft=>ft.ScaleType > ScaleTypeEnum.RubberScale)>0)
                {
                    CurrentWorkOrder.WorkOrderNo = InProductionWorkOrder.WorkOrderNo;
                    CurrentWorkOrder.FormulaNo = InProductionWorkOrder.FormulaNo;
                    CurrentWorkOrder.FormulaName = InProductionWorkOrder.FormulaName;
                    CurrentWorkOrder.Batch = InProductionWorkOrder.Batch;
                    CurrentWorkOrder.CurrentBatch = InProductionWorkOrder.CurrentBatch;
                    CurrentWorkOrder.LineNo = InProductionWorkOrder.LineNo;
                    // SectionDischarges is assigned directly from the order, while the formula
                    // details below are rebuilt as new objects.
                    CurrentWorkOrder.SectionDischarges = InProductionWorkOrder.SectionDischarges;
                    // This holds the rubber scale's batch counter. It stays 0 if the order has no
                    // rubber-scale formula, but it is only compared when one exists.
                    int RubberCurrentBatch = 0;
                    foreach (ScaleFormulaModel scaleFormula in InProductionWorkOrder.ScaleFormulaModels)
                    {
                        // Rubber-scale formulas add no rows; every other scale's sections are
                        // flattened into one list.
                        if (scaleFormula.ScaleType != ScaleTypeEnum.RubberScale && scaleFormula.SectionFormulaModels != null)
                        {
                            foreach (SectionFormulaModel sectionFormula in scaleFormula.SectionFormulaModels)
                            {
                                if (sectionFormula.FormulaDetailModels != null)
                                {
                                    foreach (FormulaDetailModel fd in sectionFormula.FormulaDetailModels)
                                    {
                                        // Each row takes the order's CurrentBatch rather than the
                                        // scale formula's own counter, and ScaleNo is the numeric
                                        // value of ScaleType.
                                        CurrentWorkOrder.FormulaDetailModels.Add(new FormulaDetailModel() { Sequence = fd.Sequence, WorkOrderNo = InProductionWorkOrder.WorkOrderNo, CurrentBatch = InProductionWorkOrder.CurrentBatch, ScaleNo = (int)scaleFormula.ScaleType, Section = sectionFormula.Section, MaterialNo = fd.MaterialNo, MaterialName = fd.MaterialName, SetValue = fd.SetValue });

                                    }

                                }
                            }
                        }
                        


                        // If several rubber-scale formulas exist, the last one read sets
                        // RubberCurrentBatch.
                        if (scaleFormula.ScaleType == ScaleTypeEnum.RubberScale)
                        {
                            RubberCurrentBatch = scaleFormula.CurrentBatch;
                        }
                    }
                    // The batch-change event fires only when a rubber scale exists and its counter
                    // lags the order's. Example: rubber CurrentBatch 1 and order CurrentBatch 2
                    // raise OnWorkOrderBatchChange with batch 2; equal counters raise nothing.
                    if (InProductionWorkOrder.ScaleFormulaModels.Count(ft=>ft.ScaleType== ScaleTypeEnum.RubberScale) > 0)
                    {
                        if (RubberCurrentBatch < InProductionWorkOrder.CurrentBatch)
                        {
                            OnWorkOrderBatchChange(InProductionWorkOrder.WorkOrderNo, InProductionWorkOrder.CurrentBatch, true);
                        }
                    }

                    // The schedule update runs only when a qualifying order was found, after the
                    // formula rows and the batch event.
                    UpdateWorkOrderSchedule();

                }
            }
            catch (Exception Ex)
            {
                Common.Log.GetIns().WriteErrorLog(Ex, LogType.Application);
            }
        }
        #endregion

     

    }

}
