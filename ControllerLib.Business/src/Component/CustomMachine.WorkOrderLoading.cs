/*
 * Builds this machine's in-memory work order tree from one dataset returned by dboWorkOrder. Flat
 * formula detail rows become FormulaDetailModel objects, which are grouped into work orders, then
 * into scales and sections, and finally into per-section discharge records for scales numbered
 * above zero. Both loaders write into the shared listWorkOrders field. They clear it first when
 * isInit is true, so a false value appends to what earlier calls loaded. GetWorkOrder returns
 * early without querying when the machine has more than one line and isInit is true.
 * GetWorkOrderold also passes MachineAttribute.SmallType to the query and folds host scale rows on
 * channel 12 into one merged entry per section.
 */
using Common;
using ControllerDAL;
using ControllerLib.Business.Convert;
using ControllerLib.Business.Enum;
using ControllerLib.Business.Model;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;

namespace ControllerLib.Business.Component
{
    public partial class CustomMachine
    {
        /// <summary>
        /// Loads work orders for the given lines into listWorkOrders and returns true once at least
        /// one work order group has been built. A null dataset, a dataset without tables, or an
        /// empty first table returns false. Any exception is logged and also returns false, and
        /// listWorkOrders keeps whatever work orders were added before the failure.
        /// </summary>
        private bool GetWorkOrderold(string[] Lines, bool isInit = true)
        {
            bool isSucceed = false;
            try
            {
                // With isInit false the new work orders are appended, so loading the same lines
                // twice without clearing yields duplicate work order models.
                if (isInit)
                    this.listWorkOrders.Clear();
                // The query is filtered by the machine's SmallType as well as its ID, and only the
                // first table of the result is read.
                DataSet ds = dboWorkOrder.GetWorkOrder(Lines, MachineAttribute.MachineID, MachineAttribute.SmallType);

                if (ds != null && ds.Tables.Count > 0)
                {
                    var FormulaDetailModels = chFormulaDetailModel.ConvertToList(ds.Tables[0]);
                    // Rows are keyed on all seven header fields, so rows with the same work order
                    // number that differ in batch, current batch or formula become separate
                    // WorkOrderModel entries. GroupBy keeps keys in the order they first appear in
                    // the table.
                    var WorkOrderNos = FormulaDetailModels.GroupBy(lw => new { lw.LineNo, lw.BU_Code, lw.WorkOrderNo, lw.Batch, lw.CurrentBatch, lw.FormulaNo, lw.FormulaName });
                    foreach (var workOrder in WorkOrderNos)
                    {
                        WorkOrderModel workOrderModel = new WorkOrderModel();
                        workOrderModel.ScaleFormulaModels = new List<ScaleFormulaModel>();
                        workOrderModel.SectionDischarges = new List<SectionDischargeModel>();
                        workOrderModel.BU_Code = workOrder.Key.BU_Code;
                        workOrderModel.LineNo = workOrder.Key.LineNo;
                        workOrderModel.WorkOrderNo = workOrder.Key.WorkOrderNo;
                        workOrderModel.FormulaNo = workOrder.Key.FormulaNo;
                        workOrderModel.FormulaName = workOrder.Key.FormulaName;
                        // TargetBatch and Batch both start from the same Batch column value.
                        workOrderModel.TargetBatch = workOrder.Key.Batch;
                        workOrderModel.Batch = workOrder.Key.Batch;
                        workOrderModel.CurrentBatch = workOrder.Key.CurrentBatch;
                        // The model joins the shared list before its scales and discharges are
                        // filled in, so an exception later in this iteration leaves a partly built
                        // work order in listWorkOrders.
                        this.listWorkOrders.Add(workOrderModel);

                        //订单下的秤
                        var ScaleNos = workOrder.ToList().GroupBy(ft => new { ft.ScaleNo });

                        // One ScaleFormulaModel is built per distinct ScaleNo, in order of first
                        // appearance and not sorted. The scale number is cast straight to
                        // ScaleTypeEnum, and each scale copies the work order's batch counters.
                        foreach (var scaleNo in ScaleNos)
                        {
                            ScaleFormulaModel scaleFormulaModel = new ScaleFormulaModel();
                            scaleFormulaModel.Batch = workOrderModel.Batch;
                            scaleFormulaModel.TargetBatch = workOrderModel.TargetBatch;
                            scaleFormulaModel.CurrentBatch = workOrderModel.CurrentBatch;
                            scaleFormulaModel.ScaleType = (ScaleTypeEnum)scaleNo.Key.ScaleNo;
                            scaleFormulaModel.SectionFormulaModels = new List<SectionFormulaModel>();
                            //秤下的段次
                            var 段次s = scaleNo.ToList().GroupBy(se => new { se.Section, se.Interval });
                            // Rows are split by the pair Section and Interval and then ordered by
                            // Section. Two rows with the same Section but a different Interval
                            // give two section models with equal Section, and the stable sort
                            // keeps them in first-appearance order.
                            foreach (var d in 段次s.OrderBy(se => se.Key.Section))
                            {
                                SectionFormulaModel sectionFormulaModel = new SectionFormulaModel();
                                //段次实体
                                sectionFormulaModel.WorkOrderNo = workOrderModel.WorkOrderNo;
                                sectionFormulaModel.FormulaNo = workOrderModel.FormulaNo;
                                sectionFormulaModel.FormulaName = workOrderModel.FormulaName;
                                sectionFormulaModel.Batch = workOrderModel.Batch;
                                sectionFormulaModel.CurrentBatch = workOrderModel.CurrentBatch;

                                sectionFormulaModel.Section = d.Key.Section;
                                sectionFormulaModel.Interval = d.Key.Interval;
                                // Regular rows go to FormulaDetailModels, while
                                // SmallFormulaDetailModels collects the host scale channel 12 rows
                                // that are merged after the loop.
                                sectionFormulaModel.FormulaDetailModels = new List<FormulaDetailModel>();
                                sectionFormulaModel.SmallFormulaDetailModels = new List<FormulaDetailModel>();
                                foreach (var f in d.ToList())
                                {
                                    // Host scale rows on channel 12 get the same copy and
                                    // conversions as regular rows, but they are held back in
                                    // SmallFormulaDetailModels instead of being added to the
                                    // regular list.
                                    if (scaleFormulaModel.ScaleType == ScaleTypeEnum.HostScale && f.ChannelNo == 12)
                                    {
                                        FormulaDetailModel effectFormulaDetailModel = new FormulaDetailModel();
                                        effectFormulaDetailModel.MaterialNo = f.MaterialNo;
                                        effectFormulaDetailModel.MaterialName = f.MaterialName;
                                        effectFormulaDetailModel.MaterialType = f.MaterialType;
                                        effectFormulaDetailModel.AreaNo = f.AreaNo;
                                        effectFormulaDetailModel.BarrelNo = f.BarrelNo;
                                        effectFormulaDetailModel.Batch = f.Batch;
                                        effectFormulaDetailModel.ConduitNo = f.ConduitNo;
                                        effectFormulaDetailModel.ChannelNo = f.ChannelNo;
                                        effectFormulaDetailModel.CurrentBatch = f.CurrentBatch;
                                        effectFormulaDetailModel.ScaleNo = f.ScaleNo;
                                        effectFormulaDetailModel.LineNo = f.LineNo;
                                        effectFormulaDetailModel.Section = f.Section;
                                        effectFormulaDetailModel.SetValue = f.SetValue;
                                        // Speed, Drop, StopValue, OverproofDown and Inch are each
                                        // stored as SetValue minus the row value, floored at zero.
                                        // Example: SetValue 100 and Speed 20 give 80, while Speed
                                        // 120 gives 0 rather than -20.
                                        effectFormulaDetailModel.Speed = (f.SetValue - f.Speed) > 0 ? (f.SetValue - f.Speed) : 0;
                                        effectFormulaDetailModel.Drop = (f.SetValue - f.Drop) > 0 ? (f.SetValue - f.Drop) : 0;
                                        effectFormulaDetailModel.StopValue = (f.SetValue - f.StopValue) > 0 ? (f.SetValue - f.StopValue) : 0;
                                        // OverproofUp is added to SetValue with no bound, so
                                        // SetValue 100 and OverproofUp 5 give 105.
                                        effectFormulaDetailModel.OverproofUp = f.SetValue + f.OverproofUp;
                                        effectFormulaDetailModel.OverproofDown = (f.SetValue - f.OverproofDown) > 0 ? (f.SetValue - f.OverproofDown) : 0;

                                        effectFormulaDetailModel.Inch = (f.SetValue - f.Inch) > 0 ? (f.SetValue - f.Inch) : 0;

                                        effectFormulaDetailModel.WorkOrderNo = f.WorkOrderNo;
                                        effectFormulaDetailModel.Sequence = f.Sequence;
                                        effectFormulaDetailModel.BucketNo = f.BucketNo;
                                        effectFormulaDetailModel.BucketGroupNo = f.BucketGroupNo;
                                        sectionFormulaModel.SmallFormulaDetailModels.Add(effectFormulaDetailModel);
                                    }
                                    else
                                    {
                                        // Every other row, including channel 12 rows of scales
                                        // other than the host scale, gets the identical copy and
                                        // conversion and goes straight into the section's regular
                                        // list.
                                        FormulaDetailModel effectFormulaDetailModel = new FormulaDetailModel();
                                        effectFormulaDetailModel.MaterialNo = f.MaterialNo;
                                        effectFormulaDetailModel.MaterialName = f.MaterialName;
                                        effectFormulaDetailModel.MaterialType = f.MaterialType;
                                        effectFormulaDetailModel.AreaNo = f.AreaNo;
                                        effectFormulaDetailModel.BarrelNo = f.BarrelNo;
                                        effectFormulaDetailModel.Batch = f.Batch;
                                        effectFormulaDetailModel.ConduitNo = f.ConduitNo;
                                        effectFormulaDetailModel.ChannelNo = f.ChannelNo;
                                        effectFormulaDetailModel.CurrentBatch = f.CurrentBatch;
                                        effectFormulaDetailModel.ScaleNo = f.ScaleNo;
                                        effectFormulaDetailModel.LineNo = f.LineNo;
                                        effectFormulaDetailModel.Section = f.Section;
                                        effectFormulaDetailModel.SetValue = f.SetValue;
                                        // These conversions repeat the channel 12 branch and
                                        // GetWorkOrder, so a change to one formula has to be made
                                        // in all three places for the loaders to agree.
                                        effectFormulaDetailModel.Speed = (f.SetValue - f.Speed) > 0 ? (f.SetValue - f.Speed) : 0;
                                        effectFormulaDetailModel.Drop = (f.SetValue - f.Drop) > 0 ? (f.SetValue - f.Drop) : 0;
                                        effectFormulaDetailModel.StopValue = (f.SetValue - f.StopValue) > 0 ? (f.SetValue - f.StopValue) : 0;
                                        effectFormulaDetailModel.OverproofUp = f.SetValue + f.OverproofUp;
                                        effectFormulaDetailModel.OverproofDown = (f.SetValue - f.OverproofDown) > 0 ? (f.SetValue - f.OverproofDown) : 0;

                                        effectFormulaDetailModel.Inch = (f.SetValue - f.Inch) > 0 ? (f.SetValue - f.Inch) : 0;

                                        effectFormulaDetailModel.WorkOrderNo = f.WorkOrderNo;
                                        effectFormulaDetailModel.Sequence = f.Sequence;
                                        effectFormulaDetailModel.BucketNo = f.BucketNo;
                                        effectFormulaDetailModel.BucketGroupNo = f.BucketGroupNo;
                                        sectionFormulaModel.FormulaDetailModels.Add(effectFormulaDetailModel);
                                    }
                                }
                                // When the section held host scale channel 12 rows, one merged
                                // entry is appended to the regular list, and the individual rows
                                // stay in SmallFormulaDetailModels. Descriptive fields come from
                                // the first such row, and ConduitNo is set to a fixed label.
                                if (sectionFormulaModel.SmallFormulaDetailModels.Count > 0)
                                {
                                    FormulaDetailModel first = sectionFormulaModel.SmallFormulaDetailModels.FirstOrDefault();
                                    FormulaDetailModel effectFormulaDetailModel = new FormulaDetailModel();
                                    effectFormulaDetailModel.MaterialNo = first.MaterialNo;
                                    effectFormulaDetailModel.MaterialName = first.MaterialName;
                                    effectFormulaDetailModel.MaterialType = first.MaterialType;
                                    effectFormulaDetailModel.AreaNo = first.AreaNo;
                                    effectFormulaDetailModel.BarrelNo = first.BarrelNo;
                                    effectFormulaDetailModel.Batch = first.Batch;
                                    effectFormulaDetailModel.ConduitNo = "NO.12";
                                    effectFormulaDetailModel.ChannelNo = first.ChannelNo;
                                    effectFormulaDetailModel.CurrentBatch = first.CurrentBatch;
                                    effectFormulaDetailModel.ScaleNo = first.ScaleNo;
                                    effectFormulaDetailModel.LineNo = first.LineNo;
                                    effectFormulaDetailModel.Section = first.Section;
                                    // The numeric fields are sums of values that were already
                                    // converted. Example: rows with SetValue 10 and 6 and Speed 2
                                    // and 1 convert to 8 and 5, so the merged entry has SetValue
                                    // 16 and Speed 13. Because each row is floored at zero before
                                    // summing, a merged value can exceed SetValue minus the summed
                                    // raw values.
                                    effectFormulaDetailModel.SetValue = sectionFormulaModel.SmallFormulaDetailModels.Sum(v => v.SetValue);
                                    effectFormulaDetailModel.Speed = sectionFormulaModel.SmallFormulaDetailModels.Sum(v => v.Speed);
                                    effectFormulaDetailModel.Drop = sectionFormulaModel.SmallFormulaDetailModels.Sum(v => v.Drop);
                                    effectFormulaDetailModel.StopValue = sectionFormulaModel.SmallFormulaDetailModels.Sum(v => v.StopValue);
                                    effectFormulaDetailModel.OverproofUp = sectionFormulaModel.SmallFormulaDetailModels.Sum(v => v.OverproofUp);

                                    effectFormulaDetailModel.OverproofDown = sectionFormulaModel.SmallFormulaDetailModels.Sum(v => v.OverproofDown);

                                    effectFormulaDetailModel.Inch = sectionFormulaModel.SmallFormulaDetailModels.Sum(v => v.Inch);

                                    effectFormulaDetailModel.WorkOrderNo = first.WorkOrderNo;
                                    // The merged entry is placed after the highest sequence among
                                    // the section's regular rows. Example: a highest sequence of 5
                                    // gives 6, and a section with no regular rows gives 1.
                                    effectFormulaDetailModel.Sequence = sectionFormulaModel.FormulaDetailModels.Select(s => s.Sequence).DefaultIfEmpty(0).Max() + 1;
                                    effectFormulaDetailModel.BucketNo = first.BucketNo;
                                    effectFormulaDetailModel.BucketGroupNo = first.BucketGroupNo;
                                    // After this, FormulaDetailModels holds the host scale's
                                    // channel 12 material as a single row per section, placed
                                    // after the regular rows.
                                    sectionFormulaModel.FormulaDetailModels.Add(effectFormulaDetailModel);
                                }
                                scaleFormulaModel.SectionFormulaModels.Add(sectionFormulaModel);
                            }
                            // A scale is added even if some of its sections hold only channel 12
                            // rows, since each such section still gets the merged entry.
                            workOrderModel.ScaleFormulaModels.Add(scaleFormulaModel);
                        }

                        //是否有加料口秤
                        if (workOrder.ToList().Count(sn => sn.ScaleNo > 0) > 0)
                        {
                            // Discharge records are built only when some row has ScaleNo above
                            // zero, and rows with ScaleNo 0 or below take no part. Grouping here
                            // is by Section alone, so sections that share a number but differ in
                            // Interval share one discharge record, taken in ascending Section
                            // order.
                            var sectionDischarges = workOrder.ToList().Where(sn => sn.ScaleNo > 0).GroupBy(ft => new { ft.Section });
                            foreach (var sectionDischarge in sectionDischarges.OrderBy(k => k.Key.Section))
                            {
                                var scaleDischarges = sectionDischarge.ToList().GroupBy(ft => new { ft.ScaleNo });
                                //段次视图实体
                                SectionDischargeModel sectionDischargeModel = new SectionDischargeModel()
                                {
                                    WorkOrderNo = workOrderModel.WorkOrderNo,
                                    Batch = workOrderModel.Batch,
                                    CurrentBatch = workOrderModel.CurrentBatch,
                                    FormulaNo = workOrderModel.FormulaNo,
                                    SectionDischargeStatus = SectionDischargeEnum.WaitingDischarge,
                                    Section = sectionDischarge.Key.Section,
                                };
                                sectionDischargeModel.ScaleDischarges = new List<ScaleDischargeModel>();
                                foreach (var scaleDischarge in scaleDischarges)
                                {
                                    // Each distinct scale in the section becomes one
                                    // ScaleDischargeModel, in order of first occurrence, with only
                                    // its scale type set.
                                    sectionDischargeModel.ScaleDischarges.Add(new ScaleDischargeModel() { ScaleType = (ScaleTypeEnum)scaleDischarge.Key.ScaleNo });
                                }
                                // Every discharge record starts as WaitingDischarge, with batch
                                // counters and formula number copied from the work order.
                                workOrderModel.SectionDischarges.Add(sectionDischargeModel);
                            }
                        }
                        // This is set inside the loop, so success means at least one work order
                        // group was produced, and a table with no rows leaves it false.
                        isSucceed = true;
                    }

                }

            }
            catch (Exception ex)
            {
                // Exceptions are logged rather than rethrown, so callers see only the false
                // result.
                Log.GetIns().WriteErrorLog(ex, Log.LogType.计算数据);
            }
            return isSucceed;
        }

