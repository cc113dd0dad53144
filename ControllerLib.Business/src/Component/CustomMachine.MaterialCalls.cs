/*
 * Handles the material-call signals for the lines that feed this machine, and the discharge that
 * follows them. Call_A and Call_B act only while the run button state is Running, and they look up
 * the work order in listWorkOrders for their line. If no order is in production they start
 * weighing; if another order is, they only mark this one as called; once an order is called and in
 * production they ask ButtonDischargeJudge and run DischargeRun. DischargeRun takes the first
 * waiting section of the in-production order, marks it Discharging and starts each of its scales
 * on a background worker after that scale's delay. HostScaleReadyJudge watches the first waiting
 * section and, once all its scales report KeepReady, records batch completion on the last section
 * and calls ProcessHostDischarge.
 */
using CommonControl;
using Common;
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Threading;
using System.Timers;
using System.Windows;
using System.Windows.Threading;

namespace ControllerLib.Business.Component
{
    public partial class CustomMachine
    {
        #region 私有方法
        /// <summary>
        /// 定义绿灯去模头之前的点 A
        /// </summary>
        void Call_A()
        {
            // Call_A serves the first configured line, Lines[0]. With more than one line it drives
            // weighing or discharge from that line's work order; with exactly one line it only
            // judges and runs discharge. With any state other than Running, or a null or empty
            // Lines list, it writes the status log and nothing else.
            try
            {
                // arrLog is a shared field and is replaced by a fresh list before each log entry,
                // so later Add calls do not touch a list already passed to WriteReadmeLog.
                arrLog = new ArrayList();
                arrLog.Add("A 叫料信号 执行判断");
                arrLog.Add("机台状态" + MachineAttribute.SystemButtonRun.ToString());
                arrLog.Add(string.Format("机台本地{0}", this.SystemState.Loacl));
                arrLog.Add(string.Format("机台远端{0}", this.SystemState.Remote));
                Log.GetIns().WriteReadmeLog(arrLog, Log.LogType.MachineStatus, "ACALL");
                // Any machine state other than Running stops here, after the state has been
                // logged.
                if (MachineAttribute.SystemButtonRun == SRunEnum.Running)
                {
                    if (MachineAttribute.Lines != null && MachineAttribute.Lines.Count() > 1)
                    {
                        arrLog = new ArrayList();
                        arrLog.Add("多线");
                        Log.GetIns().WriteReadmeLog(arrLog, Log.LogType.MachineStatus, "ACALL"); 
                        // FirstOrDefault gives null when the line has no order in memory, which
                        // sends control to the database reload branch. If several orders share the
                        // line, only the first one in list order is used.
                        Model.WorkOrderModel lineOrder = listWorkOrders.Where(wps => wps.LineNo == MachineAttribute.Lines[0]).FirstOrDefault();
                        if (lineOrder != null)
                        {
                            arrLog = new ArrayList();
                            arrLog.Add("存在下料的工单");
                            Log.GetIns().WriteReadmeLog(arrLog, Log.LogType.MachineStatus, "ACALL");
                            // Call is set to true by this method in either branch below, so a
                            // second signal for the same order lands here instead of starting
                            // weighing again.
                            if (lineOrder.Call)
                            {
                                arrLog = new ArrayList();
                                arrLog.Add("已经叫料，执行判断判断");
                                Log.GetIns().WriteReadmeLog(arrLog, Log.LogType.MachineStatus, "ACALL");
                                // The discharge judgement is taken before the production state is
                                // checked. Its result is only used when the order is in
                                // production.
                                bool IsDischargeRun = ButtonDischargeJudge(MachineAttribute.Lines[0], true, false);
                                // An order that is called but not in production was queued behind
                                // another order by the else branch further down. Such an order is
                                // only logged and is not discharged.
                                if (lineOrder.WorkOrderProductionEnum == Enum.WorkOrderProductionEnum.InProduction)
                                {
                                    if (IsDischargeRun)
                                    {
                                        arrLog = new ArrayList();  
                                        arrLog.Add("可以排料，执行排料动作");
                                        Log.GetIns().WriteReadmeLog(arrLog, Log.LogType.MachineStatus, "ACALL");
                                        DischargeRun();
                                    }
                                    else
                                    {
                                        arrLog = new ArrayList();
                                        arrLog.Add("不可以可以排料");
                                        Log.GetIns().WriteReadmeLog(arrLog, Log.LogType.MachineStatus, "ACALL");
                                    }
                                }
                                else
                                {
                                    arrLog = new ArrayList();
                                    arrLog.Add("当前工单还未生产，不可以可以排料");
                                    Log.GetIns().WriteReadmeLog(arrLog, Log.LogType.MachineStatus, "ACALL");
                                }
                            }
                            else
                            {
                                arrLog = new ArrayList();
                                arrLog.Add("未叫料");
                                Log.GetIns().WriteReadmeLog(arrLog, Log.LogType.MachineStatus, "ACALL");
                                // The count spans the orders of all lines, so an order in
                                // production on the other line blocks this one. At most one order
                                // is put into production by these call paths at a time.
                                if (listWorkOrders.Count(ps => ps.WorkOrderProductionEnum == Enum.WorkOrderProductionEnum.InProduction) == 0)
                                {
                                    arrLog = new ArrayList();
                                    arrLog.Add("叫料成功，执行计量动作");
                                    Log.GetIns().WriteReadmeLog(arrLog, Log.LogType.MachineStatus, "ACALL");
                                    // State 2 is written and Call is set before the order is
                                    // flagged InProduction. DischargeRun and HostScaleReadyJudge
                                    // both select the order by InProduction, so that flag makes
                                    // this order the one they act on after WeighRun starts.
                                    OnUpdateWorkOrderState(lineOrder.WorkOrderNo, 2);
                                    lineOrder.Call = true;
                                    lineOrder.WorkOrderProductionEnum = Enum.WorkOrderProductionEnum.InProduction;
                                    RefreshCurrentBatchFormula();
                                    WeighRun();
                                }
                                else
                                {
                                    // The order is queued: it is marked called with state 2 but
                                    // left out of production. The next signal for this line takes
                                    // the Call branch and only logs.
                                    OnUpdateWorkOrderState(lineOrder.WorkOrderNo, 2);
                                    lineOrder.Call = true;
                                    arrLog = new ArrayList();
                                    arrLog.Add("有正在生产的工单");
                                    Log.GetIns().WriteReadmeLog(arrLog, Log.LogType.MachineStatus, "ACALL");
                                }
                            }
                        }
                        else
                        {
                            arrLog = new ArrayList();
                            arrLog.Add("不存在下料的工单,执行获取数据库工单");
                            Log.GetIns().WriteReadmeLog(arrLog, Log.LogType.MachineStatus, "ACALL");
                            // With no order in memory for this line, orders for this line alone
                            // are requested, and listWorkOrders is searched again afterward. If
                            // there is still no match, the method only logs.
                            GetWorkOrder(new string[] { MachineAttribute.Lines[0] }, false);
                            Model.WorkOrderModel reloadedOrder = listWorkOrders.Where(wps => wps.LineNo == MachineAttribute.Lines[0]).FirstOrDefault();
                            if (reloadedOrder != null)
                            {
                                arrLog = new ArrayList();
                                arrLog.Add("有需要生产的工单");
                                Log.GetIns().WriteReadmeLog(arrLog, Log.LogType.MachineStatus, "ACALL");
                                // This is the same one-order-in-production rule as above, applied
                                // to the reloaded order: it either starts weighing or is queued as
                                // called.
                                if (listWorkOrders.Count(ps => ps.WorkOrderProductionEnum == Enum.WorkOrderProductionEnum.InProduction) == 0)
                                {
                                    OnUpdateWorkOrderState(reloadedOrder.WorkOrderNo, 2);
                                    reloadedOrder.Call = true;
                                    reloadedOrder.WorkOrderProductionEnum = Enum.WorkOrderProductionEnum.InProduction;
                                    RefreshCurrentBatchFormula();
                                    WeighRun();
                                }
                                else
                                {
                                    OnUpdateWorkOrderState(reloadedOrder.WorkOrderNo, 2);
                                    reloadedOrder.Call = true;
                                    arrLog = new ArrayList();
                                    arrLog.Add("有正在生产的工单");
                                    Log.GetIns().WriteReadmeLog(arrLog, Log.LogType.MachineStatus, "ACALL");
                                }
                            }
                            else
                            {
                                arrLog = new ArrayList();
                                arrLog.Add("没有需要生产的工单");
                                Log.GetIns().WriteReadmeLog(arrLog, Log.LogType.MachineStatus, "ACALL");
                            }
                        }
                    }
                    else if (MachineAttribute.Lines != null && MachineAttribute.Lines.Count() == 1)
                    {
                        arrLog = new ArrayList();
                        arrLog.Add("单线,执行排料判断");
                        Log.GetIns().WriteReadmeLog(arrLog, Log.LogType.MachineStatus, "ACALL");
                        bool IsDischargeRun = ButtonDischargeJudge(MachineAttribute.Lines[0], true, false);
                        if (IsDischargeRun)
                        {
                            arrLog = new ArrayList();
                            arrLog.Add("可以排料,执行排料");
                            Log.GetIns().WriteReadmeLog(arrLog, Log.LogType.MachineStatus, "ACALL");
                            DischargeRun();
                        }
                        else
                        {
                            arrLog = new ArrayList();
                            arrLog.Add("不可以排料");
                            Log.GetIns().WriteReadmeLog(arrLog, Log.LogType.MachineStatus, "ACALL");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, Log.LogType.Error);
            }
        }
        /// <summary>
        /// 定义绿灯去模头之前的点 B
        /// </summary>
        void Call_B()
        {
            // Call_B mirrors Call_A for the second line, Lines[1]. It acts only when more than one
            // line is configured, because the index 1 exists only then.
            try
            {
                arrLog = new ArrayList();
                arrLog.Add("B 叫料信号 执行判断");
                arrLog.Add("机台状态" + MachineAttribute.SystemButtonRun.ToString());
                arrLog.Add(string.Format("机台本地{0}", this.SystemState.Loacl));
                arrLog.Add(string.Format("机台远端{0}", this.SystemState.Remote));
                Log.GetIns().WriteReadmeLog(arrLog, Log.LogType.MachineStatus, "BCALL");
                if (MachineAttribute.SystemButtonRun == SRunEnum.Running)
                {
                    if (MachineAttribute.Lines != null && MachineAttribute.Lines.Count() > 1)
                    {
                        arrLog = new ArrayList();
                        arrLog.Add("多线");
                        Log.GetIns().WriteReadmeLog(arrLog, Log.LogType.MachineStatus, "BCALL");
                        // Indexing Lines[1] is valid here because the branch requires more than
                        // one entry.
                        Model.WorkOrderModel lineOrder = listWorkOrders.Where(wps => wps.LineNo == MachineAttribute.Lines[1]).FirstOrDefault();
                        if (lineOrder != null)
                        {
                            arrLog = new ArrayList();
                            arrLog.Add("存在生产的工单");
                            Log.GetIns().WriteReadmeLog(arrLog, Log.LogType.MachineStatus, "BCALL");
                            if (lineOrder.Call)
                            {
                                arrLog = new ArrayList();
                                arrLog.Add("已经叫料，判断是否排料");
                                Log.GetIns().WriteReadmeLog(arrLog, Log.LogType.MachineStatus, "BCALL");
                                // As in Call_A, the judgement is taken for this line before the
                                // production state is checked, and it is used only when the order
                                // is in production.
                                bool IsDischargeRun = ButtonDischargeJudge(MachineAttribute.Lines[1], true, false);
                                if (lineOrder.WorkOrderProductionEnum == Enum.WorkOrderProductionEnum.InProduction)
                                {
                                    if (IsDischargeRun)
                                    {
                                        arrLog = new ArrayList();
                                        arrLog.Add("可以排料，执行排料");
                                        Log.GetIns().WriteReadmeLog(arrLog, Log.LogType.MachineStatus, "BCALL");
                                        DischargeRun();
                                    }
                                    else
                                    {
                                        arrLog = new ArrayList();
                                        arrLog.Add("不可以可以排料");
                                        Log.GetIns().WriteReadmeLog(arrLog, Log.LogType.MachineStatus, "BCALL");
                                    }
                                }
                                else
                                {
                                    arrLog = new ArrayList();
                                    arrLog.Add("当前工单还未生产,不可以可以排料");
                                    Log.GetIns().WriteReadmeLog(arrLog, Log.LogType.MachineStatus, "BCALL");
                                }
                            }
                            else
                            {
                                // Weighing starts only when no order on any line is in production.
                                // Otherwise this order is marked called and waits.
                                if (listWorkOrders.Count(ps => ps.WorkOrderProductionEnum == Enum.WorkOrderProductionEnum.InProduction) == 0)
                                {
                                    arrLog = new ArrayList();
                                    arrLog.Add("无正在生产的工单，执行生产");
                                    Log.GetIns().WriteReadmeLog(arrLog, Log.LogType.MachineStatus, "BCALL");
                                    OnUpdateWorkOrderState(lineOrder.WorkOrderNo, 2);
                                    lineOrder.Call = true;
                                    lineOrder.WorkOrderProductionEnum = Enum.WorkOrderProductionEnum.InProduction;
                                    RefreshCurrentBatchFormula();
                                    WeighRun();
                                }
                                else
                                {
                                    OnUpdateWorkOrderState(lineOrder.WorkOrderNo, 2);
                                    lineOrder.Call = true;
                                    arrLog = new ArrayList();
                                    arrLog.Add("有正在生产的工单");
                                    Log.GetIns().WriteReadmeLog(arrLog, Log.LogType.MachineStatus, "BCALL");
                                }
                            }
                        }
                        else
                        {
                            arrLog = new ArrayList();
                            arrLog.Add("不存在生产的工单，获取数据库所需要的工单");
                            Log.GetIns().WriteReadmeLog(arrLog, Log.LogType.MachineStatus, "BCALL");
                            // Only this line's orders are requested, then the list is searched
                            // again. A null result means the request found nothing to produce.
                            GetWorkOrder(new string[] { MachineAttribute.Lines[1] }, false);
                            Model.WorkOrderModel reloadedOrder = listWorkOrders.Where(wps => wps.LineNo == MachineAttribute.Lines[1]).FirstOrDefault();
                            if (reloadedOrder != null)
                            {
                                // The same rule applies to the reloaded order: it goes into
                                // production and weighing only if nothing else is in production;
                                // otherwise it is only marked called.
                                if (listWorkOrders.Count(ps => ps.WorkOrderProductionEnum == Enum.WorkOrderProductionEnum.InProduction) == 0)
                                {
                                    arrLog = new ArrayList();
                                    arrLog.Add("获取到工单，执行生产");
                                    Log.GetIns().WriteReadmeLog(arrLog, Log.LogType.MachineStatus, "BCALL");
                                    OnUpdateWorkOrderState(reloadedOrder.WorkOrderNo, 2);
                                    reloadedOrder.Call = true;
                                    reloadedOrder.WorkOrderProductionEnum = Enum.WorkOrderProductionEnum.InProduction;
                                    RefreshCurrentBatchFormula();
                                    WeighRun();
                                }
                                else
                                {
                                    OnUpdateWorkOrderState(reloadedOrder.WorkOrderNo, 2);
                                    reloadedOrder.Call = true;
                                    arrLog = new ArrayList();
                                    arrLog.Add("获取到工单，有工单正在生产");
                                    Log.GetIns().WriteReadmeLog(arrLog, Log.LogType.MachineStatus, "BCALL");
                                }
                            }
                            else
                            {
                                arrLog = new ArrayList();
                                arrLog.Add("没有需要生产的工单");
                                Log.GetIns().WriteReadmeLog(arrLog, Log.LogType.MachineStatus, "BCALL");
                            }
                        }
                    }
                    else
                    {
                        // This branch also runs when Lines is null or empty, not only when there
                        // is a single line, because it is the plain else of the multi-line test.
                        arrLog = new ArrayList();
                        arrLog.Add("单线,B线不存在单线叫料");
                        Log.GetIns().WriteReadmeLog(arrLog, Log.LogType.MachineStatus, "BCALL");
                    }
                }
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, Log.LogType.Error);
            }
        }
        /// <summary>
        /// 排料
        /// </summary>
        protected void DischargeRun()
        {
            // DischargeRun discharges one section per call. It takes the first in-production order
            // and the first of its sections still waiting, in list order, and starts every scale
            // of that section.
            try
            {
                arrLog = new ArrayList();
                arrLog.Add("开始排料");
                // Only the first in-production order is used. The call paths above keep to one
                // such order, but nothing here checks that.
                Model.WorkOrderModel inProductionOrder = listWorkOrders.Where(wps => wps.WorkOrderProductionEnum == Enum.WorkOrderProductionEnum.InProduction).FirstOrDefault();
                if(inProductionOrder != null && inProductionOrder.SectionDischarges != null)
                {
                    // Because the section's status is changed below, repeated calls walk through
                    // the sections in order, one section per call.
                    Model.SectionDischargeModel sectionDischarge = inProductionOrder.SectionDischarges.Where(s => s.SectionDischargeStatus == Enum.SectionDischargeEnum.WaitingDischarge).FirstOrDefault();
                    if(sectionDischarge != null && sectionDischarge.ScaleDischarges != null)
                    {
                        arrLog.Add(string.Format("工单号{0},批次{1}，排料段{2}", sectionDischarge.WorkOrderNo, sectionDischarge.CurrentBatch, sectionDischarge.Section));
                        arrLog.Add(string.Format("排料磅秤{0}", string.Join(",",sectionDischarge.ScaleDischarges.Select(sn => sn.ScaleType.ToString()))));
                        arrLog.Add("修改为正在排料");
                        // The status is set to Discharging before any worker starts. This takes
                        // the section out of the WaitingDischarge filter used here and in
                        // HostScaleReadyJudge, so a second call moves on to the next waiting
                        // section.
                        sectionDischarge.SectionDischargeStatus = Enum.SectionDischargeEnum.Discharging;
                        // One worker is started per scale entry, so the scales wait and discharge
                        // in parallel, each with its own delay.
                        foreach (Model.ScaleDischargeModel ItemDischarge in sectionDischarge.ScaleDischarges)
                        {
                            using (BackgroundWorker backgroundWorker = new BackgroundWorker())
                            {
                                // Since C# 5 the foreach variable is fresh in each iteration, so
                                // each lambda sees its own ItemDischarge.
                                backgroundWorker.DoWork += new DoWorkEventHandler((object send, DoWorkEventArgs args) => {
                                    // The host scale is matched by ScaleType, and null entries in
                                    // HostScales are skipped. If no scale matches, nothing is
                                    // started, but the worker still completes normally.
                                    Scales.ScaleEx DischargeScale = HostScales.Where(sp => sp != null && sp.ScaleProperty.ScaleType == ItemDischarge.ScaleType).FirstOrDefault();

                                    short LineIndex = 0;
                                    // Interval is in seconds and the sleep happens on the worker
                                    // thread, not on the caller. For example, an Interval of 3
                                    // blocks that worker for 3000 ms before the line index is
                                    // worked out.
                                    Thread.Sleep(ItemDischarge.Interval * 1000);
                                    // LineIndex is 1 when the order belongs to Lines[0] and 2 when
                                    // it belongs to Lines[1]. It stays 0 for a single line, for a
                                    // null Lines list, or when the order's LineNo matches neither
                                    // line.
                                    if (MachineAttribute.Lines != null && MachineAttribute.Lines.Count() > 1)
                                    {
                                        if (inProductionOrder.LineNo == MachineAttribute.Lines[0])
                                        {
                                            LineIndex = 1;
                                        }
                                        else if (inProductionOrder.LineNo == MachineAttribute.Lines[1])
                                        {
                                            LineIndex = 2;
                                        }
                                    }
                                    else if (MachineAttribute.Lines != null && MachineAttribute.Lines.Count() == 1)
                                    {
                                        LineIndex = 0;
                                    }
                                    if (DischargeScale != null)
                                    {
                                        DischargeScale.DischargeStart(LineIndex);
                                    }
                                    // The handler below never reads this result.
                                    args.Result = 0;
                                });
                                // Disposal runs when the worker finishes, after the discharge
                                // start call returns.
                                backgroundWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler((object send, RunWorkerCompletedEventArgs args) => {
                                    backgroundWorker.Dispose();
                                });
                                // RunWorkerAsync returns at once, so DischargeRun does not wait
                                // for any scale. An exception thrown in DoWork is handed to
                                // RunWorkerCompleted through args.Error and never reaches the
                                // catch below.
                                backgroundWorker.RunWorkerAsync();
                            }
                        }
                    }
                }
                // The log is written even when no order or waiting section was found. In that case
                // it holds only the start message.
                Log.GetIns().WriteReadmeLog(arrLog, Log.LogType.MachineStatus, "Station");
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, Log.LogType.Error);
            }
        }
        
