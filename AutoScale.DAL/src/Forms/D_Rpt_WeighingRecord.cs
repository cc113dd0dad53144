/*
 * Counts production batches and faulty batches per recipe over a date range and returns them as a
 * DataTable with a faulty-batch percentage. Weighing records are reduced to distinct work-order
 * batches, joined to their work orders and recipes, counted per work order, then summed per
 * recipe.
 */
using dbHelper;

namespace AutoScale.DAL.Forms
{
    using System;
    using System.Text;
    using System.Data;
    using System.Data.SqlClient;
    public class D_Rpt_WeighingRecord
    {
        DB db;

        public D_Rpt_WeighingRecord()
        { db = new DB(); }

        public D_Rpt_WeighingRecord(string connStr, string dbIp)
        { db = new DB(connStr, dbIp); }

        public DataTable GetProductionStatistics(DateTime From, DateTime To)
        {

            try
            {
                // The range goes to the database as datetime parameters, so no culture's date text
                // is involved.
                SqlParameter s_from = new SqlParameter("@from", From);
                // Moves the upper bound to 23:59:59 on the day of To, so that whole day counts;
                // From is used as given.
                SqlParameter s_to = new SqlParameter("@to", To.AddDays(1).Date.AddSeconds(-1));

                StringBuilder SQL = new StringBuilder();
                // 根据工单称量情况统计配方的生产批次情况
                SQL.AppendLine("select FormulaCode,FormulaName, TotalBatch ,NGBatch,");
                // The faulty rate is a percentage rounded to two places, e.g. 3 faulty of 40
                // batches gives 7.50, and ISNULL turns a NULL result into 0.
                SQL.AppendLine("cast(ISNULL( (Cast(CAST(NGBatch*100 AS FLOAT)/TotalBatch As decimal(16,2))),0 ) as real) as NGRate,");
                // These are display-only date strings written into the result rows; filtering uses
                // the parameters.
                SQL.AppendFormat("'{0}' as FromTime,'{1}' as ToTime ", From.ToString("yyyy-MM-dd"), To.AddDays(1).Date.AddSeconds(-1).ToString("yyyy-MM-dd"));
                SQL.AppendLine("from( ");
                SQL.AppendLine("select  tt.FormulaCode, tt.FormulaName,SUM(tt.Batch) as TotalBatch ,SUM(tt.NGBatch) as NGBatch ");
                SQL.AppendLine("from (select t3.FormulaCode ,t3.FormulaName,COUNT(Batch) as Batch,isnull (t6.NGBatch,0) as NGBatch ");
                // Distinct work order and batch pairs count each batch once, however many weighing
                // rows it has.
                SQL.AppendLine("from (select distinct WorkOrderNo,Batch from [dbo].[t_MFG_WeighingRecord] where [WeighTime] >=@from and [WeighTime]<=@to and IsValid=1) t1 ");
                SQL.AppendLine("left join (select WorkOrderNo,count(Batch) as NGBatch from ");
                // A batch counts as faulty if any of its valid rows has IsError set.
                SQL.AppendLine("(select distinct WorkOrderNo,Batch from [dbo].[t_MFG_WeighingRecord] where [WeighTime] >=@from and [WeighTime]<=@to and IsError!=0 and IsValid=1  ) A ");
                SQL.AppendLine("group by WorkOrderNo)  t6 on  t6.WorkOrderNo =  t1.WorkOrderNo ");
                // Work orders without a matching recipe group under a NULL code and name.
                SQL.AppendLine("left join  t_MFG_WorkOrder t2 on t2.WorkOrderNo = t1.WorkOrderNo ");
                SQL.AppendLine("left join t_MFG_Formula t3 on t3.GUID = t2.FormulaGUID ");
                // Grouping by work order keeps one faulty count per work order, and the outer
                // query sums these per recipe.
                SQL.AppendLine("group by t3.FormulaCode,t3.FormulaName ,t1.WorkOrderNo,t6.NGBatch ");
                SQL.AppendLine(") tt group by  FormulaCode,FormulaName)tn ");

                return db.ExecuteDataTable(SQL.ToString(), s_from, s_to);
            }
            catch { throw; }
        }

    }
}
