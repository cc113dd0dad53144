/*
 * Seeds two recipes, three work orders and a set of weighing records, then checks the per-recipe
 * production statistics that D_Rpt_WeighingRecord builds for a date range under two cultures. The
 * expected figures fix the counting rules: a batch counts once per work order however often it is
 * weighed, invalid records are dropped, and the whole end day is included.
 */
using AutoScale.DAL.Forms;
using System;
using System.Data;
using System.Linq;
using Xunit;

namespace Tests
{
    public class ReportTests
    {
        [Fact]
        public void ProductionStatisticsCountValidBatchesAndFaultyBatchesPerRecipe()
        {
            foreach (string no in new[] { "R1", "R2" })
            {
                Support.Execute("insert into t_MFG_Formula (GUID, FormulaCode, FormulaName) values (@g, @c, @n)", "@g", "G-" + no, "@c", no, "@n", "配方" + no);
                Support.Execute("insert into t_MFG_WorkOrder (WorkOrderNo, FormulaGUID, LineID, MachineID, OrderState) values (@w, @g, @s0, 9, 3)", "@s0", "A", "@w", "WO-" + no, "@g", "G-" + no);
            }
            // 同一配方的第二个工单，不合格批次数与第一个相同
            Support.Execute("insert into t_MFG_WorkOrder (WorkOrderNo, FormulaGUID, LineID, MachineID, OrderState) values (@w, @g, @s0, 9, 3)", "@s0", "A", "@w", "WO-R1b", "@g", "G-R1");
            // Prefixes the work order with "WO-" and parses the time under the current culture,
            // which is still the original one because the culture loop comes later.
            Action<string, int, string, bool, int> weigh = (no, batch, time, valid, error) => Support.Execute(
                "insert into t_MFG_WeighingRecord (WorkOrderNo, Batch, WeighTime, IsValid, IsError) values (@w, @b, @t, @v, @e)",
                "@w", "WO-" + no, "@b", batch, "@t", DateTime.Parse(time), "@v", valid, "@e", error);
            weigh("R1", 1, "2026-01-10 08:00", true, 0);
            weigh("R1", 1, "2026-01-10 08:30", true, 0);   // 同一批次称了两次
            weigh("R1", 2, "2026-01-10 09:00", true, 0);
            weigh("R1", 2, "2026-01-10 09:05", true, 1);   // 不合格批次
            weigh("R1", 3, "2026-01-10 10:00", false, 1);  // 无效记录
            weigh("R1", 5, "2026-01-11 12:00", true, 0);
            weigh("R1", 4, "2026-01-12 08:00", true, 0);   // 统计范围之后
            weigh("R1b", 1, "2026-01-10 11:00", true, 0);
            weigh("R1b", 2, "2026-01-10 11:30", true, 1);
            weigh("R2", 1, "2026-01-11 23:30", true, 0);   // 结束日当天

            // 日期在前的区域设置下统计范围相同
            System.Globalization.CultureInfo culture = System.Threading.Thread.CurrentThread.CurrentCulture;
            try
            {
                foreach (string name in new[] { "en-US", "en-GB" })
                {
                    System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo(name);
                    // The end is six in the morning, yet R1's noon record and R2's late-night
                    // record on that day are counted, while batch 4 on the next day is not.
                    DataTable report = new D_Rpt_WeighingRecord(Support.Config["connstring"], Support.Config["DBIP"])
                        .GetProductionStatistics(new DateTime(2026, 1, 10), new DateTime(2026, 1, 11, 6, 0, 0));
                    DataRow r1 = report.AsEnumerable().Single(r => (string)r["FormulaCode"] == "R1");
                    DataRow r2 = report.AsEnumerable().Single(r => (string)r["FormulaCode"] == "R2");
                    // R1 traced: WO-R1 gives batches 1, 2 and 5 (batch 3 is invalid) and WO-R1b
                    // gives 1 and 2, so 5 in total; batch 2 of each order has an error, so 2 are
                    // faulty, a rate of 2/5 = 40.
                    Assert.Equal(new object[] { "配方R1", 5, 2, 40f, "2026-01-10", "2026-01-11" }, new[] { r1["FormulaName"], r1["TotalBatch"], r1["NGBatch"], r1["NGRate"], r1["FromTime"], r1["ToTime"] });
                    Assert.Equal(new object[] { 1, 0, 0f }, new[] { r2["TotalBatch"], r2["NGBatch"], r2["NGRate"] });
                    Assert.Equal(2, report.Rows.Count);
                }
            }
            finally
            {
                // Restores the thread culture so later tests, which share state and run one at a
                // time, see the original.
                System.Threading.Thread.CurrentThread.CurrentCulture = culture;
            }
        }
    }
}