        /// <summary>
        /// HostScaleReadyJudge checks whether every scale of the first waiting section reports
        /// KeepReady. If so, and that section is the last one still waiting, it records the
        /// finished batch and updates the order state. Every ready section, last or not, is then
        /// passed to ProcessHostDischarge.
        /// </summary>
        void HostScaleReadyJudge()
        {
            try
            {
                Model.WorkOrderModel inProductionOrder = listWorkOrders.Where(wps => wps.WorkOrderProductionEnum == Enum.WorkOrderProductionEnum.InProduction).FirstOrDefault();
                if (inProductionOrder != null && inProductionOrder.SectionDischarges != null)
                {
                    // The count of waiting sections is used twice: above zero means there is work
                    // to check, and exactly one means this section closes the batch.
                    var waitingSectionCount = inProductionOrder.SectionDischarges.Where(s => s.SectionDischargeStatus == Enum.SectionDischargeEnum.WaitingDischarge).Count();
                    if (waitingSectionCount > 0)
                    {
                        Model.SectionDischargeModel sectionDischarge = inProductionOrder.SectionDischarges.Where(s => s.SectionDischargeStatus == Enum.SectionDischargeEnum.WaitingDischarge).FirstOrDefault();
                        if (sectionDischarge != null && sectionDischarge.ScaleDischarges != null)
                        {
                            // A section counts as ready when no scale has KeepReady false. An
                            // empty ScaleDischarges list also passes this test.
                            if (sectionDischarge.ScaleDischarges.Where(kr => !kr.KeepReady).Count() == 0)
                            {
                                // Batch completion is recorded only for the last waiting section
                                // of the order, so earlier sections skip straight to
                                // ProcessHostDischarge.
                                if (waitingSectionCount == 1)
                                {
                                    ControllerModel.WorkOrderCompletionModel model = new ControllerModel.WorkOrderCompletionModel();
                                    model.WorkOrderNo = inProductionOrder.WorkOrderNo;
                                    model.Batch = inProductionOrder.CurrentBatch;
                                    // The FinishBatch guard stops repeated calls for the same
                                    // batch from adding a second completion record. For example,
                                    // with CurrentBatch 5 and FinishBatch 4, the batch is recorded
                                    // and FinishBatch becomes 5; a later call with batch 5 skips
                                    // this block.
                                    if (model.Batch > inProductionOrder.FinishBatch)
                                    {
                                        // The in-memory FinishBatch is raised before the database
                                        // writes, so the guard holds even if one of those writes
                                        // throws.
                                        inProductionOrder.FinishBatch = model.Batch;
                                        //添加到数据库
                                        AddWorkOrderCompletion(model);
                                        UpdateWorkOrderFinishBatch(inProductionOrder.WorkOrderNo, model.Batch);
                                    }
                                    // For example, with CurrentBatch 5 and TargetBatch 5, the
                                    // state sent is 1 when Batch is 10 (TargetBatch below Batch)
                                    // and 3 when Batch is 5.
                                    if (inProductionOrder.CurrentBatch >= inProductionOrder.TargetBatch)
                                    {
                                        OnUpdateWorkOrderState(inProductionOrder.WorkOrderNo, inProductionOrder.TargetBatch < inProductionOrder.Batch ? 1 : 3);
                                    }
                                }
                                // This runs for every ready section, including the last one, and
                                // after any completion records have been written.
                                ProcessHostDischarge();
                            }
                            // This log is written on every call that finds a waiting section,
                            // whether the scales are ready or not. Each scale appears as its type
                            // followed by its KeepReady value.
                            arrLog = new ArrayList() ;
                            arrLog.Add("磅秤计量和排完完成 备妥判断");
                            arrLog.Add(string.Format("工单号{0},批次{1}，段{2}备妥", sectionDischarge.WorkOrderNo, sectionDischarge.CurrentBatch, sectionDischarge.Section));
                            arrLog.Add(string.Format("排料磅秤{0}", string.Join(",", sectionDischarge.ScaleDischarges.Select(sn => sn.ScaleType.ToString()+ sn.KeepReady.ToString()))));
                            Log.GetIns().WriteReadmeLog(arrLog, Log.LogType.MachineStatus, "Station");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, Log.LogType.Error);
            }
        }
        #endregion
    }
}
