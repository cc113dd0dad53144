/*
 * Drives the discharge cycle of a work order's sections on the host scales, plus system start,
 * language change and the A_Call PLC handshake. HostScaleSectionDischargeCompleteJudge takes the
 * first in-production work order and marks its discharging section Complete once every scale
 * reports discharge complete. It then resets those scales, calls HostScaleReadyJudge, and hands
 * off either to RemoteDischargeJudge (remote mode) or to HostScaleALLSectionDischargeComplete.
 * That last method either resets all sections and advances CurrentBatch, restarting weighing
 * through WeighRun, or ends the work order, which removes it from listWorkOrders.
 * ButtonDischargeJudge, MeteringJudge and DischargingJudge read the same shared listWorkOrders and
 * HostScales state, and every method logs and swallows its own exceptions.
 */
using Common;
using ControllerLib.Business.Convert;
using ControllerLib.Business.Enum;
using ControllerLib.Business.Event;
using ControllerLib.Business.Model;
using ControllerLib.Business.Scales;
using ControllerModel;
using Opc.Ua.Reference.Client;
using Opc.Ua.Reference.Client.Device;
using Opc.Ua.Reference.Client.Handshake;
using System;
using System.Collections;
using System.ComponentModel;
using System.Linq;
using System.Runtime.Remoting.Messaging;
using System.Security.Policy;
using System.Windows.Threading;