        /// <summary>
        /// Builds the same tree as GetWorkOrderold with two differences: the query uses the machine
        /// ID without SmallType, and every row, host scale channel 12 included, goes directly into
        /// its section's FormulaDetailModels with no merged entry. It returns true when at least
        /// one work order group was built, or when the early return below applies.
        /// </summary>
        private bool GetWorkOrder(string[] Lines, bool isInit = true)
        {
            bool isSucceed = false;
            try
            {
                if (isInit)
                    this.listWorkOrders.Clear();

                // When the machine serves more than one line and isInit is true, the list is
                // cleared and true is returned without querying. For such a machine, work orders
                // are loaded by calls with isInit false.
                if (MachineAttribute.Lines.Count() > 1 & isInit == true)
                {
                    return true;
                }


                // The Lines argument, not MachineAttribute.Lines, selects which lines are queried,
                // and only the first table is used.
                DataSet ds = dboWorkOrder.GetWorkOrder(Lines, MachineAttribute.MachineID);

                if (ds != null && ds.Tables.Count > 0)
                {
                    var FormulaDetailModels = chFormulaDetailModel.ConvertToList(ds.Tables[0]);
                    // Work orders are split on all seven header fields, in first-appearance order,
                    // exactly as in GetWorkOrderold.
                    var WorkOrderNos = FormulaDetailModels.GroupBy(lw => new { lw.LineNo, lw.BU_Code, lw.WorkOrderNo, lw.Batch, lw.CurrentBatch, lw.FormulaNo, lw.FormulaName });
                    foreach (var workOrder in WorkOrderNos)
                    {
                        WorkOrderModel workOrderModel = new WorkOrderModel();
                        workOrderModel.ScaleFormulaModels = new List<ScaleFormulaModel>();
                        workOrderModel.SectionDischarges = new List<SectionDischargeModel>();
                        workOrderModel.BU_Code = workOrder.Key.BU_Code;
                        workOrderModel.LineNo = workOrder.Key.LineNo;
                        workOrderModel.WorkOrderNo = workOrder.Key.WorkOrderNo;
                        workOrderModel.FormulaNo = workOrder.Key.FormulaNo;
                        workOrderModel.FormulaName = workOrder.Key.FormulaName;
                        workOrderModel.TargetBatch = workOrder.Key.Batch;
                        workOrderModel.Batch = workOrder.Key.Batch;
                        workOrderModel.CurrentBatch = workOrder.Key.CurrentBatch;
                        // The model is added before it is filled, so a failure while building it
                        // leaves a partial model in the list.
                        this.listWorkOrders.Add(workOrderModel);

                        //订单下的秤
                        var ScaleNos = workOrder.ToList().GroupBy(ft => new { ft.ScaleNo });

                        // Scales follow first-appearance order, and ScaleNo is cast directly to
                        // ScaleTypeEnum.
                        foreach (var scaleNo in ScaleNos)
                        {
                            ScaleFormulaModel scaleFormulaModel = new ScaleFormulaModel();
                            scaleFormulaModel.Batch = workOrderModel.Batch;
                            scaleFormulaModel.CurrentBatch = workOrderModel.CurrentBatch;
                            scaleFormulaModel.TargetBatch = workOrderModel.TargetBatch;
                            scaleFormulaModel.ScaleType = (ScaleTypeEnum)scaleNo.Key.ScaleNo;
                            scaleFormulaModel.SectionFormulaModels = new List<SectionFormulaModel>();
                            //秤下的段次
                            var 段次s = scaleNo.ToList().GroupBy(se => new { se.Section, se.Interval });
                            // Sections are keyed by Section and Interval and ordered by Section
                            // alone, so equal Section numbers with different Interval values
                            // become separate section models.
                            foreach (var d in 段次s.OrderBy(se => se.Key.Section))
                            {
                                SectionFormulaModel sectionFormulaModel = new SectionFormulaModel();
                                //段次实体
                                sectionFormulaModel.WorkOrderNo = workOrderModel.WorkOrderNo;
                                sectionFormulaModel.FormulaNo = workOrderModel.FormulaNo;
                                sectionFormulaModel.FormulaName = workOrderModel.FormulaName;
                                sectionFormulaModel.Batch = workOrderModel.Batch;
                                sectionFormulaModel.CurrentBatch = workOrderModel.CurrentBatch;

                                sectionFormulaModel.Section = d.Key.Section;
                                sectionFormulaModel.Interval = d.Key.Interval;
                                // Only FormulaDetailModels is created here, and each row lands in
                                // it whatever its scale or channel.
                                sectionFormulaModel.FormulaDetailModels = new List<FormulaDetailModel>();

                                foreach (var f in d.ToList())
                                {
                                    FormulaDetailModel effectFormulaDetailModel = new FormulaDetailModel();
                                    effectFormulaDetailModel.MaterialNo = f.MaterialNo;
                                    effectFormulaDetailModel.MaterialName = f.MaterialName;
                                    effectFormulaDetailModel.MaterialType = f.MaterialType;
                                    effectFormulaDetailModel.AreaNo = f.AreaNo;
                                    effectFormulaDetailModel.BarrelNo = f.BarrelNo;
                                    effectFormulaDetailModel.Batch = f.Batch;
                                    effectFormulaDetailModel.ConduitNo = f.ConduitNo;
                                    effectFormulaDetailModel.ChannelNo = f.ChannelNo;
                                    effectFormulaDetailModel.CurrentBatch = f.CurrentBatch;
                                    effectFormulaDetailModel.ScaleNo = f.ScaleNo;
                                    effectFormulaDetailModel.LineNo = f.LineNo;
                                    effectFormulaDetailModel.Section = f.Section;
                                    effectFormulaDetailModel.SetValue = f.SetValue;
                                    // Each of these fields becomes SetValue minus the row value,
                                    // floored at zero. Example: SetValue 50 and Drop 3 give 47,
                                    // while StopValue 60 gives 0.
                                    effectFormulaDetailModel.Speed = (f.SetValue - f.Speed) > 0 ? (f.SetValue - f.Speed) : 0;
                                    effectFormulaDetailModel.Drop = (f.SetValue - f.Drop) > 0 ? (f.SetValue - f.Drop) : 0;
                                    effectFormulaDetailModel.StopValue = (f.SetValue - f.StopValue) > 0 ? (f.SetValue - f.StopValue) : 0;
                                    // OverproofUp has no floor or cap, so SetValue 50 and
                                    // OverproofUp 2 give 52.
                                    effectFormulaDetailModel.OverproofUp = f.SetValue + f.OverproofUp;
                                    effectFormulaDetailModel.OverproofDown = (f.SetValue - f.OverproofDown) > 0 ? (f.SetValue - f.OverproofDown) : 0;

                                    effectFormulaDetailModel.Inch = (f.SetValue - f.Inch) > 0 ? (f.SetValue - f.Inch) : 0;

                                    effectFormulaDetailModel.WorkOrderNo = f.WorkOrderNo;
                                    // Sequence is copied unchanged, and the list keeps the table's
                                    // row order rather than being sorted by Sequence.
                                    effectFormulaDetailModel.Sequence = f.Sequence;
                                    effectFormulaDetailModel.BucketNo = f.BucketNo;
                                    effectFormulaDetailModel.BucketGroupNo = f.BucketGroupNo;
                                    sectionFormulaModel.FormulaDetailModels.Add(effectFormulaDetailModel);
                                }
                                scaleFormulaModel.SectionFormulaModels.Add(sectionFormulaModel);
                            }
                            workOrderModel.ScaleFormulaModels.Add(scaleFormulaModel);
                        }

                        //是否有加料口秤
                        if (workOrder.ToList().Count(sn => sn.ScaleNo > 0) > 0)
                        {
                            // Only rows with ScaleNo above zero produce discharge records, one per
                            // Section in ascending order, each starting as WaitingDischarge.
                            var sectionDischarges = workOrder.ToList().Where(sn => sn.ScaleNo > 0).GroupBy(ft => new { ft.Section });
                            foreach (var sectionDischarge in sectionDischarges.OrderBy(k => k.Key.Section))
                            {
                                var scaleDischarges = sectionDischarge.ToList().GroupBy(ft => new { ft.ScaleNo });
                                //段次视图实体
                                SectionDischargeModel sectionDischargeModel = new SectionDischargeModel()
                                {
                                    WorkOrderNo = workOrderModel.WorkOrderNo,
                                    Batch = workOrderModel.Batch,
                                    CurrentBatch = workOrderModel.CurrentBatch,
                                    FormulaNo = workOrderModel.FormulaNo,
                                    SectionDischargeStatus = SectionDischargeEnum.WaitingDischarge,
                                    Section = sectionDischarge.Key.Section,
                                };
                                sectionDischargeModel.ScaleDischarges = new List<ScaleDischargeModel>();
                                foreach (var scaleDischarge in scaleDischarges)
                                {
                                    // Each distinct scale in the section adds one entry, in order
                                    // of first occurrence.
                                    sectionDischargeModel.ScaleDischarges.Add(new ScaleDischargeModel() { ScaleType = (ScaleTypeEnum)scaleDischarge.Key.ScaleNo });
                                }
                                workOrderModel.SectionDischarges.Add(sectionDischargeModel);
                            }
                        }
                        // This is reached only inside the loop, so an empty first table leaves the
                        // result false.
                        isSucceed = true;
                    }

                }

            }
            catch (Exception ex)
            {
                // The error is logged rather than rethrown, and the method then returns false.
                Log.GetIns().WriteErrorLog(ex, Log.LogType.计算数据);
            }
            // Returns false for a null or table-less dataset, an empty first table, or a caught
            // exception.
            return isSucceed;
        }
    }
}