namespace ControllerLib.Business.Component
{
    /// <summary>
    /// 定制的机组
    /// </summary>
    public partial class CustomMachine
    {
        /// <summary>
        /// 主控秤判断
        /// </summary>
        private void HostScaleSectionDischargeCompleteJudge()
        {
            // Any exception is logged and swallowed, so the caller sees no error and the section,
            // scale and batch state may be left partly updated.
            try
            {
                //执行中的工单
                WorkOrderModel workOrderModel = listWorkOrders.Where(wps => wps.WorkOrderProductionEnum == WorkOrderProductionEnum.InProduction).FirstOrDefault();
                // Only the first work order found in the InProduction state is judged; if there is
                // none, or it has no sections, nothing happens.
                if (workOrderModel != null)
                {
                    if (workOrderModel.SectionDischarges != null)
                    {
                        //日志
                        arrLog = new ArrayList();
                        // This snapshot of every section is written before anything changes.
                        // arrLog is a shared field that each new ArrayList replaces, so a batch of
                        // log lines must be built and written before the next assignment.
                        arrLog.Add("所有排料段状态_Start");
                        foreach (var item in workOrderModel.SectionDischarges)
                        {
                            arrLog.Add(string.Format("工单号{0},批次{1}，当前排料段{2}", item.WorkOrderNo, item.CurrentBatch, item.Section));
                            arrLog.Add(string.Format("段排料状态{0}", item.SectionDischargeStatus.ToString()));
                            // Scale types, ready flags and discharge flags are each joined in
                            // ScaleDischarges order, so the n-th entry of each logged list belongs
                            // to the same scale.
                            arrLog.Add(string.Format("磅秤{0}", string.Join(",", item.ScaleDischarges.Select(sn => sn.ScaleType.ToString()))));
                            arrLog.Add(string.Format("备妥{0}", string.Join(",", item.ScaleDischarges.Select(sn => sn.KeepReady).ToList())));
                            arrLog.Add(string.Format("排料{0}", string.Join(",", item.ScaleDischarges.Select(sn => sn.DischargeComplete).ToList())));
                        }
                        Log.GetIns().WriteReadmeLog(arrLog, Log.LogType.Runtime, "Station");
                        //获取正在进行排料的段   如果排料完成 自动修改状态
                        SectionDischargeModel sectionDischargeModel = workOrderModel.SectionDischarges.Where(s => s.SectionDischargeStatus == SectionDischargeEnum.Discharging).FirstOrDefault();
                        // Only the first section in the Discharging state is judged, and a section
                        // whose ScaleDischarges is null is skipped. Sections are therefore
                        // expected to discharge one at a time.
                        if (sectionDischargeModel != null && sectionDischargeModel.ScaleDischarges != null)
                        {
                            arrLog = new ArrayList();
                            arrLog.Add("段排料完成判断");
                            arrLog.Add(string.Format("工单号{0},批次{1}，当前排料段{2}", sectionDischargeModel.WorkOrderNo, sectionDischargeModel.CurrentBatch, sectionDischargeModel.Section));
                            arrLog.Add(string.Format("段排料状态{0}", sectionDischargeModel.SectionDischargeStatus.ToString()));
                            arrLog.Add(string.Format("磅秤{0}", string.Join(",", sectionDischargeModel.ScaleDischarges.Select(sn => sn.ScaleType.ToString()))));
                            arrLog.Add(string.Format("备妥{0}", string.Join(",", sectionDischargeModel.ScaleDischarges.Select(sn => sn.KeepReady).ToList())));
                            arrLog.Add(string.Format("排料{0}", string.Join(",", sectionDischargeModel.ScaleDischarges.Select(sn => sn.DischargeComplete).ToList())));
                            Log.GetIns().WriteReadmeLog(arrLog, Log.LogType.Runtime, "Station");
                            //所有磅秤均已排料完成
                            if (sectionDischargeModel.ScaleDischarges.Count(kr => !kr.DischargeComplete) == 0)
                            {
                                // The section counts as complete when no scale reports
                                // DischargeComplete false. An empty ScaleDischarges list also
                                // gives a count of zero, so such a section is marked Complete on
                                // the first pass.
                                arrLog = new ArrayList();
                                arrLog.Add("修改为排料完成");
                                Log.GetIns().WriteReadmeLog(arrLog, Log.LogType.Runtime, "Station");
                                // The status must change before the follow-up calls.
                                // HostScaleALLSectionDischargeComplete counts WaitingDischarge and
                                // Discharging sections, and it only sees zero when this last
                                // section is no longer Discharging.
                                sectionDischargeModel.SectionDischargeStatus = SectionDischargeEnum.Complete;
                                //如果当前段排料状态排料完成，远控呼叫标识修改为false
                                sectionDischargeModel.RemoteCall = false;

                                //自动修改磅秤状态为等待接收，用于下一段备妥进行初始化该值
                                foreach (ScaleDischargeModel itemSec in sectionDischargeModel.ScaleDischarges)
                                {
                                    // The scale entries stay in ScaleDischarges after Dispose.
                                    // They are read again, for logging and readiness checks, when
                                    // the next batch or section uses them.
                                    itemSec.Dispose();
                                }
                                //排料段完成执行备妥判断
                                HostScaleReadyJudge();
                                //排料段完成后执行呼叫判断
                                if (SystemState.Remote)
                                {
                                    // In remote mode, completion is routed to the machine line's
                                    // A_ or B_DischargeComplete, and the batch and work-order
                                    // bookkeeping below is not run from here. In local mode that
                                    // bookkeeping runs directly.
                                    RemoteDischargeJudge(workOrderModel);
                                }
                                else
                                {
                                    HostScaleALLSectionDischargeComplete(workOrderModel);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, Log.LogType.System);
            }
        }

        /// <summary>
        /// 远控判断
        /// </summary>
        /// <param name="workOrderModel"></param>
        private void RemoteDischargeJudge(WorkOrderModel workOrderModel)
        {
            // Maps the work order's LineNo to the machine's configured lines: Lines[0] leads to
            // A_DischargeComplete and Lines[1] to B_DischargeComplete. For example, with Lines
            // {"L1","L2"} and LineNo "L2", B is called. A null or empty Lines, a LineNo that
            // matches neither entry, or a third line calls nothing.
            try
            {
                //找到当前工单对应的机组 
                if (MachineAttribute.Lines != null && MachineAttribute.Lines.Count() == 1)
                {
                    if (workOrderModel.LineNo == MachineAttribute.Lines[0])
                    {
                        A_DischargeComplete();
                    }
                }
                else if (MachineAttribute.Lines != null && MachineAttribute.Lines.Count() > 1)
                {
                    if (workOrderModel.LineNo == MachineAttribute.Lines[0])
                    {
                        A_DischargeComplete();
                    }
                    else if (workOrderModel.LineNo == MachineAttribute.Lines[1])
                    {
                        B_DischargeComplete();
                    }
                }
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, Log.LogType.System);
            }
        }

        /// <summary>
        /// 主控秤所有排料段排料完成
        /// </summary>
        /// <param name="workOrderModel"></param>
        private void HostScaleALLSectionDischargeComplete(WorkOrderModel workOrderModel)
        {
            try
            {
                // Runs only when no section is WaitingDischarge or Discharging. For example,
                // sections Complete, Complete, WaitingDischarge give a count of 1, so nothing
                // happens until the third section is readied and discharged. SectionDischarges is
                // not null-checked here because the caller has already checked it.
                if (workOrderModel.SectionDischarges.Count(kr => kr.SectionDischargeStatus == SectionDischargeEnum.WaitingDischarge || kr.SectionDischargeStatus == SectionDischargeEnum.Discharging) == 0)
                {
                    //取消呼叫状态
                    if (MachineAttribute.Lines.Count() > 1)
                    {
                        //取消呼叫状态
                        workOrderModel.Call = false;
                        //修改工单生产状态
                        workOrderModel.WorkOrderProductionEnum = WorkOrderProductionEnum.WaitProduction;
                        // On a multi-line machine the finished order gives up its slot: Call is
                        // cleared, it goes back to WaitProduction, and CurrentWorkOrder is reset.
                        // Because it is no longer InProduction, the called-order selection at the
                        // end of the method can pick a different order, and this order is skipped
                        // because its Call is now false.
                        CurrentWorkOrder.Dispose();
                    }

                    //整个工单还未执行完成
                    //兼容权末情况下工单的总批次为1 执行完成这个批次后 要对排料段初始化等待呼叫 才可继续执行下一工单
                    if (workOrderModel.CurrentBatch < workOrderModel.TargetBatch)
                    {
                        //所有段的排料状态修改为等待排料
                        arrLog = new ArrayList();
                        // Batches remain. For example, with CurrentBatch 2 and TargetBatch 5,
                        // every section returns to WaitingDischarge and CurrentBatch becomes 3.
                        // With CurrentBatch 5 the else branch ends the order instead.
                        arrLog.Add("初始化所有排料段为等待排料");
                        foreach (SectionDischargeModel itemSec in workOrderModel.SectionDischarges)
                        {
                            // Putting every section back to WaitingDischarge lets
                            // ButtonDischargeJudge pick the first section in list order again for
                            // the new batch.
                            itemSec.SectionDischargeStatus = SectionDischargeEnum.WaitingDischarge;
                            //自动修改磅秤状态为等待接收，用于下一段备妥进行初始化该值
                            foreach (ScaleDischargeModel itemScale in itemSec.ScaleDischarges)
                            {
                                itemScale.Dispose();
                            }
                            // These lines log the state after the reset, and each section's own
                            // CurrentBatch is logged before the work order's CurrentBatch is
                            // incremented.
                            arrLog.Add(string.Format("工单号{0},批次{1}，当前排料段{2}", itemSec.WorkOrderNo, itemSec.CurrentBatch, itemSec.Section));
                            arrLog.Add(string.Format("段排料状态{0}", itemSec.SectionDischargeStatus.ToString()));
                            arrLog.Add(string.Format("磅秤{0}", string.Join(",", itemSec.ScaleDischarges.Select(sn => sn.ScaleType.ToString()))));
                            arrLog.Add(string.Format("备妥{0}", string.Join(",", itemSec.ScaleDischarges.Select(sn => sn.KeepReady).ToList())));
                            arrLog.Add(string.Format("排料{0}", string.Join(",", itemSec.ScaleDischarges.Select(sn => sn.DischargeComplete).ToList())));
                        }
                        Log.GetIns().WriteReadmeLog(arrLog, Log.LogType.Runtime, "Station");
                        //当前批次的执行
                        workOrderModel.CurrentBatch++;
                        // On a multi-line machine, each section formula takes Batch and
                        // CurrentBatch from its scale formula and is marked WaitingMeasuring;
                        // rubber-scale formulas are skipped. WeighRun is not called here; weighing
                        // restarts through the called-order selection at the end of the method.
                        if (MachineAttribute.Lines.Count() > 1)
                        {
                            foreach (ScaleFormulaModel itemScaleFormula in workOrderModel.ScaleFormulaModels.Where(st => st.ScaleType != ScaleTypeEnum.RubberScale))
                            {
                                if (itemScaleFormula.SectionFormulaModels != null)
                                {
                                    foreach (SectionFormulaModel itemSection in itemScaleFormula.SectionFormulaModels)
                                    {
                                        itemSection.Batch = itemScaleFormula.Batch;
                                        itemSection.CurrentBatch = itemScaleFormula.CurrentBatch;
                                        itemSection.SectionProductionEnum = SectionProductionEnum.WaitingMeasuring;
                                    }
                                }
                            }
                        }
                        else
                        {
                            // On a single-line machine the current batch formula is refreshed
                            // first. When IsContinuousBatch is true, neither the section-formula
                            // reset nor WeighRun runs in this method.
                            RefreshCurrentBatchFormula();
                            //修改为单机流程为断流执行
                            if (!MachineAttribute.IsContinuousBatch)
                            {
                                // Same section-formula reset as the multi-line branch. It is
                                // followed by WeighRun, which still finds this order because the
                                // single-line path never changed its InProduction state.
                                foreach (ScaleFormulaModel itemScaleFormula in workOrderModel.ScaleFormulaModels.Where(st => st.ScaleType != ScaleTypeEnum.RubberScale))
                                {
                                    if (itemScaleFormula.SectionFormulaModels != null)
                                    {
                                        foreach (SectionFormulaModel itemSection in itemScaleFormula.SectionFormulaModels)
                                        {
                                            itemSection.Batch = itemScaleFormula.Batch;
                                            itemSection.CurrentBatch = itemScaleFormula.CurrentBatch;
                                            itemSection.SectionProductionEnum = SectionProductionEnum.WaitingMeasuring;
                                        }
                                    }
                                }
                                //开始下一批次的执行
                                WeighRun();
                            }
                        }
                    }
                    else
                    {
                        //执行完成后清除当前工单公式
                        CurrentWorkOrder.FormulaDetailModels.Clear();
                        // The state passed on is 1 when TargetBatch is below Batch and 3
                        // otherwise. For example, Batch 10 with TargetBatch 6 gives 1, and
                        // TargetBatch 10 gives 3. WorkOrderEnd then removes the order from
                        // listWorkOrders.
                        if (!(workOrderModel.CurrentBatch < workOrderModel.TargetBatch))
                        {
                            //更新工单状态
                            OnUpdateWorkOrderState(workOrderModel.WorkOrderNo, (workOrderModel.TargetBatch < workOrderModel.Batch) ? 1 : 3);
                        }
                        //工单执行完成
                        WorkOrderEnd(true, workOrderModel.WorkOrderNo);
                    }
                    //单机执行完成后，至少要有一个工单生产 ,将工单状态修改为执行中
                    if (MachineAttribute.Lines.Count() > 1)
                    {
                        // This runs after both branches on multi-line machines: the first order
                        // with Call set becomes InProduction, its formula is refreshed and
                        // weighing starts. The state must be set before WeighRun, which looks up
                        // the InProduction order. If no order is called, no order is left in
                        // production.
                        WorkOrderModel workOrderModelWait = listWorkOrders.Where(wc => wc.Call).FirstOrDefault();
                        if (workOrderModelWait != null)
                        {
                            //修改工单生产状态
                            workOrderModelWait.WorkOrderProductionEnum = WorkOrderProductionEnum.InProduction;
                            //刷新当前生产公式信息
                            RefreshCurrentBatchFormula();
                            //查询当前工单的公式信息，确认第几盘
                            WeighRun();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, Log.LogType.System);
            }
        }
        /// <summary>
        /// 走呼叫的方式进入备妥
        /// </summary>
        /// <param name="LineNo">机组编号</param>
        /// <param name="IsDischarge">是否正在排料</param>
        /// <param name="RemoteCall">是否远程呼叫</param>
        protected bool ButtonDischargeJudge(string LineNo, bool IsDischarge = true, bool RemoteCall = false)
        {
            // Returns false unless the first work order with this LineNo is InProduction and has
            // sections. With IsDischarge true, it also needs no Discharging section and the first
            // WaitingDischarge section fully ready, and the result then comes from
            // HostReadyDischargeJudge. With IsDischarge false, it only reports whether that
            // section is fully ready.
            bool Result = false;
            try
            {
                // The lookup is by LineNo, not by state. If an earlier order for the same line is
                // still waiting, the result is false even when a later order for that line is in
                // production.
                WorkOrderModel workOrder = listWorkOrders.Where(wps => wps.LineNo == LineNo).FirstOrDefault();
                //执行中的工单
                if (workOrder != null && workOrder.WorkOrderProductionEnum == WorkOrderProductionEnum.InProduction && workOrder.SectionDischarges != null)
                {
                    //判断当前段的备妥是否已完成，完成后初始化其下一段的备妥
                    if (IsDischarge)
                    {
                        //执行中的上一段
                        if (workOrder.SectionDischarges.Count(s => s.SectionDischargeStatus == SectionDischargeEnum.Discharging) > 0)
                        {
                            // A section still discharging blocks readying the next one, which
                            // keeps at most one section in the Discharging state.
                            return false;
                        }
                        //等待排料的段
                        SectionDischargeModel sectionDischarge = workOrder.SectionDischarges.Where(s => s.SectionDischargeStatus == SectionDischargeEnum.WaitingDischarge).FirstOrDefault();
                        if (sectionDischarge != null && sectionDischarge.ScaleDischarges != null)
                        {
                            // All scales have KeepReady set; an empty ScaleDischarges list also
                            // passes this test.
                            if (sectionDischarge.ScaleDischarges.Count(kr => !kr.KeepReady) == 0)
                            {
                                //日志
                                arrLog = new ArrayList();
                                arrLog.Add("执行备妥判断");
                                arrLog.Add(string.Format("工单号{0},批次{1}，段{2}备妥", sectionDischarge.WorkOrderNo, sectionDischarge.CurrentBatch, sectionDischarge.Section));
                                arrLog.Add(string.Format("排料磅秤{0}", string.Join(",", sectionDischarge.ScaleDischarges.Select(sn => sn.ScaleType.ToString() + sn.KeepReady.ToString()))));
                                Log.GetIns().WriteReadmeLog(arrLog, Log.LogType.Runtime, "Station");
                                // Passes both the section's stored RemoteCall flag and the
                                // caller's RemoteCall, so the decision can depend on whether an
                                // earlier call on this section was remote.
                                Result = HostReadyDischargeJudge(sectionDischarge.RemoteCall, RemoteCall);
                            }
                            //本地执行不修改RemoteCall标识，保证一个工单运转周期内远控执行的都是本地执行是不进行备妥呼叫判断处理
                            if (RemoteCall)
                            {
                                // The flag is stored after the judgement, so
                                // HostReadyDischargeJudge saw its earlier value. It is stored even
                                // when not all scales are ready, is only ever set to true here,
                                // and is cleared when the section completes.
                                sectionDischarge.RemoteCall = RemoteCall;
                            }
                        }
                        else
                        {
                            //当前段的排料状态如果不存在或者其中为空默认为继续循环判断出还有呼叫的可能性
                            return Result = false;
                        }
                    }
                    else
                    {
                        //等待排料的段
                        SectionDischargeModel sectionDischarge = workOrder.SectionDischarges.Where(s => s.SectionDischargeStatus == SectionDischargeEnum.WaitingDischarge).FirstOrDefault();
                        if (sectionDischarge != null && sectionDischarge.ScaleDischarges != null)
                        {
                            if (sectionDischarge.ScaleDischarges.Count(kr => !kr.KeepReady) == 0)
                            {
                                // This branch has no side effects and does not check for
                                // Discharging sections; it only tests readiness of the first
                                // waiting section.
                                Result = true;
                            }
                        }
                        else
                        {
                            //当前段的排料状态如果不存在或者其中为空则不可备妥
                            return Result = false;
                        }
                    }
                }
                else
                {
                    //工单不存在或者公式不存在时不可备妥
                    return Result = false;
                }
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, Log.LogType.System);
                // Any exception makes the judgement fail with false, so the caller never proceeds
                // on an error.
                return false;
            }
            return Result;
        }
        /// <summary>
        /// 配料判断
        /// </summary>
        /// <returns></returns>
        private bool MeteringJudge()
        {
            // Reports metering in progress when any non-null host scale has at least one conduit
            // state value true. For example, two scales with values {false,false} and {false,true}
            // give a count of 1, so the result is true. A null HostScales or an exception gives
            // false.
            bool Result = false;
            try
            {
                if (HostScales != null)
                {
                    //磅秤的阀门打开则为配料中
                    int meteringScaleCount = HostScales.Count(se => se != null && se.ConduitStateValues.Any(v => v.Value));
                    if (meteringScaleCount > 0)
                    {
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, Log.LogType.System);
            }
            return Result;
        }

        /// <summary>
        /// 排料状态判断
        /// </summary>
        /// <returns></returns>
        private bool DischargingJudge(string LineNo)
        {
            // True only when the first work order with this LineNo is InProduction and has at
            // least one Discharging section. A missing order, a non-producing order, null sections
            // or an exception all give false.
            bool Result = false;
            try
            {
                //执行中的工单
                WorkOrderModel workOrderModel = listWorkOrders.Where(wps => wps.LineNo == LineNo).FirstOrDefault();
                if (workOrderModel != null && workOrderModel.WorkOrderProductionEnum == WorkOrderProductionEnum.InProduction && workOrderModel.SectionDischarges != null)
                {
                    //获取正在进行排料的段
                    int dischargingSectionCount = workOrderModel.SectionDischarges.Count(s => s.SectionDischargeStatus == SectionDischargeEnum.Discharging);
                    if (dischargingSectionCount > 0)
                    {
                        Result = true;
                    }
                    else
                    {
                        Result = false;
                    }
                }
                else
                {
                    Result = false;
                }
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, Log.LogType.System);
            }
            return Result;
        }

        /// <summary>
        /// 开始称重
        /// </summary>
        private void WeighRun()
        {
            // For the InProduction order, each scale formula with ScaleType ordered after
            // RubberScale receives the order's CurrentBatch and TargetBatch. Measurement is then
            // started on the host scale of the same type with argument 1. A formula with no
            // matching scale is skipped through the null-conditional call.
            try
            {
                //执行中的工单
                WorkOrderModel workOrderModel = listWorkOrders.Where(wps => wps.WorkOrderProductionEnum == WorkOrderProductionEnum.InProduction).FirstOrDefault();
                if (workOrderModel != null && workOrderModel.ScaleFormulaModels != null)
                {
                    foreach (ScaleFormulaModel ItemScaleFormula in workOrderModel.ScaleFormulaModels.Where(s => s.ScaleType > ScaleTypeEnum.RubberScale))
                    {
                        //当前执行工单当前批次
                        ItemScaleFormula.CurrentBatch = workOrderModel.CurrentBatch;
                        //当前执行工单总批次
                        ItemScaleFormula.Batch = workOrderModel.TargetBatch;
                        //获取磅秤
                        ScaleEx ItemScale = HostScales.Where(sp => sp != null && sp.ScaleProperty.ScaleType == ItemScaleFormula.ScaleType).FirstOrDefault();
                        //称量开始
                        ItemScale?.MeasurementStart(1);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, Log.LogType.System);
            }

        }


        /// <summary>
        /// 工单执行结束
        /// </summary>
        /// <param name="HostScale">是否是主控秤执行结束</param>
        public virtual void WorkOrderEnd(bool HostScale, string WorkOrderNo)
        {
            try
            {
                // Removes every queued order with this number, then raises the batch-change
                // notification with an empty number and batch 0.
                listWorkOrders.RemoveAll(w => w.WorkOrderNo == WorkOrderNo);
                OnWorkOrderBatchChange("", 0);
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, Log.LogType.System);
            }
        }

        /// <summary>
        /// 更改脱离批次--该方法为记录数据库用统计报表记录
        /// </summary>
        protected virtual void OnWorkOrderBatchChange(string WorkOrderNo, Int32 Batch, bool IsHost = true)
        {
            try
            {
                // Passes the number and batch to WorkOrderBatchChange subscribers. Exceptions
                // thrown by a subscriber are logged here and do not propagate into WorkOrderEnd.
                WorkOrderBatchChange?.Invoke(WorkOrderNo, Batch);
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, Log.LogType.System);
            }
        }

        /// <summary>
        /// 系统启动
        /// </summary>
        public void SystemStart()
        {
            // SystemState.Loading guards against a second start: it is set before the orders are
            // read and cleared again only when GetWorkOrder fails. After a successful start, or an
            // exception after the flag is set, it stays true and later calls only log.
            try
            {
                //日志
                arrLog = new ArrayList();
                arrLog.Add("执行系统启动前");
                Log.GetIns().WriteReadmeLog(arrLog, Log.LogType.Runtime, "Stations");
                if (!SystemState.Loading)
                {
                    //日志
                    arrLog = new ArrayList();
                    arrLog.Add("执行系统启动");
                    Log.GetIns().WriteReadmeLog(arrLog, Log.LogType.Runtime, "Stations");
                    //执行加载状态
                    SystemState.Loading = true;
                    //读取工单
                    if (GetWorkOrder(MachineAttribute.Lines, true))
                    {
                        //系统启动--进入备妥
                        //日志
                        arrLog = new ArrayList();
                        arrLog.Add("Ready方法执行前");
                        Log.GetIns().WriteReadmeLog(arrLog, Log.LogType.Runtime, "Stations");
                        // Ready(true) runs only after the work orders for all machine lines have
                        // been read successfully.
                        Ready(true);
                        //日志
                        arrLog = new ArrayList();
                        arrLog.Add("Ready方法执行后");
                        Log.GetIns().WriteReadmeLog(arrLog, Log.LogType.Runtime, "Stations");
                    }
                    else
                    {
                        //日志
                        arrLog = new ArrayList();
                        arrLog.Add("系统启动失败");
                        Log.GetIns().WriteReadmeLog(arrLog, Log.LogType.Runtime, "Stations");
                        //启动失败
                        SystemState.Loading = false;
                    }
                }
                else
                {
                    //日志
                    arrLog = new ArrayList();
                    arrLog.Add("未执行系统启动");
                    Log.GetIns().WriteReadmeLog(arrLog, Log.LogType.Runtime, "Stations");
                }
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, Log.LogType.System);
            }
        }
        /// <summary>
        /// 切换语言环境
        /// </summary>
        public virtual void ChangeLanguage()
        {
            try
            {
                // With no alarm message object, switching language does nothing here.
                if (AlarmMsg != null)
                {
                    AlarmMsg.ChangeLanguage();
                }
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, Log.LogType.System);
            }
        }

        /// <summary>
        /// 加载PLC握手信号
        /// </summary>
        void InitLoadHandshakeACALL()
        {
            // MachineOpcServer and MachineOpcuaSession must already be set; otherwise the
            // exception is logged and PLCRequestHandshakeA_Call is left unchanged. The ZJ
            // communication type gets its own handshake class, and both classes bind to the server
            // group named "A_Call", receiving null when no such group exists.
            try
            {
                //兼容自定义轧挤
                if (MachineOpcServer.CommType == OPCServerCommTypeEnum.ZJ)
                {
                    PLCRequestHandshakeA_Call = new ZJPLCRepuestHandshake(MachineOpcuaSession, MachineOpcServer.Groups.Where(n => n.Name == "A_Call").FirstOrDefault());
                }
                else
                {
                PLCRequestHandshakeA_Call = new PLCRepuestHandshake(MachineOpcuaSession, MachineOpcServer.Groups.Where(n => n.Name == "A_Call").FirstOrDefault());
                }
                // All four handshake events are subscribed on the newly created object, so the
                // handlers follow whichever handshake instance was built last.
                PLCRequestHandshakeA_Call.DeviceActionComplete += PLCRequestHandshakeA_Call_DeviceActionComplete;
                PLCRequestHandshakeA_Call.ReceiveONComplete += PLCRequestHandshakeA_Call_ReceiveONComplete;
                PLCRequestHandshakeA_Call.RequestOFFComplete += PLCRequestHandshakeA_Call_RequestOFFComplete;
                PLCRequestHandshakeA_Call.ReceiveOFFComplete += PLCRequestHandshakeA_Call_ReceiveOFFComplete;
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, Log.LogType.System);
            }
        }

        /// <summary>
        /// 写入成功后执行对方呼叫信号处理
        /// </summary>
        /// <param name="ActionEventArgs"></param>
        /// <param name="requestHandle"></param>
        private void PLCRequestHandshakeA_Call_DeviceActionComplete(object ActionEventArgs, object requestHandle)
        {
            // Raised when the PLC's A_Call points are on. The handler logs this and answers
            // through ReceiveCompleteON on the same handshake object, writing the PC-side A_Call
            // to true as the log states.
            try
            {
                //日志
                arrLog = new ArrayList();
                arrLog.Add("PLC ACall点位同时ON");
                Log.GetIns().WriteReadmeLog(arrLog, Log.LogType.Runtime, "ACALL");
                //日志
                arrLog = new ArrayList();
                arrLog.Add("开始写入PC ACall TRUE");
                Log.GetIns().WriteReadmeLog(arrLog, Log.LogType.Runtime, "ACALL");
                PLCRequestHandshakeA_Call.ReceiveCompleteON();
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, Log.LogType.System);
            }
        }

    }
}
